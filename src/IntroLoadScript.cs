/*
 * When the intro finishes, it optionally transitions to AudioSnapshot over one second and loads
 * SceneName asynchronously, activating the scene as soon as it has loaded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class IntroLoadScript : MonoBehaviour {

    public string SceneName;
    public AudioMixerSnapshot AudioSnapshot;

    public void OnIntroFinished() {
        if (AudioSnapshot != null) {
            AudioSnapshot.TransitionTo(1);
        }
        StartCoroutine(LoadScene(SceneName));
    }

    IEnumerator LoadScene(string name) {
        var op = SceneManager.LoadSceneAsync(name);
        op.allowSceneActivation = true;
        yield return op;
    }

}
