/*
 * Covers the menu with a white image when the menu was reached from the title panel, then fades it
 * out and destroys itself. From any other start panel it removes itself at once. While it is
 * alive, it keeps itself the last sibling and forces a canvas layout rebuild.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Mode;
using UnityEngine.SceneManagement;

internal class MainMenuIntroBackground : MonoBehaviour {
    private Image image;

    private void Start()
    {
        image = GetComponent<Image>();

        switch(MenuScreenScript.PreviousStartPanel)
        {
            case MenuScreenScript.MainMenuStartPanels.Title:
                break;
            default:
                // Returning matters because Destroy takes effect later, and the fade would
                // otherwise still start.
                Destroy(gameObject);
                return;
        }

        image.color = Color.white;
        StartCoroutine(FadeOut());
        transform.SetSiblingIndex(transform.parent.childCount - 1);
        LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());
    }

    private void OnEnable()
    {
        transform.SetSiblingIndex(transform.parent.childCount - 1);
    }
    
    private IEnumerator FadeOut()
    {
        //the callback that triggers this is on top of the main menu going active.. we need to wait until that completes.
        image.color = Color.white;
        yield return new WaitForEndOfFrame();

        transform.SetSiblingIndex(transform.parent.childCount - 1);
        LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());

        // Moves alpha from 1 down to 0 with smooth-step easing while the color stays white.
        yield return Coroutines.LerpValue(1,0,(f)=>{
            image.color = new Color(1,1,1,f);
        }, Coroutines.LerpType.SmoothStep, 1, true);
        
        GameObject.Destroy(gameObject);
    }

    private void Update()
    {
        transform.SetSiblingIndex(transform.parent.childCount - 1);
        LayoutRebuilder.ForceRebuildLayoutImmediate(PanelManager.Instance.Canvas.GetComponent<RectTransform>());
    }
}
