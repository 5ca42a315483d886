/*
 * Drives a third-person controller from a CharacterInput. Awake creates the input and applies the
 * configured run toggle. Start chooses mouse or gamepad camera control from the stored gamepad
 * index, so SetGamepadIndex must run before Start for that choice to see it. Each Update copies
 * movement and run into the base fields and, while camera input is enabled, cycles the camera mode
 * and forwards aim.
 */
using Config;
using Lorrevia;
using UnityEngine;

public class FWFThirdPersonInput : MilkThirdPersonInput
{
	protected override void Awake()
	{
		base.Awake();
		this.characterInput = new CharacterInput();
		this.characterInput.RunToggle = GameConfig.GameConfigSection.RunToggle;
	}

	public CharacterInput Input
	{
		get
		{
			return this.characterInput;
		}
	}

	protected override void Start()
	{
		base.Start();
		MilkThirdPersonCamera controller = base.Controller.ThirdPersonCamera;
		GamepadIndex? gamepadIndex = this.gamepadIndex;
		bool useMouse;
		// A null index means mouse. A set index means mouse only when it is -1, so index 0 gives
		// gamepad control.
		if (gamepadIndex != null)
		{
			GamepadIndex? gamepadIndex2 = this.gamepadIndex;
			GamepadIndex valueOrDefault = gamepadIndex2.GetValueOrDefault();
			useMouse = ((int)valueOrDefault == -1 && gamepadIndex2 != null);
		}
		else
		{
			useMouse = true;
		}
		controller.UseMouse = useMouse;
	}

	public void SetGamepadIndex(GamepadIndex? gamepadIndex)
	{
		this.gamepadIndex = gamepadIndex;
		// Updates both the stored index used by Start and the CharacterInput that reads devices.
		this.characterInput.SetGamepadIndex(gamepadIndex);
	}

	protected override void Update()
	{
		this.movementVector = this.characterInput.Movement;
		this.run = this.characterInput.Run;
		if (base.Controller.ThirdPersonCamera.EnableInput)
		{
			if (this.characterInput.SwitchCamera)
			{
				GameConfigSection gameConfigSection = GameConfig.GameConfigSection;
				MilkThirdPersonCamera thirdPersonCamera = base.Controller.ThirdPersonCamera;
				// Steps through three modes with wraparound, so mode 2 goes to 0. The camera and
				// the configured default camera both receive the new mode.
				MilkThirdPersonCamera.CameraModes cameraMode = (MilkThirdPersonCamera.CameraModes)(((int)base.Controller.ThirdPersonCamera.CameraMode + 1) % 3);
				MilkThirdPersonCamera.CameraModes cameraMode2 = (MilkThirdPersonCamera.CameraModes)(((int)base.Controller.ThirdPersonCamera.CameraMode + 1) % 3);
				thirdPersonCamera.CameraMode = cameraMode2;
				gameConfigSection.DefaultCamera = cameraMode;
			}
			base.Controller.ThirdPersonCamera.Aim = this.characterInput.Aim;
			return;
		}
		// While camera input is disabled, aim is cleared every frame instead of keeping the last
		// value.
		base.Controller.ThirdPersonCamera.Aim = Vector2.zero;
	}

	private void OnSettingsChanged()
	{
		// Resets the input group, then rereads the run toggle, which Awake otherwise reads only
		// once.
		this.characterInput.ResetInputGroup();
		this.characterInput.RunToggle = GameConfig.GameConfigSection.RunToggle;
	}

	private CharacterInput characterInput;

	private GamepadIndex? gamepadIndex;
}
