// The scenes that the game loads by name, as the engine would build them: for each, the root
// objects that the game's code looks up.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

internal static class Scenes
{
    /// <summary>
    /// The Windows player has AppData set and its LocalLow folder for the company and product
    /// made, where the game writes its log; here they lie under the persistent data folder.
    /// </summary>
    internal static void PrepareWindowsFolders()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AppData")))
            Environment.SetEnvironmentVariable("AppData", Path.Combine(Application.persistentDataPath, "Roaming"));
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("AppData"), "..", "LocalLow", Application.companyName, Application.productName));
    }

    internal static void Register()
    {
        Engine.RegisterScene("GameInit", () =>
        {
            new GameObject("GameInit", typeof(GameInit));
            var script = new GameObject("GameInitScript").AddComponent<GameInitScript>();
            script.NextScene = "MainMenu";
            script.ErrorObject = new GameObject("Error");
            script.ErrorObject.transform.SetParent(script.transform, false);
            script.ErrorObject.SetActive(false);
            script.Text = script.ErrorObject.AddComponent<TextMeshProUGUI>();
            AddCameraAndJukebox(out _);
        });
        Engine.RegisterScene("MainMenu", () =>
        {
            var menu = new GameObject("Menu");
            new GameObject("Canvas", typeof(Canvas)).transform.SetParent(menu.transform, false);
            menu.AddComponent<PanelManager>().OnPanelChange += LogPanel;
            menu.AddComponent<MenuScreenScript>();
            new GameObject("EventSystem", typeof(EventSystem), typeof(MilkInputModule));
            AddCameraAndJukebox(out JukeboxScript jukebox);
            jukebox.StartingSong = Resources.Load<AudioClip>("Audio/Music/Menu");
            // The stages that the customisation and split-screen panels put their previews on.
            foreach (var preview in new[] { "AvatarPreview", "VehiclePreview", "PetPreview", "AvatarPresetPreview", "VehiclePresetPreview", "PetPresetPreview" })
                new GameObject(preview);
            var slots = new GameObject("SplitScreenPreview").transform;
            for (int i = 0; i < 4; i++)
                new GameObject("Slot" + i).transform.SetParent(slots, false);
        });
        Engine.RegisterScene("Stage", () =>
        {
            // StageScript brings its own panel manager (UI/PanelManager) and each local player
            // its camera; the scene's camera follows the stage itself, as a dedicated server has
            // no local camera. The cheats' script is the stage's too (it removes itself as it wakes).
            var stage = new GameObject("Stage");
            stage.SetActive(false);
            stage.AddComponent<StageScript>().Mixer = mixer;
            stage.AddComponent<CheatsScript>();
            stage.SetActive(true);
            AddCameraAndJukebox(out JukeboxScript jukebox).AddComponent<MilkThirdPersonCamera>().Target = stage;
            // The farm's music plays on the jukebox's object; the ambience (StageItems) plays the
            // jukebox itself.
            var music = jukebox.gameObject;
            music.AddComponent<AudioSource>().outputAudioMixerGroup = mixer.groups[1];
            var radio = music.AddComponent<MusicScript>();
            radio.HappyMood = new[] { Resources.Load<AudioClip>("Audio/Music/Farm") };
            radio.SadMood = new[] { Resources.Load<AudioClip>("Audio/Music/FarmWinter") };
            new GameObject("EventSystem", typeof(EventSystem), typeof(MilkInputModule));
            new GameObject("PanelLog", typeof(PanelLog));
            new GameObject("ChatLog", typeof(ChatLog));
        });
    }

    private static AudioMixer mixer;

    /// <summary>
    /// The scenes' camera with the listener, and their music player over the game's mixer, its
    /// groups and snapshots (silent here).
    /// </summary>
    private static GameObject AddCameraAndJukebox(out JukeboxScript script)
    {
        if (mixer == null)
        {
            mixer = new AudioMixer { name = "MainMixer" };
            mixer.groups = Array.ConvertAll(new[] { "Master", "Music", "Menu", "Effects", "Chat" }, n => new AudioMixerGroup { name = n, audioMixer = mixer });
            mixer.snapshots = new[] { new AudioMixerSnapshot { name = "Snapshot" }, new AudioMixerSnapshot { name = "Fade" } };
        }
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
        camera.tag = "MainCamera";
        var jukebox = new GameObject("Jukebox");
        jukebox.SetActive(false);
        script = jukebox.AddComponent<JukeboxScript>();
        script.MixerGroup = mixer.groups[1];
        script.Snapshot = mixer.snapshots[0];
        jukebox.AddComponent<JukeboxLog>();
        jukebox.SetActive(true);
        return camera;
    }

    /// <summary>Nothing is heard here, so the log says which clip the jukebox starts to play.</summary>
    private class JukeboxLog : MonoBehaviour
    {
        private readonly Dictionary<AudioSource, AudioClip> heard = new Dictionary<AudioSource, AudioClip>();

        private void LateUpdate()
        {
            foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
            {
                AudioClip clip = source.isPlaying ? source.clip : null;
                heard.TryGetValue(source, out AudioClip last);
                heard[source] = clip;
                if (clip != null && clip != last)
                {
                    mixer.GetFloat("MusicVolume", out float music);
                    Debug.Log("Jukebox plays: " + clip.name + " (music volume " + music.ToString("0.0") + " dB)");
                }
            }
        }
    }

    /// <summary>
    /// Nor is the chat: on an online farm the log says each line that comes to it, while the stage
    /// lasts (an earlier farm's network logic still hears the players come and go).
    /// </summary>
    private class ChatLog : MonoBehaviour
    {
        private FWFNetworkLogic logic;

        private void Awake()
        {
            if (Lorrevia.GameUtils.Mode.GameManager.TryGetGameData(out Logic.Mode.FarmWithFriendsGameData data) && data.IsOnline)
            {
                logic = data.NetworkLogic;
                logic.OnChatEntryAdded += Log;
            }
        }

        private void OnDestroy()
        {
            if (logic != null)
                logic.OnChatEntryAdded -= Log;
        }

        private static void Log(FWFNetworkLogic.ChatEntry entry)
        {
            Debug.Log("Chat: " + entry.msgType + " " + entry.Gamertag + (string.IsNullOrEmpty(entry.Text) ? "" : ": " + entry.Text));
        }
    }

    /// <summary>Logs the panels of the panel manager that the stage brings later (UI/PanelManager).</summary>
    private class PanelLog : MonoBehaviour
    {
        private PanelManager watched;

        private void LateUpdate()
        {
            if (PanelManager.Instance == watched)
                return;
            watched = PanelManager.Instance;
            if (watched == null)
                return;
            watched.OnPanelChange += LogPanel;
            LogPanel(watched.CurrentPanel);
        }
    }

    /// <summary>Nothing is drawn here, so the log says which panel is on screen, with a dialog's title and text.</summary>
    private static void LogPanel(MilkPanel panel)
    {
        TextMeshProUGUI title = (panel as UIMessageBoxContainer)?.Title ?? (panel as UITextInputContainer)?.Title;
        TextMeshProUGUI body = (panel as UIMessageBoxContainer)?.Body ?? (panel as UITextInputContainer)?.Body;
        Debug.Log("Panel on screen: " + (panel != null ? panel.name : "none") + (title != null && body != null ? " (" + title.text + ": " + body.text + ")" : ""));
    }
}
