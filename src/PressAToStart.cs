using System.Collections.Generic;
using Config;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using UnityEngine;

/// <summary>
/// The title's "press A": the device that confirms becomes player one's, whose profile, config and
/// farms are then loaded behind the loading panel.
/// </summary>
public class PressAToStart : MonoBehaviour
{
    public const string LoadingPlayerPanel = "UI/Menu/LoadingPlayer";

    private bool started;

    private void Update()
    {
        if (started || InputManager.Instance == null)
        {
            return;
        }

        var submit = InputManager.Instance.MenuGroup.GetInputState<ButtonInputState>((int)InputManager.MenuInputCodes.Submit);
        if (submit != null && submit.Released)
        {
            PressedA(submit.WhoReleased.Gamepad, false);
        }
    }

    /// <summary>
    /// Signs player one in on the gamepad; switchProfile signs in again even after a start.
    /// </summary>
    public void PressedA(GamepadIndex gamepad, bool switchProfile)
    {
        if (started && !switchProfile)
        {
            return;
        }
        started = true;

        var index = PlayerIndex.One;
        ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(index);
        gamer.SetMainGamepad(gamepad);

        // Keyboard and mouse stay usable beside the chosen gamepad.
        var indices = new List<GamepadIndex> { gamepad };
        if (gamepad != GamepadIndex.KeyboardAndMouse)
        {
            indices.Add(GamepadIndex.KeyboardAndMouse);
        }
        InputManager.SetIndices(indices);

        if (StorageManager.Instance.PlayerStorageDeviceReady(index))
        {
            SignIn(gamer);
        }
        else
        {
            StorageManager.Instance.AskForStorageDevice(index, (device, deviceIndex) =>
            {
                if (device != null)
                {
                    SignIn(device.Gamer);
                }
                else
                {
                    started = false;
                }
            });
        }
    }

    private void SignIn(ISignedInGamer gamer)
    {
        GameManager.Clear();
        GameManager.SetMainPlayer(gamer.PlayerIndex);
        ControllerBindsText.RefreshIfNeeded();

        GameConfig.InitInstance(gamer.PlayerIndex);
        FarmManager.Initialize(gamer.PlayerIndex);

        PanelManager.Instance.Switch(LoadingPlayerPanel);
    }
}
