/*
 * Keeps a TextMeshPro label filled with the localization snippet for its id. The text present at
 * Awake becomes the first id, and the label refreshes on enable, on Localization.onLocalize, and
 * on SetId while the component is enabled.
 */
using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UILocalizeSprite : MonoBehaviour
{
	TextMeshProUGUI label;
	string id;
	public void SetId(string id) {
		this.id = id;
		if(enabled)
			UpdateLabel();
	}

	// Use this for initialization
	void Awake ()
	{
		label = GetComponent<TextMeshProUGUI>();
		id = label.text;
		Localization.onLocalize += UpdateLabel;
	}

	void OnDestroy()
	{
		// Unsubscribing keeps the static event from calling a destroyed component.
		Localization.onLocalize -= UpdateLabel;
	}

	void UpdateLabel()
	{
		label.text = Localization.GetSnippet(id);
		if (string.IsNullOrEmpty(label.text))
		{
			UnityEngine.Debug.LogWarning("No Sprite Snippet found for \"" + id + "\"");
		}
	}

	void OnEnable()
	{
		UpdateLabel();
	}

	public void SetLabel(string text)
	{
		// UpdateLabel immediately replaces this text with the snippet for the current id.
		label.text = text;
		UpdateLabel();
	}
}
