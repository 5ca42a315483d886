/*
 * Subclass of PlayerAnimator that adds nothing and uses its behaviour unchanged.
 */
using UnityEngine;

public class PreviewCharacterAnimator : PlayerAnimator
{
    public PreviewCharacterAnimator() : base() { }
}
