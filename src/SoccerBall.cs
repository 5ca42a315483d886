using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;


/// <summary>
/// Describes the behavior of a soccer ball object.
/// </summary>
partial class SoccerBall : MonoBehaviour
{
    const float ImpactInterval = 0.3f;

    [Header("Ball Parameters")]
    public float HitStrength = 2.0f;
    public float HitElevationBase = 1.0f;
    public float HitElevationStrength = 0.25f;

    [Header("Sound Parameters")]
    public ClipGroup KickSfx;

    // Non-showed parameters
    Rigidbody rb;

    KeyValuePair<PlayerScript, float> lastImpact = new KeyValuePair<PlayerScript, float>();
    AudioSource aSource;
    float lastBounce = 0.0f;
    Vector3 initialPosition;

    public Vector3 InitialPosition { get { return initialPosition; } }

    private void Awake()
    {
        // Captured in Awake so Reset returns to the spot placed in the scene.
        initialPosition = transform.localPosition;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // A low threshold keeps a slowly rolling ball simulated instead of freezing.
        rb.sleepThreshold = 0.01f;
        aSource = GetComponent<AudioSource>();
        lastBounce = Time.time;
    }

    /// <summary>
    /// Resets the ball to its initial position.
    /// The initial position is the one it had when the Awake method was called.
    /// </summary>
    public void Reset()
    {
        if (transform == null || rb == null)
            return;

        transform.localPosition = initialPosition;
        // Random yaw hides any repeated look after each reset.
        transform.localRotation = Quaternion.AngleAxis(Random.value * 360.0f, Vector3.up);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    void OnCollisionEnter(Collision collision)
    {
        var player = collision.gameObject.GetComponentInParent<PlayerScript>();

        if (player != null)
        {
            // Ignore collision for a short time after a kick
            if (lastImpact.Key == player && Time.time - lastImpact.Value < ImpactInterval)
            {
                return;
            }

            // Make the ball go in the same direction as the player is facing
            // (add a bias towards the normal if it wouldn't seem natural)
            if (collision.contacts.Length > 0)
            {
                // Recorded before the impulse so contacts with the same player during the next
                // ImpactInterval seconds are ignored.
                lastImpact = new KeyValuePair<PlayerScript, float>(player, Time.time);
                // Clearing velocity first makes the kick independent of how the ball was already
                // moving.
                rb.velocity = Vector3.zero;

                // Kick strength and lift both scale with the player's current speed, so a standing
                // player gives only HitElevationBase of lift.
                var impactForce = player.Controller.Speed;
                // Averages the flat facing direction with the flat contact normal; the sum is not
                // renormalized, so opposing vectors shrink the push toward zero.
                var impactDirection =
                    ((player.transform.forward._X0Z().normalized + collision.contacts[0].normal._X0Z()) * 0.5f);

                rb.AddForce(impactForce * impactDirection._X0Z() * HitStrength +
                            new Vector3(0, HitElevationBase + impactForce * HitElevationStrength, 0), ForceMode.Impulse);
                if (KickSfx != null && aSource != null)
                {
                    KickSfx.Play(aSource, 1, 1);
                    // A kick also resets the bounce timer, so the bounce sound stays silent right
                    // after a kick.
                    lastBounce = Time.time;
                }
            }
        }
        else
        {
            // Bounce against anything that is not a player
            if (Time.time - lastBounce < ImpactInterval)
            {
                return;
            }

            // Scaled so bounce sound needs relative speed above 3; volume reaches its 0.5 cap at
            // 5.
            float bSpeed = collision.relativeVelocity.magnitude / 5.0f;
            if (bSpeed > 0.6f && KickSfx != null && aSource != null)
            {
                KickSfx.Play(aSource, 1.0f, Mathf.Clamp01(bSpeed) * 0.5f);
                lastBounce = Time.time;
            }
        }
    }
}
