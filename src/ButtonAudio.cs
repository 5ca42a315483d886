/*
 * Holds a UI button's select and interact clip groups and plays a random clip from one of them
 * through AudioUtils.PlaySound, using the group's volume and pitch. Interact sounds are flagged
 * important and select sounds are not. A null or empty group plays nothing.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/UI/Button Audio")]
public class ButtonAudio : ScriptableObject
{
    public ClipGroup OnSelectAudio;

    public ClipGroup OnInteractAudio;

    [Range(0f, 1f)]
    public float Spatialize;

    private void playSound(ClipGroup group, float pan = 0f, bool important = false)
    {
        if (group != null &&
            group.HasClips)
        {
            AudioUtils.PlaySound(group.RandomClip,
                                 group.Volume,
                                 group.FinalPitch,
                                 pan,
                                 important);
        }
    }


    public void PlaySelectSound(float pan = 0f)
    {
        playSound(OnSelectAudio, pan);
    }


    public void PlayInteractSound(float pan = 0f)
    {
        playSound(OnInteractAudio, pan, true);
    }
}
