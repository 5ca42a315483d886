using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Base of a game stage: the one stage alive at a time, its loading/playing/disabled state, the
/// main local player's object and the stage's audio mixer.
/// </summary>
public abstract class BaseStageScript : MonoBehaviour
{
    public enum BaseStageState
    {
        Loading,
        Playing,
        Disabled
    }

    private static BaseStageScript instance;

    public static bool HasInstance => instance != null;
    public static BaseStageScript Instance => instance;

    public AudioMixer Mixer;

    public BaseStageState BaseState { get; protected set; } = BaseStageState.Loading;
    public bool IsPlaying => BaseState == BaseStageState.Playing;

    /// <summary>The main local player's object.</summary>
    public GameObject Player { get; protected set; }

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Stops game time; returns whether the game is paused (a stage that cannot stop time answers
    /// false).
    /// </summary>
    public virtual bool Pause()
    {
        Time.timeScale = 0f;
        return true;
    }

    /// <summary>
    /// The stage stops playing for good, as it is being left.
    /// </summary>
    public void Disable()
    {
        BaseState = BaseStageState.Disabled;
    }
}
