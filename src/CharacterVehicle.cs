/*
 * Animates a vehicle's wheels, body tilt, night light and engine sound from how its transform
 * moves. Awake shares one material, finds the light and animator, and builds the audio sources and
 * a wheel list. Update measures the horizontal step since the last frame, derives steering and
 * rolling distance, tilts toward the ground and mixes the idle and driving loops by speed. Without
 * a stage instance the component disables itself before the driving sound and wheels are made.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

public partial class CharacterVehicle : MonoBehaviour
{
	private Animator anim;
	private VehicleWheel[] vehicleWheels;

	public GameObject DriverSocket;
	public GameObject AntennaSocket;
	public LayerMask FloorMask;

	[Header("Front Wheel Properties")]
	public GameObject[] FrontWheels;
	public float FrontWheelRadius = 1f;
	public bool RotateFrontWheels = true;

	[Header("Rear Wheel Properties")]
	public GameObject[] RearWheels;
	public float RearWheelRadius = 1f;
	public bool RotateRearWheels = false;

	[Header("Steering Wheel Properties")]
	public GameObject SteeringWheel;
	public GameObject LeftHandIK;
	public GameObject RightHandIK;
	[Range(10f, 120f)] public int SteeringAngleLimit = 90;

	[Header("FX Properties")]
	[ColorUsage(true, true)] public Color NightLightColor = new Color(1.6f, 1.36f, 0.865f);
	public bool AllowBackpack = true;

	[Header("Sound Properties")]
	public AudioMixerGroup MixerGroup;
	public AudioClip IdleLoop;
	public AudioClip DrivingLoop;
	private AudioSource idleSource;
	private AudioSource drivingSource;
	/// <summary>
	/// Idle-to-driving blend, 0 at rest and 1 from 2 units per second; drivingVolumeVel holds
	/// SmoothDamp's state.
	/// </summary>
	private float drivingVolume = 1f;
	private float drivingVolumeVel;
	/// <summary>
	/// Applied master level, eased toward targetGlobalVolume, which Volume sets.
	/// </summary>
	private float globalVolume = 0;
	private float targetGlobalVolume = 0;

	public Animator Animator { get { return anim; } }

	/// <summary>
	/// Reading returns the clamped target, not the level currently heard.
	/// </summary>
	public float Volume
	{
		get { return targetGlobalVolume; }
		set { targetGlobalVolume = Mathf.Clamp01(value); }
	}

	// Properties
	private Material vehicleMaterial;
	private Light light;

	public Material Material { get { return vehicleMaterial; } }

	private static bool initialized = false;
	private static int emissionHash = 0;

	private Vector2 lastPosition;
	private float turn = 0;

	void Awake()
	{
		// Reading material gives the first renderer its own instance, which every other renderer
		// then shares, so the single SetColor in SetLight recolors the whole vehicle without
		// altering the material asset.
		var mrs = GetComponentsInChildren<MeshRenderer>();
		foreach(var mr in mrs)
		{
			if(vehicleMaterial == null)
			{
				vehicleMaterial = mr.material;
			}
			else
			{
				mr.material = vehicleMaterial;
			}
		}
		light = GetComponentInChildren<Light>();

		if(!initialized)
		{
			initialized = true;
			emissionHash = Shader.PropertyToID("_EmissionColor");
		}
		SetLight(Color.black);
		anim = GetComponentInChildren<Animator>();

		if(IdleLoop != null)
		{
			idleSource = initializeAudioSource(IdleLoop);
		}

		if(!BaseStageScript.HasInstance)
		{
			this.enabled = false;
			return;
		}

		if(DrivingLoop != null)
		{
			drivingSource = initializeAudioSource(DrivingLoop);
		}

		// Front wheels come first, then rear, then one steering wheel last: 2 front and 2 rear
		// give indices 0-1, 2-3 and 4. Road wheels are limited to 45 degrees.
		vehicleWheels = new VehicleWheel[FrontWheels.Length + RearWheels.Length + 1];
		for(int i = 0; i < vehicleWheels.Length; ++i)
		{
			if(i < FrontWheels.Length)
			{
				vehicleWheels[i] = new VehicleWheel(FrontWheels[i], FrontWheelRadius, 45f);
			}
			else if(i < FrontWheels.Length + RearWheels.Length)
			{
				vehicleWheels[i] = new VehicleWheel(RearWheels[i - FrontWheels.Length], RearWheelRadius, 45f);
			}
			else
			{
				vehicleWheels[i] = new VehicleWheel(SteeringWheel, 0.2f, SteeringAngleLimit);
			}
		}
	}

	/// <summary>
	/// Both loops restart silent, so sound fades in only after Volume is raised.
	/// </summary>
	private void OnEnable()
	{
		targetGlobalVolume = 0f;
		globalVolume = 0f;
		if(idleSource != null)
		{
			idleSource.volume = 0f;
			idleSource.Play();
		}
		if(drivingSource != null)
		{
			drivingSource.volume = 0f;
			drivingSource.Play();
		}
	}

	private AudioSource initializeAudioSource(AudioClip loop)
	{
		AudioSource result = null;
		// The first source gets an EngineSound child slightly above and ahead; the next is added
		// to the idle source's object, so both loops come from one point.
		if(idleSource == null)
		{
			// always add in self
			var soundGO = new GameObject("EngineSound");
			soundGO.transform.parent = this.transform;
			soundGO.transform.localPosition = new Vector3(0f, 0.4f, 0.8f);

			result = soundGO.AddComponent<AudioSource>();
		}
		else
		{
			result = idleSource.gameObject.AddComponent<AudioSource>();
		}

		result.outputAudioMixerGroup = MixerGroup;
		result.spatialBlend = 1f;
		result.rolloffMode = AudioRolloffMode.Linear;
		result.loop = true;
		result.minDistance = 2f;
		result.maxDistance = 30f;
		result.playOnAwake = false;
		result.clip = loop;
		result.dopplerLevel = 0f;
		result.volume = 0f;

		return result;
	}

	/// <summary>
	/// The material gets the raw HDR color, and the light gets that color scaled to a largest
	/// channel of 1, with that channel as intensity: (1.6, 1.36, 0.865) gives (1, 0.85, 0.54) at
	/// 1.6. Black switches the light off.
	/// </summary>
	public void SetLight(Color color)
	{
		vehicleMaterial.SetColor(emissionHash, color);

		// also try to change the proper light if we have one
		float intensity = color.maxColorComponent;
		if(intensity > 1f)
		{
			color.r /= intensity;
			color.g /= intensity;
			color.b /= intensity;
		}

		if(light != null)
		{
			light.color = color;
			light.intensity = intensity;
			light.enabled = intensity > 0.01f;
		}
	}

	public float Turn { get { return turn; } }

	void Update()
	{
		// turn is the unit step projected on the parent's right axis: 1 for a step straight right,
		// and 0 when moving straight ahead or less than 0.001 units.
		var movement = transform.position._XZ() - lastPosition;
		var dist = movement.magnitude;
		lastPosition = transform.position._XZ();

		turn = 0f;
		if(dist > 0.001f)
		{
			movement.Normalize();
			turn = Vector2.Dot(movement, transform.parent.right._XZ()); //can be inverted
		}

		// The steering wheel gets zero distance, so it turns but never rolls.
		for(int i = 0; i < vehicleWheels.Length; ++i)
		{
			if(i < FrontWheels.Length) // front wheels
			{
				if(RotateFrontWheels)
				{
					vehicleWheels[i].Update(turn, dist);
				}
				else
				{
					vehicleWheels[i].Update(0f, dist);
				}
			}
			else if(i < FrontWheels.Length + RearWheels.Length) // back wheels
			{
				if(RotateRearWheels)
				{
					vehicleWheels[i].Update(-turn, dist);
				}
				else
				{
					vehicleWheels[i].Update(0f, dist);
				}
			}
			else // steering wheel
			{
				vehicleWheels[i].Update(turn, 0f);
			}
		}

		// align y to ground
		Quaternion rotation = transform.parent.rotation;

		RaycastHit hit;

		// Ground within 60 degrees of flat (normal dot up above 0.5) tilts the body, and crossing
		// the parent's right with the normal keeps the heading. Otherwise the body eases back to
		// the parent rotation.
		if(Physics.Raycast(transform.position + Vector3.up * 0.5f, -Vector3.up, out hit, 1f, FloorMask))
		{
			if(Vector3.Dot(Vector3.up, hit.normal) > 0.5f)
			{
				Vector3 forward = Vector3.Cross(transform.parent.right, hit.normal);
				rotation = Quaternion.LookRotation(forward, hit.normal);
			}
		}
		transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime * 4f);

		// color
		if(light != null)
		{
			if(WeatherScript.Instance.IsNight)
			{
				SetLight(NightLightColor);
			}
			else
			{
				SetLight(Color.black);
			}
		}

		// volume
		globalVolume = Mathf.Lerp(globalVolume, targetGlobalVolume, Time.deltaTime * 10f);

		// way too dynamic
		float speed = dist / Time.deltaTime;

		// smoothly make intermediate volume ramp between min and max while driving. Idle volume is the inverse of driving
		drivingVolume = Mathf.SmoothDamp(drivingVolume, Mathf.Clamp01(speed / 2f), ref drivingVolumeVel, 0.1f);

		// At 1 unit per second the blend settles at 0.5, halving each loop.
		if(idleSource != null)
		{
			idleSource.volume = globalVolume * (1f - drivingVolume);
			idleSource.FakeStereoSpatializer();
		}
		if(drivingSource != null)
		{
			drivingSource.volume = globalVolume * drivingVolume;
			drivingSource.FakeStereoSpatializer();
		}
	}
}
