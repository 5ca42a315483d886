/*
 * Binds a camera to the local player. A third-person camera follows the player, camera input is
 * blocked while the player is busy, and a blur is faded in or out by a coroutine. Photo mode and
 * viewport changes are passed on to the sibling CameraEffects, so its render settings follow the
 * camera's rect.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CameraScript : MonoBehaviour
{
    private MilkThirdPersonCamera tpCam;

    private SuperBlur.SuperBlurBase blur;

    private LocalPlayerScript player;

    private IEnumerator smoothCoroutine;

    private bool targetBlurEnabled;

    private Rect viewportRect = new Rect(0f, 0f, 1f, 1f);

    public MilkThirdPersonCamera ThirdPersonCamera
    {
        get
        {
            return tpCam;
        }
    }

    private void Awake()
    {
        // Until SetPlayer is called, the camera follows the stage object.
        tpCam = GetComponent<MilkThirdPersonCamera>();
        tpCam.Target = StageScript.Instance.gameObject;
        tpCam.Reset();
        blur = GetComponent<SuperBlur.SuperBlurBase>();
        // Interpolation starts at 0, so the first fade-in begins from no blur.
        blur.interpolation = 0f;
    }

    public event Action<CameraScript> OnPrecull;

    private void OnPreCull()
    {
        if (OnPrecull != null)
        {
            OnPrecull(this);
        }
    }

    public LocalPlayerScript Player
    {
        get
        {
            return player;
        }
    }

    public void SetPlayer(LocalPlayerScript player)
    {
        this.player = player;
        player.OnBusyStateChanged += PlayerScript_OnBusyStateChanged;
        player.Controller.ThirdPersonCamera = tpCam;
        tpCam.Target = player.gameObject;
        tpCam.Reset();
    }

    private void PlayerScript_OnBusyStateChanged(bool isBusy, LocalPlayerScript.BusyStates busyState)
    {
        tpCam.EnableInput = !isBusy;
        // Being busy blurs the view, except while chatting, which only blocks camera input.
        bool enableBlur = !tpCam.EnableInput && busyState != LocalPlayerScript.BusyStates.Chat;
        CheckSmoothBlur(enableBlur);
    }

    private void CheckSmoothBlur(bool enableBlur)
    {
        // While a fade is running, its target is the state to compare against. Blur stays enabled
        // throughout a fade-out, so checking blur.enabled would restart a fade-out that is already
        // heading to false.
        bool flag;
        if (smoothCoroutine != null)
        {
            flag = targetBlurEnabled;
        }
        else
        {
            flag = blur.enabled;
        }
        if (enableBlur != flag)
        {
            if (smoothCoroutine != null)
            {
                StopCoroutine(smoothCoroutine);
                smoothCoroutine = null;
            }
            smoothCoroutine = SmoothBlur(enableBlur);
            // On an inactive object the coroutine is stored but not started; because it stays
            // non-null, later checks compare against its target.
            if (base.gameObject.activeInHierarchy)
            {
                StartCoroutine(smoothCoroutine);
            }
        }
    }

    private IEnumerator SmoothBlur(bool enableBlur)
    {
        targetBlurEnabled = enableBlur;
        float from = blur.interpolation;
        float to = (!enableBlur) ? 0 : 1;
        // Blur is switched on before a fade-in so the fade is visible, and switched off only after
        // a fade-out completes.
        if (!blur.enabled && enableBlur)
        {
            blur.enabled = true;
        }
        yield return Coroutines.LerpValue(from, to, delegate(float f)
        {
            blur.interpolation = f;
        }, Coroutines.LerpType.SmoothStep, 0.2f * Math.Abs(to - from));
        blur.enabled = enableBlur;
        smoothCoroutine = null;
    }

    public void SetPhotoMode(bool value)
    {
        Rect rect;
        // Leaving photo mode restores the stored viewport and the input-based blur; entering it,
        // or having no third-person camera, uses full screen with no blur.
        if (!value && tpCam != null)
        {
            rect = viewportRect;
            CheckSmoothBlur(!tpCam.EnableInput);
        }
        else
        {
            rect = new Rect(0f, 0f, 1f, 1f);
            CheckSmoothBlur(false);
        }
        GetComponent<Camera>().rect = rect;
        GetComponent<CameraEffects>().ViewportRect = rect;
        // Settings are re-applied because the rect changes the downsample size and the motion blur
        // gate.
        GetComponent<CameraEffects>().ApplySettings();
    }

    public void SetCameraEnabled(bool value)
    {
        GetComponent<Camera>().enabled = value;
        GetComponent<CameraEffects>().ApplySettings();
    }

    public void SetViewport(Rect rect)
    {
        // The stored rect is what SetPhotoMode restores. Settings are not re-applied here, so
        // downsampling and motion blur pick up the new rect on the next apply.
        viewportRect = rect;
        Camera component = GetComponent<Camera>();
        component.rect = rect;
        GetComponent<CameraEffects>().ViewportRect = rect;
    }
}
