/*
 * Drives a locally simulated farmhand as a state machine run from Update, with five states: idle,
 * walking to a tile, jumping a fence, waiting to teleport, and working. Each state sets
 * targetVelocity, and FixedUpdate eases the rigidbody's horizontal velocity toward it while Update
 * turns the body to face its motion. StartGoingToTile chooses between walking and a delayed
 * teleport, and it stores the target tile and position that the later states read.
 * TeleportAndStartWorking is the shared exit for walk timeouts, teleports and ReturnToBase. When
 * the stage is online and playing, each transition is also sent through NetworkLogic.
 */
using UnityEngine;
using System;
using Logic.Farm;
using Lorrevia.Utils;

class LocalFarmhandScript : FarmhandScript {
    private const float MaxHeightDiff = 0.6f;
    private const float TeleportDistance = 15f;
    private const float IdleTime = .5f;
    private const float StopDistance = 1f;
    private const float StopDistanceBase = .5f;
    private const float MaxTravelTime = 10f;
    /// <summary>
    /// Turn-rate factor for Update's rotation lerp, scaled by speed clamped to 0–1: at 0.5 units/s
    /// the lerp fraction per frame is 2 × deltaTime.
    /// </summary>
    private const float TurnSpeed = 4f;

    private Vector2 targetVelocity;
    private FarmTileId targetTile;

    private float teleportTime = 1f;

    /// <summary>
    /// Walk time budget set by StartGoingToTile; GoingToTile teleports once the elapsed time
    /// exceeds this × 1.5 + 1.
    /// </summary>
    private float expectedTravelTime = 1f;
    /// <summary>
    /// SmoothDamp's running velocity for FixedUpdate; zeroed at a fence jump so earlier smoothing
    /// does not bend the jump velocity.
    /// </summary>
    private Vector2 velDamp;
    /// <summary>
    /// headOffset lifts the fence raycast origin above the transform; targetPosition is the world
    /// point walked to, which includes a random offset for the base tile.
    /// </summary>
    private Vector3 headOffset, targetPosition;

    public LocalFarmhandScript() {
        this.headOffset = Vector3.up * 0.2f;
    }

    public override bool IsRemote {
        get { return false; }
    }

    public override void ReturnToBase() {
        // A jump disables the collider and gravity, and only the Jump state restores them, so a
        // teleport in mid-jump must restore them here. Gravity stays off on a dedicated server, as
        // in the Jump state.
        if (state == FarmhandState.Jump) {
            collider.enabled = true;
            if (!GameInit.Instance.DedicatedServer) {
                rb.useGravity = true;
            }
        }

        TeleportAndStartWorking(building.TopLeftTile);
    }

    /// <summary>
    /// Places the farmhand on the tile's surface with a random heading, reports the move, starts
    /// work there and clears all velocity so no leftover motion carries it off the tile.
    /// </summary>
    void TeleportAndStartWorking(FarmTileId targetTile) {
        var pos = GameGlobals.GetTilePosition(targetTile, building.FarmData.GetTileHeight(targetTile));

        var oldPos = this.transform.position;
        this.transform.position = pos;
        this.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up);
        InvokeTeleport(oldPos, pos);

