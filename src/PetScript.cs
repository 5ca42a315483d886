using System.Collections;
using UnityEngine;
using Logic.Farm;
using Lorrevia.Utils;

/// <summary>
/// A script for controlling the pet.
/// </summary>
public abstract partial class PetScript : MonoBehaviour
{
	// Pet behaviour variables
	private Vector3 headOffset;
	private Vector3 lastValidTargetPos;
	private Vector3 velDamp;
	private const float TurnSpeed = 4;
	/// <summary>
	/// A pet farther than this from the owner is teleported back; it is halved when the owner is
	/// out of sight and differs in height.
	/// </summary>
	private const float RespawnDistance = 30.0f; // if player is farther away than this the pet will respawn behind him
	private const float TimeBetweenJumps = 0.75f;
	private const float JumpHeight = 3.3f; // upward velocity given to the pet when it jumps
	private const float RandomTalkChange = 0.1f; // chance of randomly switching to talking
	private const float RandomTalkMinTime = 4; // time in seconds between each random talk
	private const float MinSitTime = 4;
	private const float DistanceFollowWhenIdle = 4; // distance from Player where pet will idle
	private const float DistanceStopWhenFollowing = 1; // distance from Player where pet stops following and wait

	private const float FlyingHeight = 1; // a flying pet stays hovering on top of ground at ground height + 1
	private const float FlyingHeightRandom = 0.3f; // and it varies the hover height a bit

	/// <summary>
	/// If this is a flying pet instead of a ground based.
	/// </summary>
	private bool isFlyingPet;

	/// <summary>
	/// Rigidbody of this pet.
	/// </summary>
	protected Rigidbody rb;

	/// <summary>
	/// Used internally for raycast information.
	/// </summary>
	private RaycastHit hitInfo;

	/// <summary>
	/// Reference to main camera.
	/// </summary>
	private Camera mainCam;

    /// <summary>
    /// Collider of this pet.
    /// </summary>
    private new Collider collider;

	/// <summary>
	/// Forces the Pet into following behaviour, even if Player isn't farther away than DistanceFollowWhenIdle distance.
	/// </summary>
	private bool forceFollow;

	/// <summary>
	/// The velocity which the following behaviour will try to achieve. Pets have a max speed and is using a smooth follow, so it's not instant.
	/// 
	/// Also used for idle behaviour, because this script will be responsible of the Pet's transform.
	/// </summary>
	protected Vector2 targetVelocity;

	/// <summary>
	/// Time when Pet jumped last time.
	/// </summary>
	private float lastJumpTime;
	private float heightBeforeJump;

	private float lastStateChangeTime;
	private float lastTalkTime;

	private PetState state;
	
    /// <summary>
    /// If Pet can see Player (raycast).
    /// </summary>
    private bool canSeePlayer;

    /// <summary>
    /// The Player instance (on server) of the owner of this pet.
    /// </summary>
    private PlayerScript player;

    /// <summary>
    /// Is true if this is a remotely controlled pet.
    /// </summary>
    public abstract bool IsRemote { get; }

	protected PetScript()
	{
		headOffset = Vector3.up * 0.2f;
	}

	/// <summary>
	/// This pet has no landpaths and will fly, also has height change
	/// </summary>
	public bool IsFlyingPet
	{
		get => this.isFlyingPet;
		set
		{
			this.isFlyingPet = value;

			// A ground pet's collider sits raised and forward; a flying pet's is centred on its
			// body.
			var col = GetComponent<SphereCollider>();
			
			if(col != null)
				col.center = this.isFlyingPet ? Vector3.zero : new Vector3(0,.25f,.08f);				
		}
	}

	/// <summary>
	/// Get the body of this pet.
	/// </summary>
	public PetBody Body => GetComponent<PetBody>();

