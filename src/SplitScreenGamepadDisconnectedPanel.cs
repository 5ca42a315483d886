/*
 * Shows this HUD element only while the gamepad assigned to its player reports itself
 * disconnected, and keeps it hidden otherwise. SetPlayer reads the player's gamepad index and
 * leaves the component enabled only when that index exists and is zero or more, so Update polls
 * only in that case.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorrevia;
using TMPro;
using Lorrevia.Input;
using UnityEngine.EventSystems;

// Show this panel when a gamepad is not connected

class SplitScreenGamepadDisconnectedPanel : HudOwner
{
    private CanvasGroup canvasGroup;

    private GamepadIndex? gamepadIndex;

    private bool visible = false;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Starting at alpha 0 matches visible = false, so Update writes alpha only when the
        // connection state actually flips.
        canvasGroup.alpha = 0;
    }

    public override void SetPlayer(LocalPlayerScript player)
    {
        base.SetPlayer(player);
        if (player != null)
        {
            gamepadIndex = player.PlayerSelection.GamepadIndex;
            enabled = (gamepadIndex.HasValue && gamepadIndex.Value >= 0);
        }
    }

    private void Update()
    {
        if (gamepadIndex.HasValue && gamepadIndex.Value >= 0)
        {
            var state = !Gamepad.Instance(gamepadIndex.Value).Connected;
            if (visible != state)
            {
                canvasGroup.alpha = (state ? 1 : 0);
                visible = state;
            }
        }
    }
}
