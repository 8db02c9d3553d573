// Stands in for the Unity engine: cameras, textures, renderers and materials. Nothing is
// drawn: a render texture keeps the pixels it holds (black).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine {
    public class Camera : Behaviour {
        public RenderTexture targetTexture;
        public float fieldOfView = 60;
        public static Camera main => Scene.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>
        /// Draws nothing, unlike Unity's Render, so the target texture keeps the pixels it has.
        /// </summary>
        public void Render() { }

        /// <summary>Pixels of the target texture, from the bottom left; z is the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // Always uses the target texture's size; with no target texture this throws, where
            // Unity would use the screen's size.
            float width = targetTexture.width;
            float height = targetTexture.height;
            float focal = height / 2 / MathF.Tan(fieldOfView * MathF.PI / 360);
            return new Vector3(width / 2 + v.x * focal / v.z, height / 2 + v.y * focal / v.z, v.z);
        }
    }

    public enum TextureFormat { RGB24 }

    public class RenderTexture : Object {
        public static RenderTexture active;
        public readonly int width, height;
        internal readonly byte[] pixels;
        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }
    }

    public class Texture2D : Object {
        readonly int width, height;
        readonly byte[] data;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            this.width = width;
            this.height = height;
            data = new byte[width * height * 3];
        }

        /// <summary>Copies the rectangle of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) {
            var from = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
                Array.Copy(from.pixels, (((int)source.y + row) * from.width + (int)source.x) * 3,
                    data, ((destY + row) * width + destX) * 3, (int)source.width * 3);
        }

        public byte[] GetRawTextureData() => (byte[])data.Clone();
        public byte[] EncodeToPNG() => Encode(s => new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlue, s));
        public byte[] EncodeToJPG() => Encode(s => new ImageWriter().WriteJpg(data, width, height, ColorComponents.RedGreenBlue, s, 75));

        static byte[] Encode(Action<Stream> write) {
            var stream = new MemoryStream();
            write(stream);
            return stream.ToArray();
        }
    }

    public class Renderer : Component {
        public Material material;
        /// <summary>The box the scene gives this renderer, around its object's world position.</summary>
        public Vector3 size;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class Material : Object {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        /// <summary>
        /// The shader is ignored, so no property takes a default from it: GetFloat gives 0 for
        /// anything not set here.
        /// </summary>
        public Material(Shader shader) { }
        public void SetFloat(int nameID, float value) { floats[nameID] = value; }
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var value) ? value : 0;
    }

    public class Shader : Object {
        internal static readonly List<Shader> loaded = new List<Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The host loads a shader by making it.</summary>
        public Shader(string name) {
            this.name = name;
            loaded.Add(this);
        }

        public static Shader Find(string name) => loaded.Find(s => s.name == name);

        public static int PropertyToID(string name) {
            if (!ids.ContainsKey(name)) ids[name] = ids.Count;
            return ids[name];
        }
    }
}
