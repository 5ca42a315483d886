/*
 * Waits on a gamepad-disconnected panel until any device releases Select, then makes that device
 * the main gamer's gamepad and closes the panel. Start clears the input indices. Update polls the
 * menu group each frame, doing nothing while there is no main gamer or once a press has been
 * handled. One frame later the pressing device, plus keyboard and mouse if different, become the
 * input indices, the stage resumes unless WasPaused, and the panel is popped.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml.Serialization;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using Lorrevia;
using Lorrevia.WishAPI.Network;
using Lorrevia.WishAPI.Session;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using UnityEngine.Scripting;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GamepadDisconnectedScript : MonoBehaviour
{
	/// <summary>
	/// When true, Resume leaves the stage paused and only pops the panel.
	/// </summary>
	public bool WasPaused;
	
	private bool buttonPressed;

	void Start()
	{
		Lorrevia.Input.InputManager.ClearIndices();
		
		Debug.Log("Starting GamepadDisconnected");
	}

	void Update()
	{
		if (buttonPressed)
		{
			return;
		}

		ISignedInGamer currentGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		if (currentGamer == null)
		{
			return;
		}

		ButtonInputState inputState = InputManager.Instance.MenuGroup.GetInputState<ButtonInputState>((int)AxisButton.Select);

		if (inputState.Released)
		{
			GamepadIndex whoPressed = inputState.WhoReleased.Gamepad;
			// Set at once so that frames before the delayed action runs don't start a second
			// coroutine.
			buttonPressed = true;
			StartCoroutine(Coroutines.DelayOneFrame(() =>
			{
				currentGamer.SetMainGamepad(whoPressed);
				
				List<GamepadIndex> inputIndices = new List<GamepadIndex>();
				inputIndices.Add(whoPressed);
				if (whoPressed != GamepadIndex.KeyboardAndMouse)
				{
					inputIndices.Add(GamepadIndex.KeyboardAndMouse);
				}
				InputManager.SetIndices(inputIndices);
				
				Resume();
			}));
		}
	}

	private void Resume()
	{
		if (!WasPaused && BaseStageScript.HasInstance)
		{
			StageScript.Instance.Resume();
		}
		PanelManager.Instance.Pop();
	}
}
