/*
 * Drives the scene object of a placed farm building. It follows the building model's position and
 * rotation, and it registers with the farm's AutoDisabler, which then shows and hides it through
 * SetEnabled. It plays wobble animations when it appears, disappears or moves. After the building
 * is placed or moved, it switches the building's colliders off until no local player stands on or
 * overlaps it. Create instantiates the prefab and sets its position before calling Init, because
 * Init registers the view with the AutoDisabler at that position.
 */
using System.Collections;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;

public abstract class BaseBuildingView : NightLightsView, AutoDisabler.IAutoDisable
{
	[Header("Base Building Properties")]
	public bool Wobble = true;
	public bool AutoDisable = true;
	public bool DisableCollisionOnPlacement = true;

	BaseBuilding baseBuilding;
	public BaseBuilding BaseBuilding
	{
		get { return baseBuilding; }
	}

	FarmDataView farmDataView;
	public FarmDataView FarmDataView
	{
		get { return farmDataView; }
	}

	protected override void Awake()
	{
		// The prefab's scale is saved before base.Awake so that OnEnable can restore it after
		// SetEnabled or a move has set the scale to Vector3.one.
		baseScale = transform.localScale;
		base.Awake();
	}

	protected void OnEnable()
	{
		transform.localScale = baseScale;
		// Resumes a collision check that deactivation interrupted, so the colliders are turned back on.
		if (playerCollisionCoroutine != null) StartCoroutine(playerCollisionCoroutine);
	}

	public virtual void Init(FarmDataView farmDataView, BaseBuilding building)
	{
		baseBuilding = building;
		this.farmDataView = farmDataView;

		if (building != null)
		{
			building.OnMoved += Building_OnMoved;
		}

		// A registered view starts hidden, and from then on the AutoDisabler controls its
		// visibility. The AutoDisabler keys the view by the position it has at this moment.
		if (farmDataView != null && AutoDisable)
		{
			gameObject.SetActive(false);
			farmDataView.AutoDisabler.AddItem(transform.position, this);
		}
		
		// If the object was just deactivated above, CheckPlayerCollision starts nothing, because
		// it requires the object to be active in the hierarchy.
		if (DisableCollisionOnPlacement && building != null)
		{
			CheckPlayerCollision();
		}
	}
	
	IEnumerator playerCollisionCoroutine;
	
	protected void CheckPlayerCollision()
	{
		// The earlier check is stopped first, so two runs never switch the same colliders at once.
		if(playerCollisionCoroutine != null) StopCoroutine(playerCollisionCoroutine);
		
		if (StageScript.Instance.LocalPlayers.Count >= 1 && gameObject.activeInHierarchy)
		{
			playerCollisionCoroutine = CheckPlayersCollision(gameObject);
			StartCoroutine(playerCollisionCoroutine);
		}
	}
	
	bool targetEnabledValue = false;
	void AutoDisabler.IAutoDisable.SetEnabled(bool value)
	{
		// Repeated values are ignored. Because the field starts false, a first call with false
		// does nothing.
		if (targetEnabledValue != value)
		{
			targetEnabledValue = value;

			transform.localScale = Vector3.one;
			if (value)
			{
				// Activation is done here; deactivation is passed to the wobble along with
				// the gameObject, or done below when Wobble is off.
				gameObject.SetActive(value);
				resetAnimators();
			}
			
			if (Wobble)
			{
				DoWobbles(value);
			}
			else if (!value)
			{
				gameObject.SetActive(false);
			}
		}
	}
	
	IEnumerator wobbleCoroutine;
	protected void DoWobbles(bool value)
	{
		if(wobbleCoroutine != null) StopCoroutine(wobbleCoroutine);
		wobbleCoroutine = FarmTileContentsView.Wobble(this.transform, value, gameObject);
		StartCoroutine(wobbleCoroutine);
	}

	protected override void OnDestroy()
	{
		// Removal uses the current position, which matches the key set by AddItem in Init and kept
		// up to date by MoveItem on each move.
		if (baseBuilding != null)
		{
			baseBuilding.OnMoved -= Building_OnMoved;
			farmDataView.AutoDisabler.RemoveItem(transform.position, this);
		}
		base.OnDestroy();
	}

