/*
 * Abstract hook through which intro code applies a fade amount; subclasses decide how the value is
 * shown.
 */
using UnityEngine;

public abstract class IntroFadeHandler : MonoBehaviour {
    public abstract void SetFade(float value);
}
