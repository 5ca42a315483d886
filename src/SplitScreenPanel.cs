/*
 * Shows a splitscreen hint while its parent MilkPanel is interactable, and listens for the press
 * that opens the splitscreen menu. Each frame it scans the connected gamepads other than the main
 * player's, and releasing X on one of them pushes the menu for that pad. If no pad fired and the
 * main player has a gamepad, releasing either Control key pushes the menu with no pad. The canvas
 * group is shown fully or hidden depending on whether either route is available.
 */
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using System.Text;
using TMPro;
using UnityEngine;

internal class SplitScreenPanel : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private MilkPanel panel;
    private StringBuilder sb;
    private TextMeshProUGUI label;
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Hidden until Update finds a route.
        canvasGroup.alpha = 0.0f;
        panel = GetComponentInParent<MilkPanel>();
        sb = new StringBuilder();
        label = GetComponentInChildren<TextMeshProUGUI>();
    }

    void Update()
    {
        // Returning here skips the alpha update, so the hint keeps its last visibility while the
        // panel is not interactable.
        if (panel == null || !panel.Interactable)
        {
            return;
        }
        bool found = false;
        GamepadIndex gamepadIndex = GamepadIndex.None;
        sb.Length = 0;
        if (GameManager.MainPlayerIndex.HasValue)
        {
            var gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
            if (gamer == null)
            {
                return;
            }
            var sdl = false;
            for (GamepadIndex i = default(GamepadIndex); i <= Gamepad.MaxGamepadIndex; i++)
            {
                var gp = Gamepad.Instance(i);
                if (!gp.Connected)
                    continue;
                if (gamer.MainGamepad != i)
                {
                    found = true;
                    // Records the highest-numbered other pad. If it stays None, the prompt shows
                    // the Control key instead of the X button.
                    if (i > gamepadIndex)
                        gamepadIndex = i;
                    if (gp.ButtonReleased(Buttons.X))
                    {
                        OpenSplitScreenMode(i);
                        sdl = true;
                        // Stops at the first pad that released X; sdl keeps the keyboard check
                        // from opening the menu again in the same frame.
                        break;
                    }
                }
            }
            if (!sdl && gamer.MainGamepad != GamepadIndex.None)
            {
                found = true;
                if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
                {
                    OpenSplitScreenMode(GamepadIndex.None);
                }
            }
        }
        if(found)
        {
            if(gamepadIndex == GamepadIndex.None)
            {
                sb.AppendFormat(Localization.Get("Splitscreen"), Localization.GetSpriteText("Key_LeftCtrl"));
            }
            else
            {
                sb.AppendFormat(Localization.Get("Splitscreen"), Localization.GetSnippet("{Gamepad_ButtonX}"));
            }
            // The same StringBuilder is reused each frame, emptied by the Length reset above.
            label.SetLabelText(sb);
        }
        canvasGroup.alpha = found ? 1 : 0;
    }
    void OpenSplitScreenMode(GamepadIndex gamepadIndex)
    {
        // Pushes the menu and hands it the pad that asked, or None for the keyboard route.
        var panel = PanelManager.Instance.Push("UI/Menu/SplitScreen");
        panel.GetComponent<SplitScreenScreen>().Init(gamepadIndex);
    }
}