	/// <summary>
	/// Sets the position of this pet, deciding how to apply the value.
	/// </summary>
	/// <param name="position">Position pet is/will be moved to</param>
	/// <param name="applyDelta">If false, the velocity of the rigidbody will be set to zero and the position applied immediately; if true, the rigidbody is moved towards it</param>
	public void SetPosition(Vector3 position, bool applyDelta = false)
	{
		if (this.rb == null)
			return;

		if (!applyDelta)
		{
			this.rb.velocity = Vector3.zero;
			this.rb.position = position;
		}
		else
		{
			this.rb.MovePosition(position);
		}
	}

	/// <summary>
	/// Sets the rotation of this pet (similar to how SetPosition works).
	/// </summary>
	/// <param name="rotation">Rotation</param>
	public void SetRotation(Quaternion rotation)
	{
		if (this.rb == null) return;
		
		this.rb.MoveRotation(rotation);
	}

	/// <summary>
	/// The current velocity of this pet.
	/// </summary>
	public Vector3 Velocity => this.rb.velocity;

	/// <summary>
	/// This pet has respawned (was too far away from Player).
	/// </summary>
	public event System.Action<Vector3, Vector3> OnRespawn;

	/// <summary>
	/// This pet has jumped (soon we will hit ground). Only in jumping pet like Bunny.
	/// </summary>
	public event System.Action<Vector3> OnJump;

	/// <summary>
	/// Current state of Pet.
	/// </summary>
	public PetState State
	{
		get => this.state;
		protected set
		{
			if (this.state != value)
			{
				this.lastStateChangeTime = Time.time;

				switch (value)
				{
					case PetState.Jump:
						this.lastJumpTime = Time.time;
						break;
					case PetState.Talk:
						this.lastTalkTime = Time.time;
						break;
				}
			}
			
			this.state = value;

			// this resets the idle and following, it's not forceFollow anymore
			if (this.state != PetState.Idle)
			{
				this.forceFollow = false;
			}
		}
	}

	/// <summary>
	/// If Pet can see Player (raycast).
	/// </summary>
	public bool CanSeePlayer => this.canSeePlayer;

	/// <summary>
	/// The Player instance (on server) of the owner of this pet.
	/// </summary>
	public PlayerScript Player
	{
		get => this.player;
		set
		{
			// The old player is unhooked before the new one is stored; the new value must not be
			// null, because its transform is read straight away.
			this.onPlayerChange(this.player, value);
			this.player = value;
			this.lastValidTargetPos = this.player.transform.position;
		}
	}

	protected virtual void onPlayerChange(PlayerScript oldPlayer, PlayerScript newPlayer)
	{
		if (oldPlayer != null) oldPlayer.OnGestureStart -= Player_OnGestureStart;
		if (newPlayer != null) newPlayer.OnGestureStart += Player_OnGestureStart;
	}

	private void Player_OnGestureStart()
	{
		// pet should emote to when gestured by owner too:
		if (this.player.CurrentGesture != null)
		{
			// The reaction waits for the longer of the start animation and 45% of the middle
			// animation, so the pet emotes midway through the owner's gesture.
			StartCoroutine(talkDelayed(Mathf.Max(this.player.CurrentGesture.StartAnim.TimeLength, this.player.CurrentGesture.MiddleAnim.TimeLength * 0.45f)));
		}
	}

	IEnumerator talkDelayed(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);

		if (this.player.CurrentGesture == null)
			yield break;

