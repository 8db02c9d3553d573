namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// Destroys the object it is given, as MaterialFactory.Dispose does with each cached material.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }
    }
}