	protected virtual void Building_OnMoved(BaseBuilding building)
	{
		Vector3 lastPos = transform.position;
		transform.position = baseBuilding.WorldPosition;
		// Rotation counts quarter turns: a Rotation of 1 gives -90 degrees about the up axis, and
		// 2 gives -180.
		transform.localRotation = Quaternion.AngleAxis(-baseBuilding.Rotation * 90, Vector3.up);
		// The AutoDisabler receives both the old and the new position, so it can find the entry
		// under the old one and store it under the new one.
		farmDataView.AutoDisabler.MoveItem(lastPos, transform.position, this);
		if(gameObject.activeInHierarchy)
		{
			transform.localScale = Vector3.one;
			if (Wobble)
			{
				if(wobbleCoroutine != null) StopCoroutine(wobbleCoroutine);
				wobbleCoroutine = FarmTileContentsView.Wobble(this.transform, true, gameObject);
				StartCoroutine(wobbleCoroutine);
			}
			
			if (DisableCollisionOnPlacement)
			{
				CheckPlayerCollision();
			}
		}
	}

	protected override void Start()
	{
		resetAnimators();
		base.Start();
	}

	void resetAnimators()
	{
		var animators = GetComponentsInChildren<Animator>();
		CharacterAnimator.InitHashes();
		foreach (var animator in animators)
		{
			// Start at random frame offset
			CharacterAnimator.InitCycleOffset(animator);
			// Update(0) applies the offset pose at once without advancing time, so the animators
			// don't first show their default pose.
			animator.Update(0);
		}
	}

	protected IEnumerator CheckPlayersCollision(GameObject gameObject)
	{
		int players = StageScript.Instance.LocalPlayers.Count;

		if (players != 0)
		{
			// Every child collider is switched off first, so a player standing on the placement
			// spot is not blocked. The overlap test starts 0.7 seconds later.
			Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
			if (cols != null && cols.Length > 0)
			{
				for (int i = 0; i < cols.Length; i++)
				{
					cols[i].enabled = false;
				}

				yield return new WaitForSeconds(0.7f);

				bool collided = false;
				// Once per frame, this loop checks every local player. It repeats until no player
				// is on the building's tiles or overlapping any of its colliders, and only then
				// are the colliders switched back on.
				do {
					collided = false;
					for (int i = 0; i < players; i++)
					{
						var player = StageScript.Instance.LocalPlayers[i];

						var playerCapsule = player.GetComponent<SphereCollider> ();
				
						// A player on one of the building's tiles counts as colliding without any
						// physics test.
						if (baseBuilding.InsideArea(player.CurrentTileId))
						{
							collided = true;
							break;
						}

						playerCapsule.enabled = true;
						// Calculates the distance between the player and the object
						for (int j = 0; j < cols.Length; j++)
						{
							// Each building collider is enabled only for its own
							// ComputePenetration test against the player's sphere and is disabled
							// right after, so the building stays passable while it waits.
							cols[j].enabled = true;
							Vector3 pos;
							float dist;

							bool hit = Physics.ComputePenetration(
								playerCapsule, player.transform.position, player.transform.rotation,
								cols[j], cols[j].transform.position, cols[j].transform.rotation, out pos, out dist );
				
							cols[j].enabled = false;

							if (hit)
							{
								collided = true;
								break;
							}
						}

						playerCapsule.enabled = false;
						if (collided)
						{
							break;
						}
					}
					if(collided)
						yield return null;
				} while(collided);

				// Re-enables the object's collider
				for (int i = 0; i < cols.Length; i++)
				{	
					cols[i].enabled = true;
				}
			}
		}
	}
	
	public static BaseBuildingView Create(FarmDataView data, BaseBuilding building)
	{
		// Returns null when the definition has no prefab, or when the prefab has no
		// BaseBuildingView, in which case a warning is logged.
		var prefab = ShopManager.GetPrefab(building.Definition);
		if (prefab != null)
		{
			var instance = GameObject.Instantiate(prefab, data.BuildingsRoot.transform);
			instance.transform.position = building.WorldPosition;
			instance.transform.localRotation = Quaternion.AngleAxis(-building.Rotation * 90, Vector3.up);
			var view = instance.GetComponent<BaseBuildingView>();
			if (view == null)
			{
				Debug.LogWarning("No 'BaseBuildingView' found in item:" + building.Id + " definition:" + building.Definition.name);
				return null;
			}
			view.Init(data, building);
			return view;
		}
		return null;
	}
}
