/*
 * Scales this RectTransform by half and moves it over one player's camera viewport, so its
 * children appear in that region. This happens only when the stage forces a single gamepad index,
 * big split-screen UI is off and photo mode is off. In every other case, including no player for
 * that index, it restores unit scale and a centered position. Refresh runs again on each
 * photo-mode toggle and then resets every child transform.
 */
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using Config;
using Lorrevia;

// Makes child RectTransforms to appear as a zoomed area

[RequireComponent(typeof(RectTransform))]
class SplitScreenZoomer : MonoBehaviour
{
    private void OnSettingsChanged()
    {
        Refresh();
    }

    void Start()
    {
        if (StageScript.HasInstance)
        {
            StageScript.Instance.OnPhotoMode += Instance_OnPhotoMode;
        }
    }

    private void Instance_OnPhotoMode(bool obj)
    {
        Refresh();
    }

    public void Refresh()
    {
        var rt = GetComponent<RectTransform>();

        bool useDefault = true;
        if (!GameConfig.GameConfigSection.SplitScreenBigUI && !StageScript.Instance.PhotoMode
            && StageScript.Instance.IsForcingGamepadIndex(out GamepadIndex gamepadIndex))
        {
            // Only affect UI if using "force single gamepad" feature

            var player = StageScript.Instance.GetPlayerFromGamepadIndex(gamepadIndex);
            if (player != null)
            {
                useDefault = false;

                rt.localScale = new Vector3(0.5f, 0.5f, 1);

                var cam = player.Controller.Camera.GetComponent<CameraEffects>().ViewportRect;
                var coordCenter = cam.center;

                var canvasRt = PanelManager.Instance.Canvas.GetComponent<RectTransform>();
                var size = canvasRt.rect.size;

                // The viewport center is in 0..1 coordinates, so subtracting 0.5 and multiplying
                // by the canvas size gives an offset from the canvas center; for example, center
                // (0.25, 0.75) on a 1920x1080 canvas gives (-480, 270).
                rt.anchoredPosition = new Vector2((coordCenter.x - 0.5f) * size.x, (coordCenter.y - 0.5f) * size.y);
            }
        }

        if (useDefault)
        {
            rt.localScale = Vector3.one;
            rt.anchoredPosition = Vector2.zero;
        }

        for (int i = 0; i < rt.childCount; ++i)
        {
            rt.GetChild(i).transform.Reset();
        }
    }
}
