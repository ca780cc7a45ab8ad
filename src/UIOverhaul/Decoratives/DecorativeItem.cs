/*
 * Plain record filled from the manifest JSON and read by the placer and the thumbnail renderer.
 */
using System;

namespace UIOverhaul.Decoratives
{
    // One entry of the decorative catalog as stored in the manifest.
    [Serializable]
    public class DecorativeItem
    {
        public string id;
        public string displayName;
        public string category;
        public string placeholder;
        public string prefabPath;
        public float[] eulerAngles;
        /// <summary>
        /// Defaults to 1 when absent; values of zero or below are applied as 1.
        /// </summary>
        public float scale = 1f;
    }
}
