/*
 * Scene switcher that starts with its panel: it fades audio through the mixer's "Fade" snapshot,
 * waits half a real-time second, then goes to the section held in the static LoadSection, which
 * must be set before this loader starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

public class StageLoader : MilkPanel
{
	public enum Sections {
		MainMenu,
		Stage
	}

	public static Sections LoadSection = Sections.MainMenu;

	public override void Start()
	{
		base.Start();

		StartCoroutine(LoadStage());
	}

	private IEnumerator LoadStage()
	{
		Debug.Log("StageLoader.LoadStage()");

		// stop the audio
		if (JukeboxScript.Instance != null) {
			AudioMixer mixer = JukeboxScript.MainMixer;
			if (mixer != null) {
				var snapshot = mixer.FindSnapshot ("Fade");
				if (snapshot != null) {
					snapshot.TransitionTo (1f);
				}
			}
		}

		// WaitForSecondsRealtime does NOT account for game pausing
		yield return new WaitForSecondsRealtime(0.5f);

		switch (LoadSection) {
			case Sections.Stage:
				var ss = SceneManager.GetActiveScene();
				var cam = Camera.main;

				// load stage
				yield return SceneManager.LoadSceneAsync("Stage", LoadSceneMode.Additive);
				// The scene just loaded is the last one in the list, so it becomes active before
				// the menu scene is unloaded.
				SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));

				// hack, disable event system while in stage
				EventSystem.current.enabled = false;

				while (!StageScript.Instance.Loaded) {
					yield return new WaitForEndOfFrame();
				}

				// cam was taken before the stage loaded, so this turns off the menu camera once
				// StageScript reports loaded.
				if (cam != null) {
					cam.enabled = false;
				}

				// unload menu
				yield return SceneManager.UnloadSceneAsync(ss);
				break;
			case Sections.MainMenu:
				SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
				break;
		}

		yield break;
	}
}
