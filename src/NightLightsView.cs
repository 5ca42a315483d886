using UnityEngine;

/// <summary>
/// Base of the farm's building and fence views: switches the view's night lights on while the
/// weather says it is night.
/// </summary>
public class NightLightsView : MonoBehaviour
{
    public GameObject[] NightLights;
    /// <summary>Where a building shows its preview model (the farmhand, for example).</summary>
    public Vector3 PreviewModelPosition;

    /// <summary>The prefab's authored scale, which wobbles return to.</summary>
    protected Vector3 baseScale = Vector3.one;

    private bool lightsOn = true;

    protected virtual void Awake()
    {
        SetLights(false);
    }

    protected virtual void Start()
    {
        SetLights(IsNight);
    }

    protected virtual void OnDestroy()
    {
    }

    private static bool IsNight => WeatherScript.Instance != null && WeatherScript.Instance.IsNight;

    private void Update()
    {
        if (IsNight != lightsOn)
        {
            SetLights(!lightsOn);
        }
    }

    private void SetLights(bool on)
    {
        lightsOn = on;
        if (NightLights == null)
        {
            return;
        }

        foreach (var lightObject in NightLights)
        {
            if (lightObject != null)
            {
                lightObject.SetActive(on);
            }
        }
    }
}
