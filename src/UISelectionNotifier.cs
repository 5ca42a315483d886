/*
 * Forwards EventSystem selection of this object to OnSelection, whose empty default handler lets
 * it fire unsubscribed.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

public class UISelectionNotifier : MonoBehaviour, ISelectHandler {

    public event Action OnSelection = delegate { };

    public virtual void OnSelect (BaseEventData evd) {
        OnSelection();
	}
}
