/*
 * Runs the photo-mode HUD. On Start it creates a separate PhotoMode object bound to the local
 * player, or to the player of a forced gamepad index, and listens for its pictures. Each frame it
 * shows or hides the whole HUD from the photo mode's ShowHUD flag, and closes on a menu release.
 * Closing destroys that object and clears the reference, after which Update returns at once.
 */
using Lorrevia;
using TMPro;
using UnityEngine;

class PhotoModeHud : MilkPanel
{
	private PhotoMode photoMode;
	public TextMeshProUGUI PictureTakenLabel;
	public TextMeshProUGUI ControlsLabel;

	[Multiline(10)]
	public string KeyboardText;
	[Multiline(10)]
	public string GamepadText;
	[Multiline(10)]
	public string ConsoleText;



	protected override bool IsHud
	{
		get
		{
			return true;
		}
	}

	public override void Start()
	{
		base.Start();

		var photoGo = new GameObject("PhotoMode");

		PictureTakenLabel.alpha = 0;

		photoMode = photoGo.AddComponent<PhotoMode>();
		LocalPlayerScript player = StageScript.Instance.LocalPlayer;
		Lorrevia.GamepadIndex index;
		if (StageScript.Instance.IsForcingGamepadIndex(out index))
		{
			player = StageScript.Instance.GetPlayerFromGamepadIndex(index);
		}
		photoMode.Init(player);
		photoMode.OnPictureTaken += OnPictureTaken;
		Lorrevia.Game.Awards.AwardManager.Instance.UnlockAward(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value, GameAwardIds.EnterPhotoMode);

		// Shows the gamepad or the keyboard control help, following the current input setting.
		ControlsLabel.GetComponent<UILocalizeLabel>().SetLabel(GameInit.Instance.GamepadInput ? GamepadText : KeyboardText);
	}

	private void OnPictureTaken(string filename)
	{
		// A coroutine cannot start on a disabled or inactive behaviour, so a picture taken then
		// gets no message. Stopping the running coroutine first restarts the four-second display
		// for each new picture.
		if (enabled && gameObject.activeInHierarchy)
		{
			StopAllCoroutines();
			StartCoroutine(PictureTaken(filename));
		}
	}

	System.Collections.IEnumerator PictureTaken(string filename)
	{
		PictureTakenLabel.text = Localization.Get("PictureTaken") + " " + filename;
		PictureTakenLabel.alpha = 1;

		yield return new WaitForSecondsRealtime(4.0f);
		yield return Lorrevia.Utils.Coroutines.LerpValue(1.0f, 0.0f, (f) => { PictureTakenLabel.alpha = f; }, Lorrevia.Utils.Coroutines.LerpType.SmoothStep, 2.0f);
	}

	public override void ActionBack()
	{
		base.ActionBack();

		Object.Destroy(photoMode.gameObject);
		photoMode = null;
	}

	public override void Update()
	{
		if (photoMode == null)
		{
			return;
		}

		GetComponent<CanvasGroup>().alpha = photoMode.ShowHUD ? 1 : 0;

		if (Interactable && Lorrevia.Input.InputManager.Instance.MenuGroup.IsReleased(1))
		{
			ActionBack();
		}

		base.Update();
	}
}
