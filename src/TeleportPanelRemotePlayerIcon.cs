/*
 * Places another player's icon on the teleport panel. Start fills in the gamer picture and
 * gamertag when the player has a gamer. Update maps the player's world x/z onto the button root's
 * rect, using the house position while the player is inside.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorrevia.Utils;
using Lorrevia.Game;


class TeleportPanelRemotePlayerIcon : MonoBehaviour
{
	private GameObject buttonRoot;
	private PlayerScript player;
	private RectTransform rectTransform;
	private Vector2 basePosition = Vector2.zero;
	private Vector2 totalSize = GameGlobals.FarmWorldSize;

	public GameObject ButtonRoot { set { buttonRoot = value; } }
	public PlayerScript Player {  set { player = value; } }
	public Vector2 BasePosition { get { return basePosition; } set { basePosition = value; } }
	public Vector2 TotalSize { get { return totalSize; } set { totalSize = value; } }

	void Start()
	{
		// Both references must be set before Start, or the picture and label stay unset.
		if (player == null) {
			return;
		}
		if (buttonRoot == null) {
			return;
		}
		rectTransform = GetComponent<RectTransform>();

		if (player.PlayerSelection != null && (player.PlayerSelection.Gamer != null)) {

			var gamerpic = SceneUtils.GetComponentInChildrenWithSuffix<RawImage>(gameObject, "Gamerpic", false);
			if (gamerpic != null) {
				gamerpic.texture = player.PlayerSelection.Gamer.GetTexture(GamerTextureSize.Dim32px);
			}
			var label = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, "Label", false);
			if (label != null) {
				label.text = player.PlayerSelection.Gamertag;
			}

		}

	}

	void Update()
	{
		Vector3 position;
		// While the player is in the house, the house's world position stands in for theirs.
		if (player.IsInHouse) {
			position = player.House.WorldPosition;
		} else {
			position = player.transform.position;
		}
		var rect = buttonRoot.GetComponent<RectTransform>();
		// (position - base) / size gives a 0..1 fraction for points within TotalSize of
		// BasePosition, which is then multiplied by the rect size.
		var offset = new Vector2(
			(position.x - basePosition.x) / totalSize.x,
			(position.z - basePosition.y) / totalSize.y);
		offset.x *= rect.rect.width;
		offset.y *= rect.rect.height;
		rectTransform.anchoredPosition = offset;
	}
}
