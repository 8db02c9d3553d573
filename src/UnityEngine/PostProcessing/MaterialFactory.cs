/*
 * Caches one Material per shader name: Get builds it from Shader.Find on first request and returns
 * the same instance afterwards, and Dispose hands every cached material to GraphicsUtils.Destroy
 * and empties the cache.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        private Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            // Only the first request for a shader name creates a material.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                {
                    // Nothing is cached on failure, so a later call looks the shader up again.
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }

                // The name keeps the text after the last slash: "Hidden/Post FX/Bloom" gives
                // "PostFX - Bloom", and a name without a slash is used whole. DontSave keeps the
                // material out of saved scenes.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            var enumerator = m_Materials.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var material = enumerator.Current.Value;
                GraphicsUtils.Destroy(material);
            }

            // Emptied after destruction so later Get calls create new materials instead of
            // returning destroyed ones.
            m_Materials.Clear();
        }
    }
}
