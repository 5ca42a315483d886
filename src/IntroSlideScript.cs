using UnityEngine;

/// <summary>
/// One intro slide: the object it shows and how long it stays.
/// </summary>
public class IntroSlideScript : MonoBehaviour
{
    public GameObject Scene;
    public float Duration = 3f;
}
