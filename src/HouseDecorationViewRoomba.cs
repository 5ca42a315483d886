/*
 * Moves a child Roomba object around the floor. Init records the Roomba's local starting pose and
 * finds an AudioSource, and Reset, called by Init and after every move, stops the running wander
 * loop, restores that pose and starts RoombaAI. Each pass of RoombaAI picks a heading,
 * sphere-casts for an obstacle, turns toward the target, waits, drives with a squash and stretch,
 * bounces back to normal scale, reflects its heading and waits again.
 */
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;

partial class HouseDecorationViewRoomba : HouseDecorationView
{
    /// <summary>
    /// target is also drawn as a gizmo line when the object is selected.
    /// </summary>
    private Vector3 target, startingPos;
    private Quaternion startingRot;
    #region Exposed Variables
    public GameObject Roomba;

    /// <summary>
    /// Radius is the sphere-cast radius, the stand-off from the surface that was hit, and the
    /// distance at which driving stops.
    /// </summary>
    [Header("Roomba Properties")]

    [Range(0.1f, 1f)]
    public float Radius = 0.2f;


    /// <summary>
    /// Full width of the random heading cone; for example, 90 allows up to 45 degrees to either
    /// side of the current heading.
    /// </summary>
    [Range(10f, 180f)]
    public float AngleVariation = 90f;

    [Range(1f, 10f)]
    public float MaxWalkingDistance = 3f;

    [Range(0.5f, 5f)]
    public float MaxSpeed = 3f;

    /// Max waiting time between walking about the place
    [Range(0.0f, 4f)]
    public float PreferredWaitTime = 1f;

    /// <summary>
    /// Layers the sphere cast can hit when it looks for a wall or obstacle.
    /// </summary>
    public LayerMask CollidesWith;
    #endregion

    #region Private variables

    private AudioSource aSource;
    private Coroutine roombaBehaviour = null;

    #endregion

    #region Public Methods

    public override void Init(HouseDataView farmDataView, Logic.Farm.House.Furniture.BaseFurniture building)
    {
        base.Init(farmDataView, building);

        if (Roomba != null)
        {
            // The starting pose is only recorded when a Roomba is assigned; Reset restores it.
            startingPos = Roomba.transform.localPosition;
            startingRot = Roomba.transform.localRotation;
        }

        aSource = GetComponentInChildren<AudioSource>();

        Reset();
    }
    #endregion

    #region Unity Methods

    private void OnDrawGizmosSelected()
    {
        if(Roomba == null)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(target, Roomba.transform.position);
    }


    #endregion

    #region Protected Methods
    protected override void Building_OnMoved(Logic.Farm.House.Furniture.BaseFurniture building)
    {
        base.Building_OnMoved(building);

        Reset();
    }
    #endregion

    #region Private Methods

