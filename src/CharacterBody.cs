/*
 * Rebuilds a character's look on each SetAvatar call: the old body is destroyed, a new body prefab
 * is spawned under this object and each chosen part is spawned under the body. Feature data then
 * sets this object's scale and the colours of the renderers named Skin, Hair and Eyes. PreviewMode
 * switches every animator under the body between scaled and unscaled time, and is applied again to
 * each new body.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Builds a character's look from a CharacterSelection: the body prefab, and the head, hair,
/// glasses, earrings and backpack under it.
/// </summary>
public class CharacterBody : MonoBehaviour
{
    private GameObject bodyInstance;
    private GameObject backpackInstance;
    private bool previewMode;

    public GameObject BodyInstance => bodyInstance;

    /// <summary>
    /// A preview (customisation screens) animates in real time, so it moves while the game is
    /// paused.
    /// </summary>
    public bool PreviewMode
    {
        get { return previewMode; }
        set
        {
            previewMode = value;
            ApplyPreviewMode();
        }
    }

    public void SetAvatar(CharacterSelection selection, bool useCycleOffset = true)
    {
        if (bodyInstance != null)
        {
            // Unity destroys the old body at the end of the frame, taking its parts with it.
            Destroy(bodyInstance);
        }

        bodyInstance = Spawn(selection.Body, transform);
        if (bodyInstance == null)
        {
            // With no body prefab the character is left without a body and none of the parts are
            // spawned.
            return;
        }

        foreach (var part in new CharacterItemDefinition[] { selection.Head, selection.Hair, selection.Glasses, selection.Earrings })
        {
            // Spawn returns null for a missing part, so an unset slot is simply skipped.
            Spawn(part, bodyInstance.transform);
        }
        backpackInstance = Spawn(selection.Backpack, bodyInstance.transform);

        if (selection.Features != null)
        {
            // The character's own transform carries the height, as the pet's does: the body is
            // reset whenever it changes seat.
            transform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1.1f, selection.Features.Scale);
            foreach (var meshRenderer in bodyInstance.GetComponentsInChildren<Renderer>(true))
            {
                switch (meshRenderer.name)
                {
                    // Each feature value is an index into the matching colour list of
                    // CharacterManager.
                    case "Skin": CharacterManager.SkinColorList[selection.Features.SkinColor].Apply(meshRenderer.material); break;
                    case "Hair": CharacterManager.HairColorList[selection.Features.HairColor].Apply(meshRenderer.material); break;
                    case "Eyes": CharacterManager.EyesColorList[selection.Features.EyeColor].Apply(meshRenderer.material); break;
                }
            }
        }

        var animator = bodyInstance.GetComponentInChildren<Animator>();
        if (animator != null && useCycleOffset)
        {
            CharacterAnimator.InitCycleOffset(animator);
        }
        // The new body's animators start in Normal mode, so the preview setting is set on them
        // again.
        ApplyPreviewMode();
    }

    public void ShowBackpack(bool show)
    {
        if (backpackInstance != null)
        {
            backpackInstance.SetActive(show);
        }
    }

    private void ApplyPreviewMode()
    {
        if (bodyInstance == null)
        {
            return;
        }

        foreach (var animator in bodyInstance.GetComponentsInChildren<Animator>())
        {
            animator.updateMode = previewMode ? AnimatorUpdateMode.UnscaledTime : AnimatorUpdateMode.Normal;
        }
    }

    private static GameObject Spawn(CharacterItemDefinition definition, Transform parent)
    {
        GameObject prefab = definition != null ? CharacterManager.GetPrefab(definition) : null;
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = Instantiate(prefab, parent);
        instance.transform.Reset();
        return instance;
    }
}
