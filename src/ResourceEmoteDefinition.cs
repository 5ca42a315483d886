/*
 * Holds an emote as start, middle and end animations, a prop and a transition-effect flag.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Resources (Emote)")]
public class ResourceEmoteDefinition : ResourceDefinition
{
    [Serializable]
    public class AnimationData
    {
        public AnimationClip BodyClip;
        public AnimationClip[] FaceClip;
        public uint FrameCount;
        public float TimeLength
        {
            get
            {
                // Length assumes 30 frames per second, so 45 frames lasts 1.5 seconds.
                return 1f * FrameCount / (float)30.0;
            }
        }
    }
    public bool IsLooped
    {
        get
        {
            // A middle animation with FrameCount 0 marks the emote as looping. A missing middle
            // animation means it does not loop.
            return MiddleAnim != null && MiddleAnim.FrameCount == 0;
        }
    }

    [Header("Animation Properties")]
    public AnimationData StartAnim;
    public AnimationData MiddleAnim;
    public AnimationData EndAnim;

    public CharacterProps.PropType Prop;
    public bool AllowTransitionFx = true;


}
