/*
 * UI panel asset holding two clip groups; each play method plays a random clip with its group's
 * volume and pitch, and does nothing if the group is missing or empty.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/UI/Panel Audio")]
public class PanelAudio : ScriptableObject {

    public ClipGroup OnCreate;
    public ClipGroup OnDestroy;

    private void playSound(ClipGroup group) {
        if (group != null && group.HasClips)
            AudioUtils.PlaySound(group.RandomClip, group.Volume, group.FinalPitch, 0, true);
    }

    public void PlayCreateSound() {
        playSound(OnCreate);
    }
    public void PlayDestroySound() {
        playSound(OnDestroy);
    }

}
