// Stand-in for UnityEngine (Unity engine): LayerMask, with the built-in layers and the game's layers numbered as first named.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
        };

        private int mask;

        /// <summary>
        /// An unknown name gets the next free layer here; Unity returns -1 for it.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int index = names.IndexOf(layerName);
                if (index < 0 && !string.IsNullOrEmpty(layerName) && names.Count < 32)
                {
                    names.Add(layerName);
                    index = names.Count - 1;
                }
                return index;
            }
        }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
    }
}
