using UnityEngine;

/// <summary>
/// Fixes (some) combined transparency + camera jitter postprocessing
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraJitterFix : MonoBehaviour {

    public bool UseJitterForTransparent = false;

    /// <summary>
    /// Read only on enable, so a later change needs a re-enable to apply.
    /// </summary>
    private void OnEnable() {
        var cam = GetComponent<Camera>();
        cam.useJitteredProjectionMatrixForTransparentRendering = UseJitterForTransparent;
    }

}
