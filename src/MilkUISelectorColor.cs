using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MilkUISelectorColor : MilkUISelectorBase<Color> {
	/// <summary>
	/// The Image that shows the color preview.
	/// </summary>
	public Image ColorPreview;

	/// <summary>
	/// The preview Image is optional. Without one, changes only raise the event.
	/// </summary>
	protected override void RefreshValue (Color data) {
		if (ColorPreview != null)
			ColorPreview.color = data;
	}
}
