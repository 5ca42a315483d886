using UnityEngine;

/// <summary>
/// A HUD part that follows one local player: the one given by SetPlayer, or the stage's main local
/// player when none was given by the time it starts.
/// </summary>
public abstract class HudOwner : MonoBehaviour
{
    protected LocalPlayerScript player;

    public virtual void SetPlayer(LocalPlayerScript player)
    {
        this.player = player;
    }

    protected virtual void Start()
    {
        if (player == null && BaseStageScript.HasInstance)
        {
            SetPlayer(StageScript.Instance.LocalPlayer);
        }
    }
}
