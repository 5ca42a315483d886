/*
 * Starts a farm session for player one with no gamepad assigned. Awake makes sure a storage device
 * is ready and then runs StartDedicated as a coroutine. That coroutine resets the game manager,
 * initializes config and farm data, waits for both, and opens the farm slot named by the "-slot"
 * command-line argument in public play mode.
 */
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game.Storage;
using Lorrevia.Input;
using Lorrevia.Utils;
using Logic.Mode;
using System.Collections.Generic;
using Config;
using System.Collections;

class DedicatedServerScript : MilkPanel
{
    public override void Awake()
    {
        base.Awake();

        var index = PlayerIndex.One;

        ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(index);
        gamer.SetMainGamepad(GamepadIndex.None);

        if (!StorageManager.Instance.PlayerStorageDeviceReady(index))
        {
            // If no device is returned, the callback does nothing and the dedicated start never
            // runs.
            StorageManager.Instance.AskForStorageDevice(index, (device, dIndex) =>
            {
                if (device != null)
                {
                    StartCoroutine(StartDedicated(device.Gamer));
                }
            });
        }
        else
        {
            StartCoroutine(StartDedicated(gamer));
        }
    }

    private IEnumerator StartDedicated(ISignedInGamer gamer)
    {
        GameManager.Clear();
        GameManager.SetMainPlayer(gamer.PlayerIndex);
        InputManager.SetIndex(GamepadIndex.None);
        ControllerBindsText.RefreshIfNeeded();

        GameConfig.InitInstance(gamer.PlayerIndex);
        FarmManager.Initialize(gamer.PlayerIndex);

        // Polls once per frame until both config and farm data report initialized.
        while (!GameConfig.Initialized || !FarmManager.Instance.Initialized)
        {
            yield return null;
        }

        if(FarmManager.Instance == null)
        {
            FarmManager.Initialize(gamer.PlayerIndex);
        }

        int farmSlot = 0;
        var args = new List<string>(System.Environment.GetCommandLineArgs());
        // With arguments "-slot 3", the value after the flag is parsed to 3; without the flag, or
        // with nothing after it, slot 0 is used.
        int slotArgIndex = args.IndexOf("-slot");

        if (slotArgIndex != -1 && args.Count > slotArgIndex + 1)
        {
            farmSlot = GameMath.ParseInt(args[slotArgIndex + 1]);
        }

        var farm = FarmManager.Instance.GetOrCreateFarm(farmSlot);

        farm.SetPlayMode(PlayMode.Public);
        MainScreen.PlayFarm(farm, false);
    }
}
