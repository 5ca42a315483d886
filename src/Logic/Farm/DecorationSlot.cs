/*
 * Serializable settings for one decoration slot, editable in the Unity Inspector.
 */
using UnityEngine;

namespace Logic.Farm {
    [System.Serializable]
    public class DecorationSlot {
        public float Rotation;
        [Range(0f, 3f)]
        public int GestureIndex;
        public bool HideBackpack;
        public bool SkipExitTransition;
    }
}