    IEnumerator RoombaAI()
    {
        target = transform.position;

        // Heading and wait times come from FastRandom seeded with the farm's WorldTicks; sound
        // pitch uses UnityEngine.Random.
        FastRandom rnd = new FastRandom(StageScript.Instance.FarmData.WorldTicks);

        RaycastHit hit = new RaycastHit();
        var forward = Roomba.transform.forward;

        while (true)
        {
            var direction = Quaternion.AngleAxis(Mathf.Lerp(-AngleVariation * 0.5f, AngleVariation * 0.5f, rnd.NextFloat()), Vector3.up) * forward;

            // The cast starts 0.05 ahead of the Roomba and Radius + 0.2 above it, so the sphere
            // clears the floor.
            if (Physics.SphereCast(Roomba.transform.position + Roomba.transform.forward * 0.05f + new Vector3(0, Radius + 0.2f, 0), Radius, direction, out hit, MaxWalkingDistance, CollidesWith))
            {
                // The surface normal is stored for the reflection later, and the target is pushed
                // off the hit point by Radius with its height set to zero.
                forward = hit.normal;
                target = hit.point + hit.normal * Radius;
                target.y = 0f;
            }
            else
            {
                // When nothing is hit, the Roomba heads back to the view's own position.
                target = transform.position;
                forward = target - Roomba.transform.position;
            }

            direction = target - Roomba.transform.position;
            float distanceToTarget = direction.magnitude;
            direction.Normalize();

            if (aSource != null)
            {
                aSource.pitch = Mathf.Lerp(0.8f, 1.2f, UnityEngine.Random.value);
                aSource.Play();
            }

            // Turns at 80 degrees per second until its forward is within about 5.7 degrees of the
            // direction (a dot product of 0.995), then snaps exactly onto it.
            while (Vector3.Dot(Roomba.transform.forward, direction) < 0.995f)
            {
                Roomba.transform.rotation = Quaternion.RotateTowards(Roomba.transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * 80);
                yield return new WaitForEndOfFrame();
            }

            Roomba.transform.rotation = Quaternion.LookRotation(direction);

            if (aSource != null)
            {
                aSource.Stop();
            }

            /// if distance to move is huge, play some wait animation
            if (distanceToTarget > 0.5f)
            {
                // Only legs longer than 0.5 pause before driving. With PreferredWaitTime 1 the
                // pause falls between 0 and 2 seconds.
                yield return new WaitForSeconds(Mathf.Lerp(Mathf.Max(0, PreferredWaitTime - 1f), PreferredWaitTime + 1f, rnd.NextFloat()));
            }

            float startingMovementTime;
            Vector3 stretchedScale;

            if (aSource != null)
            {
                aSource.pitch = Mathf.Lerp(0.8f, 1.2f, UnityEngine.Random.value);
                aSource.Play();
            }

            startingMovementTime = Time.time;
            stretchedScale = Vector3.one;

            // Driving stops once the Roomba is within Radius of the target, not exactly on it.
            while (distanceToTarget > Radius)
            {
                float tracedMaxSpeed;

                // Speed ramps from a quarter of MaxSpeed to full over the first second of driving;
                // Mathf.Lerp clamps after that.
                tracedMaxSpeed = Mathf.Lerp(MaxSpeed * 0.25f, MaxSpeed, Time.time - startingMovementTime);

                Roomba.transform.position = Vector3.MoveTowards(Roomba.transform.position, target, tracedMaxSpeed * Time.deltaTime);

                distanceToTarget = (Roomba.transform.position - target).magnitude;

                var scaleFactorSin = Mathf.Sin(Time.time * 8) * 0.04f;

                stretchedScale = new Vector3(1 + scaleFactorSin, 1 - scaleFactorSin * 2f, 1 + scaleFactorSin);

                // The blend starts halfway because t = (elapsed + 0.25) / 0.5, and it reaches the
                // full wobble 0.25 seconds into the leg.
                Roomba.transform.localScale = Vector3.Lerp(Vector3.one, stretchedScale, ((Time.time - startingMovementTime) + 0.25f) / 0.5f);
                yield return new WaitForEndOfFrame();
            }

            if (aSource != null)
            {
                aSource.Stop();
            }

            // Eases from the last stretched scale back to one over 0.4 seconds with a bounce
            // curve.
            yield return Coroutines.LerpValue(0, 1, (f) =>
            {
                Roomba.transform.localScale = Vector3.Lerp(stretchedScale, Vector3.one, f);
            }, Coroutines.LerpType.Bounce, 0.4f);

            Roomba.transform.localScale = Vector3.one;

            // The next heading is the current forward reflected about the stored normal, or about
            // the return direction if nothing was hit, and is flattened to the floor.
            forward = Vector3.Reflect(Roomba.transform.forward, forward);
            forward.y = 0f;

            yield return new WaitForSeconds(Mathf.Lerp(PreferredWaitTime, PreferredWaitTime + 1f, rnd.NextFloat()));
        }
    }

    /// <summary>
    /// Does nothing without a Roomba. It stops the previous loop first, so only one wander loop
    /// runs.
    /// </summary>
    public void Reset()
    {
        if(Roomba == null)
        {
            return;
        }

        if(roombaBehaviour != null)
        {
            StopCoroutine(roombaBehaviour);
        }

        Roomba.transform.localPosition = startingPos;
        Roomba.transform.localRotation = startingRot;

        roombaBehaviour = StartCoroutine(RoombaAI());
    }
    #endregion


}
