/*
 * Post-processing effect that draws the camera image through a material built from the serialized
 * hidden shader, creating that material on the first rendered frame.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    public class Chroma : MonoBehaviour
    {
        [SerializeField][HideInInspector] 
        private Shader _shader;
        
        private Material _material;
        
        #region MonoBehaviour Functions
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (_material == null)
            {
                _material = new Material(_shader);
                // The material is hidden and not saved, so it stays out of the scene and the
                // hierarchy.
                _material.hideFlags = HideFlags.HideAndDontSave;
            }

            Graphics.Blit(source, destination, _material);
        }
        #endregion
    }
}
