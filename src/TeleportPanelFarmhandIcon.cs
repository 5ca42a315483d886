/*
 * Places a farmhand's icon on the teleport panel. Each frame it maps the farmhand's world x/z onto
 * the button root's rect and shows the Full image while the building's WaitProgress is above zero,
 * Empty otherwise. It destroys itself when the building is removed.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;


public class TeleportPanelFarmhandIcon : MonoBehaviour
{
	public Image Full;
	public Image Empty;
	private GameObject buttonRoot;
	private FarmhandScript farmhand;
	private RectTransform rectTransform;
	private Vector2 basePosition = Vector2.zero;
	private Vector2 totalSize = GameGlobals.FarmWorldSize;

	public GameObject ButtonRoot { set { buttonRoot = value; } }
	public FarmhandScript Farmhand { set { farmhand = value; } }
	public Vector2 BasePosition { get { return basePosition; } set { basePosition = value; } }
	public Vector2 TotalSize { get { return totalSize; } set { totalSize = value; } }

	void Start()
	{
		// Without a button root, the icon skips its setup and does not subscribe.
		if (buttonRoot == null) {
			return;
		}
		rectTransform = GetComponent<RectTransform>();
		farmhand.Building.OnRemoved += Building_OnRemoved;
	}

	void Building_OnRemoved(BaseBuilding obj)
	{
		Destroy(this.gameObject);
	}

    void OnDestroy()
    {
		if (farmhand.Building != null) {
			farmhand.Building.OnRemoved -= Building_OnRemoved;
		}
	}
	
	void Update()
	{
		var rect = buttonRoot.GetComponent<RectTransform>();
		// Position relative to BasePosition as a fraction of TotalSize, scaled to the rect: x 50
		// with base 0, size 200 and width 400 gives 100.
		var offset = new Vector2(
			(farmhand.transform.position.x - basePosition.x) / totalSize.x,
			(farmhand.transform.position.z - basePosition.y) / totalSize.y);
		offset.x *= rect.rect.width;
		offset.y *= rect.rect.height;
		rectTransform.anchoredPosition = offset;

		var broken = farmhand.Building.WaitProgress > 0;
        Full.color = new Color(1, 1, 1, broken ? 1 : 0);
		// Empty's alpha is the complement of Full's, so exactly one image is visible.
		Empty.color = new Color(1, 1, 1, 1 - Full.color.a);
	}
}