        if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
            StageScript.Instance.NetworkLogic.SendFarmhandTeleport(this, targetTile);
        }

        StartWorking(targetTile);

        if (rb != null) {
            rb.velocity = Vector3.zero;
        }

        targetVelocity = Vector2.zero;

    }

    /// <summary>
    /// Picks the workable tile nearest the farmhand by Manhattan distance, within the 13 × 13
    /// square of offsets -6 to 6 around the building's top-left tile. Distance is checked before
    /// CanWorkTile, so farther tiles skip that test. Ties keep the tile found first, because only a
    /// strictly smaller distance replaces it. Returns false, with Zero in selectedTile, when no
    /// tile qualifies.
    /// </summary>
    bool GetNextWorkTile(out FarmTileId selectedTile) {
        selectedTile = FarmTileId.Zero;
        int bestDist = int.MaxValue;
        int maxDist = bestDist;

        var pos = FarmData.GetPosToTile(this.transform.position);

        WorkType wt;
        var fd = building.FarmData;

        for (int i = -6; i <= 6; ++i) {
            for (int j = 6; j >= -6; --j) {
                var tile = building.TopLeftTile + new Int2(i, j);

                var dist = FarmTileId.ManhattanDistance(pos, tile);

                if (dist >= bestDist) {
                    continue;
                }

                if (CanWorkTile(tile, fd, out wt)) {
                    selectedTile = tile;
                    bestDist = dist;
                }
            }
        }

        return bestDist < maxDist;
    }

    public void Update() {
        // Turn only above a small speed, since a near-zero vector gives LookRotation no usable
        // heading.
        var myVel = rb.velocity._XZ();
        var mag = myVel.magnitude;
        if (mag > 0.05f) {
            var magNorm = Mathf.Clamp01(mag);
            var rot = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(myVel._X0Y()),
                Mathf.Lerp(0, TurnSpeed, magNorm) * Time.deltaTime);
            rb.MoveRotation(rot);
        }

        switch (state) {
            case FarmhandState.Idle:
                targetVelocity = Vector2.zero;
                if ((Time.time - lastStateChangeTime) > IdleTime) {
                    // Go to a new tile if the farmhand is paid
                    if (building.IsFarmhandPaid && GetNextWorkTile(out FarmTileId workTile)) {
                        this.StartGoingToTile(workTile);
                    }
                    else {
                        // Return to the base position if the farmhand is not paid
                        var currentFarmhandTileId = FarmData.GetPosToTile(transform.position);
                        if (currentFarmhandTileId != building.TopLeftTile) {
                            this.StartGoingToTile(building.TopLeftTile);
                        }
                        else {
                            // Already at base: restarting the idle timer makes the check repeat
                            // every IdleTime seconds instead of every frame.
                            lastStateChangeTime = Time.time;
                        }
                    }
                }

                break;
            case FarmhandState.GoingToTile:
                // Walk timeout: for a 6-unit walk expectedTravelTime is 6/3 × 1.5 + 1 = 4, so the
                // farmhand teleports after 4 × 1.5 + 1 = 7 seconds.
                if (Time.time - lastStateChangeTime > expectedTravelTime * 1.5f + 1f) {
                    this.TeleportAndStartWorking(targetTile);
                    break;
                }

                var tpos = this.targetPosition;
                var dist = (tpos - transform.position).magnitude;

                // Speed grows with the remaining distance: 1.6 at 2 units or less and 3 at 6 or
                // more. At 3 units t is 0.25, its square root is 0.5, and the speed is 2.3.
                var roundVelTime = Mathf.Clamp01((dist - 2) / 4);
                var tposXZ = tpos._XZ();
                targetVelocity = new Vector2(
                    (tposXZ.x - transform.position._XZ().x), (tposXZ.y - transform.position._XZ().y))
                                 .normalized *
                                 Mathf.Lerp(1.6f, 3f, Mathf.Sqrt(roundVelTime));

                // The base target already carries an offset of StopDistanceBase, so a tighter stop
                // radius is used there.
                var stopDist = targetTile == building.TopLeftTile ? StopDistanceBase : StopDistance;
                if (dist < stopDist) {
                    this.StartWorking(this.targetTile);
                }
                else {
                    if (mag > 0.05f) {
                        var fenceCheckPos = transform.position + this.headOffset;
                        var dir = (tpos - transform.position)._X0Z().normalized;
                        if (Physics.Raycast(fenceCheckPos, dir, out RaycastHit hitInfo,
                            MaxHeightDiff, 1 << GameGlobals.LayerFence)) {
                            velDamp = Vector2.zero;
                            // Pushes along the fence's forward axis, with the sign that matches
                            // the heading and at speed 2, so the farmhand crosses the fence
                            // instead of running along it. Turning off the collider and gravity
                            // lets the body pass through and hold its height until the Jump state
                            // ends.
                            rb.velocity = hitInfo.collider.transform.forward *
                                          (Math.Sign(Vector3.Dot(dir, hitInfo.collider.transform.forward))) * 2f;
                            targetVelocity = rb.velocity._XZ();
                            State = FarmhandState.Jump;
                            collider.enabled = false;
                            rb.useGravity = false;
                            if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
                                StageScript.Instance.NetworkLogic.SendFarmhandJumpFence(this);
                            }
                        }
                    }
                }

                break;
            case FarmhandState.Jump:

                var delta = Time.time - lastStateChangeTime;

                if (delta > 0.44799998f) {
                    collider.enabled = true;

                    if (!GameInit.Instance.DedicatedServer) {
                        rb.useGravity = true;
                    }

                    // Restarting the walk recomputes the travel time from the new position, and
                    // for the base tile it picks a fresh random offset.
                    this.StartGoingToTile(targetTile);
                }

                break;
            case FarmhandState.TeleportingToTile:
                targetVelocity = Vector2.zero;
                if (Time.time - lastStateChangeTime > teleportTime) {
                    this.TeleportAndStartWorking(targetTile);
                }

                break;
            case FarmhandState.Working:
                targetVelocity = Vector2.zero;

                // PerformWork runs once, after workDuration; the state stays Working until
                // workAnimationDuration.
                if (!this.performedWork && Time.time - lastStateChangeTime > workDuration) {
                    this.PerformWork(targetTile);
                    this.performedWork = true;
                }

                if (Time.time - lastStateChangeTime > workAnimationDuration) {
                    State = FarmhandState.Idle;
                    if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
                        StageScript.Instance.NetworkLogic.SendFarmhandIdle(this);
                    }
                }

                break;
        }
    }

    public void FixedUpdate() {
        var v = this.rb.velocity;
        // Only X and Z are smoothed (0.2 s smoothing time, speed capped at 6); Y is kept so that
        // gravity and falls are unaffected.
        var vel = Vector2.SmoothDamp(v._XZ(), targetVelocity, ref velDamp, 0.2f, 6f, Time.fixedDeltaTime);
        rb.velocity = new Vector3(vel.x, v.y, vel.y);
    }

    /// <summary>
    /// A height gap over MaxHeightDiff counts as unreachable and switches to TeleportingToTile,
    /// which waits distance / 3 seconds (9 units gives 3 s). Otherwise the farmhand walks, with
    /// expectedTravelTime set to distance / 3 × 1.5 + 1.
    /// </summary>
    void StartGoingToTile(FarmTileId targetTile) {
        var targetPos = GameGlobals.GetTilePosition(targetTile, building.FarmData.GetTileHeight(targetTile));
        if (targetTile == building.TopLeftTile) {
            // A random point at StopDistanceBase from the base tile's centre, so the farmhand does
            // not always stop on the same spot.
            targetPos += GameMath.VectorFromAngle(GameMath.RandomAngle(), StopDistanceBase)._X0Y();
        }

        var farmhandPosition = this.transform.position;

        bool shouldTeleport = false;

        var diff = targetPos - farmhandPosition;
        var distance = diff.magnitude;
        if (Math.Abs(diff.y) > MaxHeightDiff) {
            //Farmhand is trying to go to an unreachable tile.
            shouldTeleport = true;
        }

        if (shouldTeleport) {
            State = FarmhandState.TeleportingToTile;
            teleportTime = distance / 3;

            if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
                StageScript.Instance.NetworkLogic.SendFarmhandStartTeleport(this);
            }
        }
        else {
            expectedTravelTime = distance / 3 * 1.5f + 1f;

            State = FarmhandState.GoingToTile;
            if (StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying) {
                StageScript.Instance.NetworkLogic.SendFarmhandGoToTile(this, targetTile);
            }
        }

        this.targetTile = targetTile;
        targetPosition = targetPos;
    }
}
