// Part of the engine stand-in: LayerMask and the project's layer-name table. The engine's built-in
// layers are known; the layers the client names in code ("Character", "Shadow") are placed in the
// first user slots; the start can name more with LayerMask.SetLayerName.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Character";
            names[9] = "Shadow";
        }

        int m_Mask;

        public int value {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>Stand-in control: names a layer (0..31) as the project's tag manager would; null clears it.</summary>
        public static void SetLayerName(int layer, string name)
        {
            lock (names) {
                names[layer] = string.IsNullOrEmpty(name) ? null : name;
            }
        }

        /// <summary>The layer's index, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            lock (names) {
                for (int i = 0; i < names.Length; ++i) {
                    if (names[i] != null && names[i] == layerName) {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
