/*
 * Turns foot events into surface-dependent footstep sounds, particle effects and gamepad rumble. A
 * CharacterFootstepDefinition asset maps physic materials to FootstepData entries and holds named
 * override sets that swap one material for another. Footstep filters events by listener distance
 * and a 0.15 s spacing, then at the frame's end casts down from the foot to find the floor
 * material. PerformFootstep resolves that material to an entry, plays its sound scaled by movement
 * speed, plays the matching particle instance and vibrates. Start must run first, because it
 * builds the material index cache, the particle instances and the AudioSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class FootstepData
{
    [SerializeField]
    private string id;

    public List<GameObject> EffectPrefabs;

    [SerializeField]
    private PhysicMaterial material;

    public ClipGroup Sounds;

    public string Id
    {
        get { return id; }
    }

    /// <summary>
    /// An index out of range falls back to the first prefab, and an empty list gives null.
    /// </summary>
    public GameObject GetEffectPrefab(int index)
    {
        if (index >= 0 && index < EffectPrefabs.Count)
        {
            return EffectPrefabs[index];
        }
        if (EffectPrefabs.Count > 0)
        {
            return EffectPrefabs[0];
        }
        return null;
    }


    public PhysicMaterial Material
    {
        get { return material; }
    }
}



[Serializable]
public class FootstepOverrideMaterial
{
    [SerializeField]
    private PhysicMaterial original;

    [SerializeField]
    private PhysicMaterial overriden;

    public PhysicMaterial Original
    {
        get { return original; }
    }

    public PhysicMaterial Overriden
    {
        get { return overriden; }
    }
}


[Serializable]
public class FootstepOverrideData
{
    [SerializeField]
    private string id;

    [SerializeField]
    private FootstepOverrideMaterial[] materialOverrides;

    public string ID
    {
        get { return id; }
    }

    public FootstepOverrideMaterial[] MaterialOverrides
    {
        get { return materialOverrides; }
    }

    /// <summary>
    /// The first entry whose Original matches wins; a material with no entry comes back unchanged.
    /// </summary>
    public PhysicMaterial GetOverride(PhysicMaterial original)
    {
        foreach (FootstepOverrideMaterial mat in materialOverrides)
        {
            if (mat.Original == original)
            {
                return mat.Overriden;
            }
        }
        return original;
    }
}


[CreateAssetMenu(fileName = "CharacterFootstep", menuName = "Definitions/Lorrevia/Footstep")]
public class CharacterFootstepDefinition : ScriptableObject
{
    [Header("AudioSource Properties")]
    [SerializeField]
    private AudioMixerGroup mixerGroup;

    [Header("Footstep Properties")]
    [SerializeField]
    private FootstepData[] footstepList;

    [SerializeField]
    private FootstepOverrideData[] overrideList;

    /// <summary>
    /// Built in OnEnable from footstepList. Add throws on a null or repeated material, so each
    /// entry needs its own material.
    /// </summary>
    private Dictionary<PhysicMaterial, FootstepData> dictionary;

    [Header("Vibration Properties")]
    [Range(0f, 1f)]
    public float RunLeftVibration;

    [Range(0f, 1f)]
    public float RunRightVibration;

    public float RunVibrationLength;

    [Range(0f, 1f)]
    public float WalkLeftVibration;

    [Range(0f, 1f)]
    public float WalkRightVibration;

    public float WalkVibrationLength;

    public float MinDistance = 1f;

    public float MaxDistance = 15f;

    [Range(0f, 1f)]
    public float Volume = 1f;

    public AudioMixerGroup MixerGroup
    {
        get { return mixerGroup; }
    }

    public FootstepData[] FootstepList
    {
        get { return footstepList; }
    }

    public FootstepOverrideData[] OverrideList
    {
        get { return overrideList; }
    }

    private void OnEnable()
    {
        dictionary = new Dictionary<PhysicMaterial, FootstepData>();

        for (int i = 0; i < footstepList.Length; i++)
        {
            dictionary.Add(footstepList[i].Material,
                           footstepList[i]);
        }
    }

    /// <summary>
    /// A null material gets the first entry; a material not in the list gets null.
    /// </summary>
    public FootstepData GetFootstep(PhysicMaterial mat)
    {
        if (mat == null)
        {
            return footstepList[0];
        }
        FootstepData footstepData = null;
        if (dictionary.TryGetValue(mat, out footstepData))
        {
            return footstepData;
        }
        return null;
    }


    public FootstepData this[PhysicMaterial mat]
    {
        get { return GetFootstep(mat); }
    }
}




public class CharacterFootsteps : MonoBehaviour
{
    public LayerMask FloorMask;

    public bool EnableParticles = true;

    public CharacterFootstepDefinition FootstepDefinition;

    [Header("Bone Properties")]
    public string LeftFootName = "LegLeft_foot_toe";

    public string RightFootName = "LegRight_foot_toe";

    protected Dictionary<int, int> materialHash;

    protected GameObject leftFoot;

    protected GameObject rightFoot;

    /// <summary>
    /// Index into FootstepDefinition.OverrideList, or -1 when no override set applies.
    /// </summary>
    private int activeOverride = -1;

    private const float WalkingVolume = 0.5f;

    private const float RunningVolume = 1f;

    private const float WalkingPitch = 1f;

    private const float RunningPitch = 1.1f;

    private MilkThirdPersonController tpc;

    private Rigidbody rb;

    private Dictionary<GameObject, ParticleSystem> particleList;

    private bool enableVibration;

    private GamepadIndex? vibrationGamepadIndex;

    /// <summary>
    /// Time of the last accepted step, used to drop steps that come closer together than 0.15 s.
    /// </summary>
    private float lastStepTime;

    protected AudioSource _audio;

    public bool EnableVibration
    {
        get { return enableVibration; }
        set { enableVibration = value; }
    }

    public GamepadIndex? VibrationGamepadIndex
    {
        get { return vibrationGamepadIndex; }
        set { vibrationGamepadIndex = value; }
    }

    public event Action<Collider, Vector3> OnOverrideFootstep;

    /// <summary>
    /// Resets to no override first, so an unknown id turns overrides off. If several entries share
    /// the id, the last one wins because the loop doesn't stop early.
    /// </summary>
    public void SetActiveOverride(string overrideId)
    {
        activeOverride = -1;
        if (FootstepDefinition.OverrideList == null)
        {
            return;
        }
        for (int i = 0; i < FootstepDefinition.OverrideList.Length; i++)
        {
            FootstepOverrideData footstepOverrideData = FootstepDefinition.OverrideList[i];
            if (footstepOverrideData.ID == overrideId)
            {
                activeOverride = i;
            }
        }
    }


    protected virtual void Start()
    {
        // The Rigidbody is looked up only when there is no controller, so at most one of them
        // supplies speed in PerformFootstep.
        tpc = GetComponentInParent<MilkThirdPersonController>();
        if (tpc == null)
        {
            rb = GetComponentInParent<Rigidbody>();
        }
        particleList = new Dictionary<GameObject, ParticleSystem>();
        materialHash = new Dictionary<int, int>();
        if (FootstepDefinition == null)
        {
            return;
        }
        for (int i = 0; i < FootstepDefinition.FootstepList.Length; i++)
        {
            FootstepData footstepData = FootstepDefinition.FootstepList[i];
            // Caches each entry's list index, keyed by its material's hash code; PerformFootstep
            // adds further keys lazily. Add throws if two entries share a material.
            materialHash.Add(footstepData.Material.GetHashCode(), i);
            if (footstepData.EffectPrefabs != null && footstepData.EffectPrefabs.Count > 0)
            {
                // Each distinct prefab is instantiated once as a child of this object and keyed by
                // the prefab, so entries listing the same prefab share one instance.
                foreach (GameObject gameObject in FootstepDefinition.FootstepList[i].EffectPrefabs)
                {
                    if (!(gameObject == null) && !particleList.ContainsKey(gameObject))
                    {
                        GameObject gameObject2 = Instantiate(gameObject);
                        gameObject2.name = gameObject.name;
                        gameObject2.transform.parent = base.gameObject.transform;
                        SceneUtils.Reset(gameObject2.transform);
                        ParticleSystem component = gameObject2.GetComponent<ParticleSystem>();
                        particleList.Add(gameObject, component);
                    }
                }
            }
        }
        Animator componentInChildren = GetComponentInChildren<Animator>();
        if (componentInChildren == null && transform.parent != null)
        {
            componentInChildren = transform.parent.GetComponentInChildren<Animator>();
        }
        // Foot bones are looked up only when an Animator exists here or under the parent. Without
        // both feet, steps are traced from this object's position.
        if (componentInChildren != null)
        {
            leftFoot = SceneUtils.GetChild(base.gameObject, LeftFootName);
            rightFoot = SceneUtils.GetChild(base.gameObject, RightFootName);
        }
        _audio = gameObject.AddComponent<AudioSource>();
        _audio.outputAudioMixerGroup = FootstepDefinition.MixerGroup;
        _audio.spatialBlend = 1f;
        _audio.rolloffMode = AudioRolloffMode.Linear;
        _audio.minDistance = FootstepDefinition.MinDistance;
        _audio.maxDistance = FootstepDefinition.MaxDistance;
        // Unity priority runs from 0 (highest) to 256, so 200 lets other sounds win when voices
        // run short.
        _audio.priority = 200;
    }


    public void Footstep(int footIndex)
    {
        if (!enabled)
        {
            return;
        }
        GameObject listener = AudioUtils.GetClosestListener(gameObject);
        if (listener != null)
        {
            // Compared squared to skip the square root: with maxDistance 15, a closest listener
            // farther than 15 units away gets no step. Without any listener the check is skipped.
            if ((transform.position - listener.transform.position).sqrMagnitude > _audio.maxDistance * _audio.maxDistance)
            {
                return;
            }
        }
        // Example: with steps at 1.00 s and 1.10 s, the second is dropped and lastStepTime stays
        // 1.00, so a step at 1.16 s is accepted.
        if (Time.time - lastStepTime < 0.15f)
        {
            return;
        }
        lastStepTime = Time.time;
        StartCoroutine(footstepDelayed(footIndex));
    }


    private IEnumerator footstepDelayed(int footIndex)
    {
        // Waiting for the end of the frame means the foot bones are read after this frame's
        // animation has moved them.
        yield return new WaitForEndOfFrame();

        Vector3 vector = transform.position;
        if (leftFoot != null && rightFoot != null)
        {
            // Odd indices use the right foot and even ones the left.
            vector = ((footIndex % 2 != 0) ? rightFoot.transform.position : leftFoot.transform.position);
        }
        RaycastHit raycastHit = default(RaycastHit);
        // The ray starts one unit above the foot and reaches two units, so it finds floor from one
        // unit above to one unit below the foot.
        if (Physics.Raycast(vector + Vector3.up, -Vector3.up, out raycastHit, 2f, FloorMask))
        {
            // A subscriber takes over the whole step, and the default sound, effects and vibration
            // then don't run.
            if (OnOverrideFootstep != null)
            {
                OnOverrideFootstep(raycastHit.collider, raycastHit.point);
            }
            else
            {
                // footIndex doubles as the effect index, and any index above 1 ignores speed. For
                // example, footIndex 3 uses the right foot and effect prefab 3, and gets no speed
                // scaling or speed gate.
                PerformFootstep(raycastHit.collider.sharedMaterial,
                                raycastHit.point,
                                Quaternion.LookRotation(transform.forward,
                                raycastHit.normal),
                                footIndex,
                                ((footIndex > 1)));
            }
        }
        yield break;
    }


    public void PerformFootstep(PhysicMaterial material,
                                Vector3 pos,
                                Quaternion rotation,
                                int effectIndex = 0,
                                bool ignoreSpeed = false)
    {
        if (FootstepDefinition == null ||
            FootstepDefinition.FootstepList.Length <= 0)
        {
            return;
        }
        int num = 0;
        // An active override set may swap the hit material for another one before the lookup.
        if (activeOverride >= 0)
        {
            material =
                FootstepDefinition.OverrideList[activeOverride].GetOverride(
                    material);
        }
        if (material != null)
        {
            // A material met for the first time is cached as index 0. That is then replaced by the
            // first entry after index 0 whose material name contains this material's name; for
            // example, a hit material named Grass matches an entry material named Grass_Wet. Later
            // hits reuse the cached index without scanning.
            if (!materialHash.ContainsKey(material.GetHashCode()))
            {
                materialHash.Add(material.GetHashCode(), 0);
                for (int i = 1; i < FootstepDefinition.FootstepList.Length; i++)
                {
                    if (FootstepDefinition.FootstepList[i].Material.name.Contains(
                            material.name))
                    {
                        materialHash[material.GetHashCode()] = i;
                        break;
                    }
                }
            }
            num = materialHash[material.GetHashCode()];
        }
        // A null material keeps index 0, and the clamp keeps the index inside the list.
        FootstepData footstepData =
            FootstepDefinition.FootstepList[Mathf.Clamp(num,
                                                        0,
                                                        FootstepDefinition.FootstepList.Length - 1)];
        // Movement speed clamped to 0..1, or 1 when neither a controller nor a Rigidbody was
        // found. For a Rigidbody only horizontal velocity counts.
        float num2 = 1f;
        if (tpc != null)
        {
            num2 = Mathf.Clamp01(tpc.Speed);
        }
        if (rb != null)
        {
            num2 = Mathf.Clamp01(rb.velocity._XZ().magnitude);
        }
        if (footstepData.Sounds != null && footstepData.Sounds.HasClips)
        {
            float num3 = 1f;
            float num4 = 1f;
            if (tpc != null)
            {
                // Walking plays at half volume and normal pitch, sprinting at full volume and
                // pitch 1.1.
                num4 = ((!tpc.IsSprinting) ? 0.5f : 1f);
                num3 = ((!tpc.IsSprinting) ? 1f : 1.1f);
            }
            if (!ignoreSpeed)
            {
                num4 *= num2;
            }
            // Example: walking at speed 0.6 with a random factor of 0.8 and a definition Volume of
            // 1 gives 0.5 × 0.6 × 0.8 = 0.24. At speed 0 the volume is 0, and ClipGroup.Play skips
            // the clip.
            num4 *= GameMath.Random.NextFloat(0.65f, 1f);
            footstepData.Sounds.Play(_audio,
                                     num3,
                                     num4 * FootstepDefinition.Volume);
        }
        if (EnableParticles)
        {
            // Effects, like vibration below, need a speed above 0.3 unless speed is ignored.
            if (num2 > 0.3f || ignoreSpeed)
            {
                GameObject effectPrefab = footstepData.GetEffectPrefab(effectIndex);
                ParticleSystem particleSystem;
                if (effectPrefab != null &&
                    particleList.TryGetValue(effectPrefab,
                                             out particleSystem))
                {
                    particleSystem.transform.position = pos;
                    particleSystem.Play();
                }
            }
        }
        // Vibration needs a controller as well as EnableVibration, since the sprint state picks
        // the run or walk strength.
        if (tpc != null &&
            enableVibration)
        {
            if (num2 > 0.3f || ignoreSpeed)
            {
                if (tpc.IsSprinting)
                {
                    Vibrate(
                            FootstepDefinition
                                    .RunLeftVibration,
                            FootstepDefinition
                                    .RunRightVibration,
                            FootstepDefinition
                                    .RunVibrationLength);
                }
                else
                {
                    Vibrate(
                            FootstepDefinition
                                    .WalkLeftVibration,
                            FootstepDefinition
                                    .WalkRightVibration,
                            FootstepDefinition
                                    .WalkVibrationLength);
                }
            }
        }
    }


    private void Vibrate(float leftVal,
                         float rightVal,
                         float time)
    {
        // A set index vibrates that pad unless it is GamepadIndex.NONE, which vibrates nothing. No
        // index vibrates the pads for InputManager.PlayerIndices.
        if (vibrationGamepadIndex != null)
        {
            if (vibrationGamepadIndex != GamepadIndex.NONE)
            {
                Gamepad
                        .Instance(vibrationGamepadIndex
                                         .Value)
                        .vibrateFor(leftVal,
                                    rightVal,
                                    time);
            }
        }
        else
        {
            Gamepad.VibrateFor(InputManager.PlayerIndices,
                               leftVal,
                               rightVal,
                               time);
        }
    }

    /// <summary>
    /// Clears the particles of every instance. Before Start has run there is nothing to clear.
    /// </summary>
    public void Reset()
    {
        if (particleList == null)
        {
            return;
        }
        foreach (ParticleSystem current in particleList.Values)
        {
            current.Clear();
        }
    }
}
