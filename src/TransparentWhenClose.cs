/*
 * Fades an object's child renderers out when the main camera comes within Distance of it on the XZ
 * plane, and fades them back in when the camera moves away. Update detects the crossing and starts
 * a doFade coroutine, stopping any fade already in progress. doFade eases alpha with SmoothDamp,
 * and setAlpha writes it into every collected material and hides the renderers entirely near zero.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

#pragma warning disable 649

public class TransparentWhenClose : MonoBehaviour
{
    public float Distance = 0.5f;
    public float FadeTime = 0.1f;

    public LayerMask IgnoreLayer;

    Renderer[] renderers;
    List<Material> materialList; // Not every material in the material list is transparent.
    Camera cam;
    bool visible = true;
    float currentAlpha = 1;
    float currentAlphaVel = 0;

    const float EPSILON = 0.01f;

    Coroutine fadeCoroutine = null;

    // must be called externally if the number of materials on this item changes.
    public void UpdateMaterialList()
    {
        if (materialList == null)
        {
            materialList = new List<Material>();
        }
        materialList.Clear();
        renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            // Bit test against the mask: layer 8, for example, checks bit 256. Skipped renderers
            // keep their materials' alpha, but setAlpha still switches them on and off.
            if ((((1 << renderer.gameObject.layer) & IgnoreLayer) != 0)) continue;
            foreach (Material material in renderer.materials)
            {
                materialList.Add(material);
            }
        }
    }

    void setAlpha(float alphaValue)
    {
        // Renderers are toggled only when alpha crosses EPSILON, so they are hidden just below
        // 0.01 and are not touched on every frame.
        if ((currentAlpha > EPSILON && alphaValue <= EPSILON) || (currentAlpha <= EPSILON && alphaValue > EPSILON))
        {
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = (alphaValue > EPSILON);
            }
        }
        foreach (Material material in materialList)
        {
            material.color = new Color(material.color.r, material.color.g, material.color.b, alphaValue);
        }
        currentAlpha = alphaValue;
    }

    void Start()
    {
        UpdateMaterialList();
    }

    void Update()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        
        if (materialList == null) // materials haven't loaded yet
            return;

        Vector2 camPos = GameMath._XZ(cam.transform.position);
        Vector2 myPos = GameMath._XZ(gameObject.transform.position);
        Vector2 camToMe = myPos - camPos;

        // wait until camera is far enough away
        bool nowVisible = camToMe.sqrMagnitude > (Distance * Distance);

        if (nowVisible != visible)
        {
            visible = nowVisible;
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(doFade(visible ? 1 : 0));
        }
    }

    IEnumerator doFade(float targetAlpha)
    {
        // if we're at a 40% alpha and want to go to 0%, we should take 60% of the normal time to get there. etc.
        float proportionalTime = Mathf.Abs(currentAlpha - targetAlpha) * FadeTime;

        // Fading from alpha 0.4 to 0 with FadeTime 0.1 gives a smooth time of 0.04 seconds, while
        // going from 1 to 0 uses the full 0.1.
        do
        {
            // currentAlphaVel carries over between fades, because starting a new fade does not
            // reset it.
            setAlpha(Mathf.SmoothDamp(currentAlpha, targetAlpha, ref currentAlphaVel, proportionalTime));
            yield return new WaitForEndOfFrame();
        }
        while (Mathf.Abs(currentAlpha - targetAlpha) > EPSILON);
        setAlpha(targetAlpha);
    }
}
