/*
 * Keeps this overlay above the panels by moving it to the last sibling whenever PanelManager
 * changes panel; it unsubscribes on destroy.
 */
using Logic;
using UnityEngine;


public class VoiceChatOverlay : MonoBehaviour
{
	void Start()
	{
		PanelManager.Instance.OnPanelChange += OnPanelChange;
	}

	void OnDestroy()
	{
		if (PanelManager.Instance != null) {
			PanelManager.Instance.OnPanelChange -= OnPanelChange;
		}
	}

	private void OnPanelChange(MilkPanel obj)
	{
		transform.SetAsLastSibling();
	}
}
