/*
 * Plays the assigned particle group when any collider enters this object's trigger, unless the
 * group is unset or already playing.
 */
using UnityEngine;

public class TriggerFX : MonoBehaviour
{

    public ParticleGroup FxGameObject;

    void OnTriggerEnter(Collider other)
    {
        if (FxGameObject != null && !FxGameObject.isPlaying)
        {
            FxGameObject.Play();
        }
    }
}
