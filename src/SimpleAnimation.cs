using UnityEngine;

/// <summary>
/// A short scale pop on its object, played on demand (a title changing, for example).
/// </summary>
public class SimpleAnimation : MonoBehaviour
{
    public float Duration = 0.25f;
    public Vector3 FromScale = new Vector3(1.2f, 1.2f, 1f);
    public Vector3 ToScale = Vector3.one;

    private float time = -1f;
    private bool reverse;

    /// <summary>
    /// Reverse plays from ToScale back to FromScale. Without restart, a running animation goes on.
    /// </summary>
    public void Play(bool reverse, bool restart)
    {
        if (!restart && time >= 0f)
        {
            return;
        }

        this.reverse = reverse;
        time = 0f;
        Apply(0f);
    }

    private void Update()
    {
        if (time < 0f)
        {
            return;
        }

        time += Time.unscaledDeltaTime;
        float t = Duration > 0f ? Mathf.Clamp01(time / Duration) : 1f;
        Apply(t);
        if (t >= 1f)
        {
            time = -1f;
        }
    }

    private void Apply(float t)
    {
        transform.localScale = Vector3.Lerp(FromScale, ToScale, reverse ? 1f - t : t);
    }
}
