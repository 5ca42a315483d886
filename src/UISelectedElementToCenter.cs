/*
 * Raises OnSelected when its object is selected while the pointer is not over it, so selection
 * that comes with a pointer hover does not trigger listeners such as UICenterOnSelected's
 * scrolling.
 */
using Lorrevia.Utils;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISelectedElementToCenter : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{
    private bool hovered;

    public event Action OnSelected;

    public void ClearOnSelected()
    {
        // Removing all listeners lets an owner replace its handler rather than add another.
        OnSelected = null;
    }

    public void OnPointerEnter(PointerEventData evd)
    {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData evd)
    {
        hovered = false;
    }

    public void OnSelect(BaseEventData evd)
    {
        if (!hovered && OnSelected != null)
        {
            OnSelected();
        }
    }
}
