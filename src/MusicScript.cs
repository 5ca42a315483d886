/*
 * Plays shuffled clips one at a time with looping off. Outside fall and winter it takes the next
 * clip from the happy list, otherwise from the sad list. Before each track it waits a random 5 to
 * 15 seconds. Each list keeps its own position and wraps to the start after its last clip, so a
 * season change resumes the other list where it stopped.
 */
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class MusicScript : MonoBehaviour
{
    private AudioSource aSource;
    public AudioClip[] HappyMood;
    public AudioClip[] SadMood;

    List<AudioClip> happyTracklist;
    int happyCurrentSong;

    List<AudioClip> sadTracklist;
    int sadCurrentSong;

    // Use this for initialization
    public void Start()
    {
        aSource = GetComponent<AudioSource>();
        aSource.loop = false;

        // init happy list
        happyTracklist = new List<AudioClip>(HappyMood);
        // Shuffled once at start, so the same order repeats on every cycle through the list.
        GameMath.Shuffle(happyTracklist);

        // init sad list
        sadTracklist = new List<AudioClip>(SadMood);
        GameMath.Shuffle(sadTracklist);

        radioCoroutine = StartCoroutine(RadioCoroutine());
    }

    Coroutine radioCoroutine;

    IEnumerator RadioCoroutine()
    {
        AudioClip currentSong = null;
        while (true)
        {
            // This pause uses real time, ignoring the time scale, while the wait for the track to
            // finish below uses scaled time.
            yield return new WaitForSecondsRealtime(Mathf.Lerp(5.0f, 15.0f, Random.value));

            var currentSeason = StageScript.Instance.FarmData.CurrentSeason;

            if (currentSeason != Season.Fall && currentSeason != Season.Winter)
            {
                currentSong = happyTracklist[happyCurrentSong];
                ++happyCurrentSong;
                if (happyCurrentSong >= happyTracklist.Count)
                    happyCurrentSong = 0;
            }
            else
            {
                currentSong = sadTracklist[sadCurrentSong];
                ++sadCurrentSong;
                if (sadCurrentSong >= sadTracklist.Count)
                    sadCurrentSong = 0;
            }

            // A null entry skips playback and goes straight to the next pause.
            if (currentSong != null)
            {
                aSource.clip = currentSong;
                aSource.Play();
                yield return new WaitForSeconds(currentSong.length);
            }
        }
    }
}
