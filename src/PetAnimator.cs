/*
 * Feeds a pet's movement and state into its Animator. It also drives optional helpers found under
 * the CharacterPet parent: a look-at IK aimed at the owner, a quadruped grounder and a breathing
 * audio loop. Setting Animator is what finds these helpers; until it is assigned, Update returns
 * early. Start caches the PetScript and Rigidbody and hooks respawn to spawn teleport effects near
 * the local player.
 */
using UnityEngine;
using RootMotion.FinalIK;
using Lorrevia.Utils;

/// <summary>
/// Animates pets via Animator and LookAt IK component.
/// </summary>
public class PetAnimator : MonoBehaviour
{
    public GameObject TeleportFX;

    Animator anim;

    Rigidbody rb;

    LookAtIK lookAt;
    GameObject lookAtTarget;

    GrounderQuadruped grounderQuad;

    PetScript pet;

    AudioLoopHelper breathingLoop;
    float startBreathVolume;

    public Animator Animator
    {
        get
        {
            return anim;
        }
        set
        {
            anim = value;

            // Helpers are only looked up under a CharacterPet ancestor of the animator. Without
            // one they stay null and their blocks in Update are skipped.
            var parent = anim.GetComponentInParent<CharacterPet>();
            if(parent != null)
            {
                breathingLoop = parent.GetComponentInChildren<AudioLoopHelper>();
                if(breathingLoop != null)
                {
                    startBreathVolume = breathingLoop.Audio.volume;
                }

                lookAt = parent.GetComponentInChildren<LookAtIK>();
                if(lookAt != null)
                {
                    // create empty game object to use for look at.
                    lookAtTarget = new GameObject("LookAtTarget");
                    lookAtTarget.transform.parent = transform;
                    lookAt.solver.target = lookAtTarget.transform;
                }

                grounderQuad = parent.GetComponentInChildren<GrounderQuadruped>();
            }
        }
    }

    void Start()
    {
        if (!BaseStageScript.HasInstance)
            return;

        // hook respawn event
        pet = GetComponent<PetScript>();
        if(pet != null)
        {
            pet.OnRespawn += Pet_OnRespawn;
        }

        rb = GetComponent<Rigidbody>();
    }

    private void Pet_OnRespawn(Vector3 origin, Vector3 target)
    {
        if(TeleportFX != null)
        {
            if (CharacterAnimatorFX.isCloseToLocalPlayer(origin))
                Instantiate(TeleportFX, origin, Quaternion.identity);

            // The arrival effect is skipped when the owner is a local player inside the house.
            if (!pet.Player.IsInHouse || pet.Player.IsRemote)
            {
                if (CharacterAnimatorFX.isCloseToLocalPlayer(target))
                    Instantiate(TeleportFX, target, Quaternion.identity);
            }
        }
    }

    float speed;
    float speedVel;

    public void Update()
    {
        if (!BaseStageScript.HasInstance)
            return;

        if (anim == null)
            return;
         
        if (!anim.gameObject.activeInHierarchy)
            return;

        // -1 is the speed fed to the animator while a flying pet talks.
        float newSpeed = -1f;
        if (pet.IsFlyingPet)
        {
            if(pet.State == PetScript.PetState.Talk)
            {
                // Snaps when within 0.1 of the goal, otherwise SmoothDamps over about 0.1 seconds,
                // so the animator speed eases instead of jumping.
                if (Mathf.Abs(speed - newSpeed) < 0.1f)
                    speed = newSpeed;
                else
                    speed = Mathf.SmoothDamp(speed, -1, ref speedVel, 0.1f);

                anim.SetFloat(CharacterAnimator.SPEED_HASH, speed);
                // State 0 is sent while talking, not the Talk state's own value.
                anim.SetInteger(CharacterAnimator.STATE_HASH, 0);
            }
            else
            {
                // Horizontal speed divided by the x scale: a pet at scale 0.5 moving 1 unit per
                // second reports 2, matching the animation to its size.
                newSpeed = GameMath._XZ(rb.velocity).magnitude * (1f / transform.localScale.x);

                if (Mathf.Abs(speed - newSpeed) < 0.1f)
                    speed = newSpeed;
                else
                    speed = Mathf.SmoothDamp(speed, newSpeed, ref speedVel, 0.1f);

                anim.SetFloat(CharacterAnimator.SPEED_HASH, speed);
                anim.SetInteger(CharacterAnimator.STATE_HASH, (int)pet.State);
            }
        }
        else
        {
            // Pets that don't fly pass their speed through without smoothing.
            newSpeed = GameMath._XZ(rb.velocity).magnitude * (1f / transform.localScale.x);

            anim.SetFloat(CharacterAnimator.SPEED_HASH, newSpeed);
            anim.SetInteger(CharacterAnimator.STATE_HASH, (int)pet.State);
        }


        if (lookAt != null)
        {
            // pet looks at owner
            var playerCenter = pet.Player.transform.position + new Vector3(0f, 0.7f, 0f);

            // lerp 
            lookAtTarget.transform.position = Vector3.Lerp(lookAtTarget.transform.position, playerCenter, Time.deltaTime * 8.0f);

            float weight = 0f;
            if (!pet.Player.IsCurrentGestureSlotted && pet.State != PetScript.PetState.Jump)
            {
                // Weight grows with how directly the pet faces the owner on the ground plane. A
                // dot of 0.2 becomes 0.6 after the times-3 clamp, any dot of 1/3 or more gives
                // full weight, and an owner behind the pet gives 0.
                weight = Vector2.Dot(GameMath._XZ(transform.forward), GameMath._XZ(pet.Player.transform.position - transform.position).normalized);
                weight = Mathf.Clamp01(weight * 3f);
            }

            // The animator's look-at parameter can damp or mute the look per animation.
            weight *= Mathf.Clamp01(anim.GetFloat(CharacterAnimator.LOOKAT_HASH));

            // only look at the player when the pet can see them
            weight *= pet.CanSeePlayer ? 1 : 0;

            // lerp lookat weight
            lookAt.solver.IKPositionWeight = Mathf.Lerp(lookAt.solver.IKPositionWeight, weight, Time.deltaTime * 8.0f);
        }

        // control breathing loop
        if (breathingLoop != null)
        {
            var loudness = anim.GetFloat(CharacterAnimator.BREATHING_HASH);
            // Volume is the loop's volume read when Animator was set, scaled by the animator's
            // breathing parameter.
            breathingLoop.Volume = startBreathVolume * loudness;
        }

        // control grounder weight
        if (grounderQuad != null)
        {
            // The grounder fades out during a jump and back in afterwards, closing a deltaTime
            // times 8 fraction of the gap each frame.
            grounderQuad.weight = Mathf.Lerp(grounderQuad.weight, pet.State == PetScript.PetState.Jump ? 0 : 1, Time.deltaTime * 8f);
        }
    }
}
