/*
 * Opens the URL stored in a clicked TextMeshPro link: Start caches the text and parent canvas and
 * picks a camera, and each click hit-tests the mouse position against the text's links.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class UILinkText : MonoBehaviour, IPointerClickHandler
{

	// Use this for initialization
	void Start () {
		textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		canvas = gameObject.GetComponentInParent<Canvas>();

		// Overlay canvases map screen points directly and need no camera; other render modes use
		// the canvas's world camera.
		if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			camera = null;
		else
			camera = canvas.worldCamera;
	}

	public void OnPointerClick(PointerEventData eventData) {
		int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro, Input.mousePosition, camera);
		// -1 means no link lies under the pointer.
		if (linkIndex != -1)
		{ // was a link clicked?
			TMP_LinkInfo linkInfo = textMeshPro.textInfo.linkInfo[linkIndex];
			Application.OpenURL(linkInfo.GetLinkID());
		}
	}

	private TextMeshProUGUI textMeshPro;
	private Canvas canvas;
	private Camera camera;
};
