using TMPro;
using UnityEngine;

/// <summary>
/// The name tag that floats over another player, placed in the HUD's world UI.
/// </summary>
public class PlayerName : MonoBehaviour
{
    public Vector3 Offset = new Vector3(0f, 2.2f, 0f);

    public PlayerScript Player { get; private set; }

    public void Initialize(PlayerScript player)
    {
        Player = player;

        if (PanelManager.Instance != null)
        {
            PanelManager.Instance.AddToWorldUI(transform);
        }

        var label = GetComponentInChildren<TextMeshProUGUI>();
        if (label != null)
        {
            label.text = player.PlayerSelection.Gamertag;
        }
        LateUpdate();
    }

    private void LateUpdate()
    {
        if (Player == null)
        {
            return;
        }

        // The world UI is anchored at the screen's bottom-left, so the tag goes at the screen point.
        Vector3 position = Player.transform.position + Offset;
        var cam = Player.Controller != null ? Player.Controller.Camera : Camera.main;
        transform.position = cam != null ? cam.WorldToScreenPoint(position) : position;
    }
}
