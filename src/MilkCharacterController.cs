using UnityEngine;

/// <summary>
/// Moves a character on the ground from the movement, rotation and sprint that a subclass polls
/// each frame, easing its velocity; with movement disabled (remote players) something else moves it.
/// </summary>
public abstract class MilkCharacterController : MonoBehaviour, ICharacterController
{
    [Header("Movement Properties")]
    public float BaseSpeed = GameGlobals.PlayerSpeedWalk;
    public float SprintSpeed = GameGlobals.PlayerSpeedSprint;
    public float MinSpeed = 0.01f;
    public float VelocitySmoothTime = 0.1f;
    public bool EnableMovement = true;

    protected Vector3 rawMovement;
    protected Vector3 lastMovement;
    protected Vector3 lastMovementDamp;
    protected Vector3 currentVelocity;
    protected Vector3 currentVelocityLerp;
    protected float targetSpeed;

    private Vector3 lastPosition;

    /// <summary>Ground speed in metres per second, measured from how far the character moved.</summary>
    public float Speed { get; private set; }
    public bool IsSprinting { get; private set; }
    public float Rotation => transform.eulerAngles.y;

    protected virtual void Start()
    {
        lastPosition = transform.position;
    }

    protected abstract Vector2 pollMovement();
    protected abstract float pollRotation();
    protected abstract bool pollSprint();

    protected virtual void Update()
    {
        if (EnableMovement)
        {
            Vector2 movement = pollMovement();
            if (movement.sqrMagnitude > 1f)
            {
                movement = movement.normalized;
            }
            IsSprinting = pollSprint();
            targetSpeed = movement.magnitude * (IsSprinting ? SprintSpeed : BaseSpeed);

            Vector3 targetVelocity = new Vector3(movement.x, 0f, movement.y) * (IsSprinting ? SprintSpeed : BaseSpeed);
            currentVelocity = Vector3.SmoothDamp(currentVelocity, targetVelocity, ref currentVelocityLerp, VelocitySmoothTime, Mathf.Infinity, Time.deltaTime);
            transform.position += currentVelocity * Time.deltaTime;
            transform.rotation = Quaternion.Euler(0f, pollRotation(), 0f);
        }

        float dt = Time.deltaTime;
        Vector3 delta = transform.position - lastPosition;
        delta.y = 0f;
        Speed = dt > 0f ? delta.magnitude / dt : 0f;
        lastPosition = transform.position;
    }

    /// <summary>
    /// Without applyDelta the character jumps there and loses its momentum.
    /// </summary>
    public void SetPosition(Vector3 position, bool applyDelta)
    {
        transform.position = position;
        if (!applyDelta)
        {
            currentVelocity = Vector3.zero;
            currentVelocityLerp = Vector3.zero;
            lastPosition = position;
        }
    }

    public virtual void SetRotation(float rotation)
    {
        transform.rotation = Quaternion.Euler(0f, rotation, 0f);
    }
}