		switch (this.state)
		{
			case PetState.Idle:
			case PetState.Sit:
				float dist = (this.player.transform.position._XZ() - transform.position._XZ()).magnitude;
				// Beyond one tile, come-here and whistle gestures make the pet follow instead of
				// emoting; the tile is 1 indoors and 2 outdoors.
				if (dist > 1 * this.playerTileSize) // is player doesn't want pet there, move towards it is a special gesture that utilize forceFollow
				{
					if (this.player.CurrentGesture.name == "EmoteComeHere" || this.player.CurrentGesture.name == "EmoteWhistle") // follow
					{
						State = PetState.Idle;
						forceFollow = true;
						break;
					}
				}

				State = PetState.Talk;
				break;

			case PetState.Following:
				if(this.player.CurrentGesture.name == "EmoteDeny")
					State = PetState.Sit;
				break;
		}
	}

	public virtual void Start()
	{
		this.rb = GetComponent<Rigidbody>();
		// A zero sleep threshold keeps the body awake, so velocity set from script is always
		// simulated.
		this.rb.sleepThreshold = 0;
		this.rb.velocity = Vector3.zero;

		this.state = PetState.Idle;
		this.lastStateChangeTime = 0;

		this.collider = GetComponent<Collider>();

		this.hitInfo = new RaycastHit();

		this.mainCam = Camera.main;

		// Only remote pets destroy themselves when their owner leaves the stage; Start and
		// OnDestroy must stay paired.
		if (IsRemote && BaseStageScript.HasInstance) StageScript.Instance.OnPlayerRemoved += OnPlayerRemoved;
	}

	protected virtual void OnDestroy()
	{
		if (IsRemote && BaseStageScript.HasInstance) StageScript.Instance.OnPlayerRemoved -= OnPlayerRemoved;
		if (this.player != null) this.player.OnGestureStart -= Player_OnGestureStart;
	}

	private void OnPlayerRemoved(PlayerScript player)
	{
		if (player == this.Player)
		{
			Destroy(this.gameObject);
		}
	}

	public void Respawn()
	{
		Vector3 spawnPos = this.Player.transform.position;
		bool spawnedInWorld = false;

		// pet spawns outside player camera (like playing hide n seek where pet teleports away and player follow the footprints) if there is an available land surface there
		// use only for owner player
		// raycast from camera where camera is facing to see if object are in front, or use it when not looking
		// use the land hit point
		if (this.mainCam != null && !this.player.IsRemote)
		{
			// Positive dot means the pet is in front of the camera on the XZ plane.
			bool isLookingAt = Vector3.Dot(this.mainCam.transform.forward._XZ().normalized, (this.transform.position - this.mainCam.transform.position)._XZ().normalized) > 0;
			if (!isLookingAt || Physics.Raycast(this.mainCam.transform.position, this.mainCam.transform.forward, 100, 257))
			{
				// ..because of problems with close edge geometry changing the hit's normale (which gets applied to pet position), add a little bit safety offset
				Vector2 safe = this.mainCam.transform.position._XZ() - this.mainCam.transform.forward._XZ() * 2;
				spawnPos = safe._X0Y();
				spawnPos.y = this.mainCam.transform.position.y; // we mostly want to respawn on the same level as Player (no jumping onto wall tops)

				var cell = StageScript.Instance.FarmData.GetPosToChunk(spawnPos);
				var farmchunk = StageScript.Instance.FarmData.GetChunk(cell);
				if (farmchunk != null && farmchunk.IsUnlocked)
				{
					// Casts from one unit above the spot down 50 units, and only accepts ground
					// whose collider has a physics material.
					if (Physics.Raycast((Vector3) spawnPos + Vector3.up, -Vector3.up, out this.hitInfo, 50, 257))
					{
						if (this.hitInfo.collider.sharedMaterial != null)
						{
							spawnPos = this.hitInfo.point + new Vector3(0, FlyingHeightRandom, 0);
							spawnedInWorld = true;
						}
					}
				}
			}
		}

		if (!spawnedInWorld)
		{
			// Fallback: a random XZ offset of 0.5 to 0.8 from the owner, raised by 0.3.
			spawnPos = this.Player.transform.position + GameMath.ToVector3XZ(GameMath.RandomVector2(0.5f, 0.8f), 0f) + new Vector3(0,FlyingHeightRandom,0); // could spawn out through wall, but should be ok most times

			// avoid spawning outside wall: (this method isn't good when there is no wall)
			var player = this.Player.transform.position + new Vector3(0,0.5f,0); // so char feet isn't included
			Vector3 dir = spawnPos - player;
			// If anything lies between the owner's chest and the fallback spot, the pet is placed
			// at the owner instead.
			if (Physics.Raycast(player, dir, dir.magnitude))
			{
				spawnPos = player;
			}
		}
		
		// This check comes after the spot is chosen but before anything is moved, so a slotted
		// gesture leaves the pet untouched.
		if (this.Player.IsCurrentGestureSlotted) return; // don't mess up a pet slotting gesture by teleporting during it

		if (this.OnRespawn != null) this.OnRespawn(transform.position, spawnPos);

		transform.position = spawnPos;
		transform.rotation = Quaternion.AngleAxis(Random.value * 360, Vector3.up);

		State = PetState.Idle;
		
		if (this.rb != null)
		{
			this.rb.velocity = Vector3.zero;
		}
		
		this.targetVelocity = Vector2.zero;

		// Resets the fallback target, or the pet would keep heading to a stale spot and respawn
		// again.
		this.lastValidTargetPos = this.Player.transform.position;
	}

    void OnDrawGizmosSelected()
    {
	    if (this.rb == null) return;

	    Gizmos.color = Color.yellow;
	    Gizmos.DrawLine(transform.position, transform.position + this.rb.velocity );
	    Gizmos.color = Color.cyan;
	    Gizmos.DrawWireSphere(this.lastValidTargetPos, 0.5f);
    }
    
    /// <summary>
    /// Checks if this pet should respawn. Triggers behaviours based on states etc.
    /// </summary>
    public void Update()
    {
	    float dist = (this.Player.transform.position - transform.position).magnitude;

	    Vector3 target = this.Player.transform.position; // we might override this target position if the player is behind a wall. Then we use lastValidTargetPos.
	    bool wasSeen = this.canSeePlayer;
	    float maxSeeDist = RespawnDistance;

	    RaycastHit hit = new RaycastHit();
	    // Sight is blocked by any hit within the shorter of the owner distance and 30 units, cast
	    // from head height.
	    this.canSeePlayer = !Physics.Raycast(transform.position + this.headOffset, target + this.headOffset - transform.position, out hit, Mathf.Min(dist, PetScript.RespawnDistance), 4097);

	    if (this.canSeePlayer) // can see a clear path? then set last valid target
	    {
		    this.lastValidTargetPos = target;
	    }
	    else // here we can't see, and have to use the last position where the raycast found a valid target
	    {
		    target = this.lastValidTargetPos;
		    // With the owner out of sight, the respawn limit shrinks from 30 to 15 as the height
		    // gap grows from 0 to 1 unit.
		    maxSeeDist = Mathf.Lerp(RespawnDistance, RespawnDistance / 2f, Mathf.Clamp01(Mathf.Abs(this.Player.transform.position.y - transform.position.y))); // respawn sooner when we are following but can't see the player
	    }

	    Vector2 toTargetXZ = target._XZ() - transform.position._XZ();
	    float targetDist = toTargetXZ.magnitude;

		// something has gone wrong if there are enormous differences in distance or player has warped away
		if (dist > maxSeeDist || Mathf.Abs(target.y - transform.position.y) > 4)
	    {
		    Respawn();
		    return;
	    }
	    
	    // rotate pet to velocity direction
	    Vector2 xzVel = rb.velocity._XZ();
	    float velMag = xzVel.magnitude;
	    // While jumping, any movement counts as full speed so the pet turns quickly to face its
	    // jump.
	    if (velMag > 0.01f && this.state == PetState.Jump)
	    {
		    velMag = 1;
	    }

	    if (velMag > 0.05f)
	    {
		    float vel01 = Mathf.Clamp01(velMag);
		    Quaternion newRot = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(xzVel._X0Y()), Mathf.Lerp(0, TurnSpeed, vel01) * Time.deltaTime);
		    rb.MoveRotation(newRot);
	    }
		    
	    // Losing sight while resting sends the pet to follow at once.
	    if (wasSeen && !CanSeePlayer) {
		    if (this.state == PetState.Idle || this.state == PetState.Sit) {
			    State = PetState.Idle;
			    forceFollow = true;
		    }
	    }
	    
	    switch (this.state)
	    {
		    case PetState.Sit:
			    this.targetVelocity = Vector2.zero;

			    // Quick excitement is given when the Pet regains sight of the Player after being unable to see him, or when the Player is more than 4 tiles away.
			    if (CanSeePlayer && !wasSeen)
			    {
				    State = PetState.Idle;
				    forceFollow = true;
			    }
			    else if (dist > this.playerTileSize * 4 && this.canSeePlayer)
			    {
				    State = PetState.Idle;
			    }			    
			    break;
		    
		    case PetState.Idle:
			    this.targetVelocity = Vector2.zero;

			    var stateTime = Time.time - lastStateChangeTime;

			    // stay idle for a minimum time before sitting down or talking
			    if (!forceFollow && stateTime > MinSitTime)
			    {
				    if (Time.time - lastTalkTime > MinSitTime && Random.value < RandomTalkChange)
				    {
					    State = PetState.Talk;
				    }
				    else
				    {
					    State = PetState.Sit;
				    }
			    }
			    else if (forceFollow || targetDist > this.playerTileSize * 4) // go back to player if too far away or if commanded
			    {
				    // Waits half a second in Idle before following, so the pet does not flicker
				    // between states.
				    if (stateTime > 0.5f)
				    {
					    State = PetState.Following;
				    }
			    }
			    break;
            
		    case PetState.Following:
			    collider.enabled = true;

			    // jumping on fences (bunny)
			    if (!isFlyingPet && velMag > .05f && Time.time - lastJumpTime > TimeBetweenJumps)
			    {
				    Vector3 raycastHeightPet = transform.position + headOffset;
				    Vector3 fwd = (target - transform.position)._X0Z().normalized;
				    // A fence within 0.6 units ahead, at head height, sets off a jump over it.
				    if (Physics.Raycast(raycastHeightPet, fwd, 0.6f, 1 << GameGlobals.LayerFence))
				    {
					    this.velDamp = Vector2.zero;
					    this.targetVelocity = fwd._XZ().normalized * 2;
					    rb.velocity = new Vector3(targetVelocity.x, JumpHeight, targetVelocity.y);
					    heightBeforeJump = transform.position.y + 0.1f;
					    State = PetState.Jump;
					    // The collider is off so the pet can pass over the fence; the Jump state
					    // turns it back on while falling.
					    collider.enabled = false;

					    if (this.OnJump != null)
						    this.OnJump(transform.position);
				    }
			    }

			    const float dist_factor = 4;
				
			    // Speed rises from 1 at 3 units away to 5 at 7 units or more, easing in through
			    // the square root.
			    float transition = Mathf.Clamp01((dist - 3) / dist_factor);
			    Vector2 noisedTarget = target._XZ();
			    float noise = Mathf.PerlinNoise(noisedTarget.x * .15f, noisedTarget.y * .17f) - .5f;
			    if (isFlyingPet) noise *= 2;

			    // Perlin noise shifts the target sideways: up to 2.5 outdoors, up to 1 indoors
			    // with sight and 0 indoors without it.
			    noisedTarget += this.Player.transform.right._XZ() * (noise * (this.Player.IsInHouse ? (canSeePlayer ? 2 : 0) : 5));
			    targetVelocity = (noisedTarget - transform.position._XZ()).normalized * Mathf.Lerp(1, 5, Mathf.Sqrt(transition));

			    // The stop radius is one tile with sight and 0.3 of a tile without it.
			    if (targetDist < 1 * playerTileSize * (this.canSeePlayer ? 1f : FlyingHeightRandom)) // player is close (this could jump back and forth, but also make the spot smooth)
			    {
				    State = PetState.Idle;
			    }
			    break;
            
		    case PetState.Jump:
			    float statetime = Time.time - lastStateChangeTime;

			    this.collider.enabled = rb.velocity.y < -1;

			    // when back to ground, resume following (or if too much time has passed, if we jump inside a wall etc.)
			    if (transform.position.y < heightBeforeJump && statetime > 0.5f || statetime > 1)
			    {
				    State = PetState.Following;
			    }
			    break;
           
		    case PetState.Talk:
			    this.targetVelocity = Vector2.zero;
			    float stateTime2 = Time.time - lastStateChangeTime;
			    // Talk lasts 1 second for flying pets and 2.5 seconds for others (30 or 75 divided
			    // by 30).
			    if (stateTime2 > (IsFlyingPet ? 30 : 75) / RespawnDistance)
			    {
				    State = PetState.Idle;
			    }
			    break;
	    }
	    
	    // repelling force to keep awayish from player
	    if (State != PetState.Jump && this.canSeePlayer)
	    {
		    const float safeDist = 0.1f;
		    const float range = 0.3f;
		    // The push is full within 0.1 units of the target and fades to zero at 0.4.
		    float strength = 1 - Mathf.Clamp01((targetDist - safeDist) / range);
		    Vector2 dir = -toTargetXZ.normalized;
		    Vector2 vel = dir * strength;
		    targetVelocity += vel;
	    }
	    
    }
    
    private float playerTileSize { get { return this.Player.IsInHouse ? 1 : 2; } }


    /// <summary>
    /// Add physics to pet.
    /// </summary>
    public void FixedUpdate()
    {
	    // Jump velocity is left to gravity; damping it here would flatten the jump.
	    if (State == PetState.Jump) return; // do not touch jumping bunnies
		
	    Vector3 vel = rb.velocity;
	    
		if (!IsFlyingPet) {
			Vector3 xz = Vector3.SmoothDamp(vel._X0Z(), targetVelocity._X0Y(), ref this.velDamp, 0.2f, 6, Time.fixedDeltaTime);
			rb.velocity = new Vector3(xz.x, vel.y, xz.z);
		}
		else {

			// flying pet hang at Player height, always searching for ground

			// find surface below bat and offset a up vector > bat "hovers" on top of landscape
			float flyingHeight = (lastValidTargetPos.y + FlyingHeight);
			RaycastHit heightHit;
			// Only the default layer counts as ground for hovering, up to 20 units below a point 1
			// unit above the pet.
			if (Physics.Raycast(transform.position + Vector3.up, -Vector3.up, out heightHit, 20, 1 << 0))
			{
				flyingHeight = Mathf.Max(flyingHeight,
					heightHit.point.y + FlyingHeight); // don't go under player height
			}

			// Two slow sines add between 0 and 0.3 to the hover height.
			flyingHeight += (Mathf.Sin(Time.timeSinceLevelLoad * 0.413f) * Mathf.Sin(Time.timeSinceLevelLoad * 0.132f) * 0.5f + 0.5f) *
			                FlyingHeightRandom;

			// The vertical correction is clamped to plus or minus 1 unit per second so height
			// changes stay smooth.
			flyingHeight = Mathf.Clamp(flyingHeight - transform.position.y, -FlyingHeight, FlyingHeight);
			
			rb.velocity = Vector3.SmoothDamp(vel, this.targetVelocity._X0Y() + new Vector3(0, flyingHeight, 0), ref velDamp,
				0.2f, 6, Time.fixedDeltaTime);
		}
	}

    /// <summary>
    /// Pet behaviour state.
    /// </summary>
    public enum PetState
    {
	    /// <summary>
	    /// Default: idle ~ sleep ~ sitting. Has relative low velocity, but will take action if Player moves away.
	    /// </summary>
	    Idle,

	    /// <summary>
	    /// When player has moved away too far away from us: run towards him.
	    /// </summary>
	    Following,

	    Talk,
      
	    /// <summary>
	    /// Associate with idle, but should have animation where it starts to fall asleep.
	    /// </summary>
	    Sit,

	    /// <summary>
	    /// Pet has vertical velocity and will jump, also running in the state machine.
	    /// </summary>
	    Jump,
    }
}
