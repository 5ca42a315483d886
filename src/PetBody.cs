/*
 * Builds and updates a pet's visible model from a PetSelection. SetPet rebuilds only the body,
 * collar and tag pieces whose definitions changed, then reapplies size, colors, bone culling and
 * sound pitch on every call. Collar and tag prefabs hang from sockets on the body's CharacterPet,
 * so a new body forces both to be rebuilt. The eye, collar and tag materials are kept in fields so
 * that later calls can retint them without instantiating again. EnableBody only toggles the
 * current body object.
 */
using UnityEngine;
using Lorrevia.Utils;

public class PetBody : MonoBehaviour
{
	private GameObject bodyInstance;

	// collar
	private GameObject collarInstance;

	// tag
	private GameObject tagInstance;

	/// <summary>
	/// Indices of the last applied colors: eyeColor indexes the eye color list, while collarColor
	/// and detailColor index the vehicle color list.
	/// </summary>
	private int eyeColor;
	private int collarColor;
	private int detailColor;

	// cached colors
	private PetBodyDefinition bodyDef;

	/// <summary>
	/// Definitions last built for each piece; null means that piece is rebuilt on the next SetPet.
	/// </summary>
	private PetCollarDefinition collarDef;
	private PetTagDefinition tagDef;

	// materials
	private Material tagMaterial;

	private Material collarMaterial;
	/// <summary>
	/// True when the collar material has no emission map, so SetPet sets _EmissionColor from the
	/// detail color instead.
	/// </summary>
	private bool tintCollarEmission;

	private Material eyesMaterial;

	public GameObject BodyInstance {
		get { return bodyInstance; }
	}

	public static bool IsFlyingPet(PetBodyTypes petType) {
		return petType == PetBodyTypes.Bird;
	}

	/// <summary>
	/// Can be called again with a new selection; unchanged pieces are kept and only their scale and
	/// colors are reapplied. useCycleOffset is read only when a new body is instantiated.
	/// </summary>
	public void SetPet(PetSelection selection, bool useCycleOffset = true)
	{
		var petScript = GetComponent<PetScript>();

		var isFlying = IsFlyingPet(selection.Body.BodyType);

		if (petScript != null) {
			petScript.IsFlyingPet = isFlying;
		}

		// reset physics
		var rb = GetComponent<Rigidbody>();
		if (rb != null)
		{
			// With no BaseStageScript instance the pet is kinematic, and gravity applies only when
			// it is simulated and not a flying pet.
			rb.isKinematic = !BaseStageScript.HasInstance;
			rb.useGravity = !rb.isKinematic && !isFlying;
		}

		// offset flying pets
		transform.localPosition = new Vector3(0f, isFlying ? 0.5f : 0f, 0f);

		// set picked size difference
		float scale = 1f;

		// Each body type maps selection.Scale, clamped to 0..1, into its own size range; for
		// example a Scale of 0.5 gives 0.8 for a cat, 0.7 for a bird and 1.0 for any other type.
		switch (selection.Body.BodyType) {
			case PetBodyTypes.Cat:
				scale = Mathf.Lerp(0.7f, 0.9f, Mathf.Clamp01(selection.Scale));
				break;
			case PetBodyTypes.Bird:
				scale = Mathf.Lerp(0.6f, 0.8f, Mathf.Clamp01(selection.Scale));
				break;
			default:
				scale = Mathf.Lerp (0.9f, 1.1f, Mathf.Clamp01 (selection.Scale));
				break;
		}

		transform.localScale = new Vector3(scale, scale, scale);

		// check changed items
		bool changedBody = bodyDef == null || bodyDef != selection.Body;
		// A new body always rebuilds the collar and tag, since their instances sit under sockets
		// of the body being replaced.
		bool changedCollar = changedBody || collarDef == null || collarDef != selection.Collar;
		bool changedTag = changedBody || tagDef == null || tagDef != selection.Tag;

		// remove any changed items
		if (changedTag)
		{
			// Each cleared def makes the matching build step below run again.
			Destroy(tagInstance);
			tagDef = null;
			tagInstance = null;
		}
		if (changedCollar)
		{
			Destroy(collarInstance);
			collarDef = null;
			collarInstance = null;
		}
		if (changedBody)
		{
			Destroy(bodyInstance);
			bodyDef = null;
			bodyInstance = null;
		}

		// body
		CharacterPet characterPet = null;

		if (changedBody)
		{
			bodyDef = selection.Body;
			var resources = PetManager.GetResources<ResourcePrefabDefinition>(bodyDef);

			if (resources.Prefab != null)
			{
				// instantiate
				bodyInstance = GameObject.Instantiate(resources.Prefab);
				// Parented under this object so the pet's position and scale carry over to the
				// body.
				bodyInstance.transform.parent = transform;
				bodyInstance.transform.Reset();

				characterPet = bodyInstance.GetComponent<CharacterPet>();

				// find eyes material
				var renderers = bodyInstance.GetComponentsInChildren<Renderer>();

				foreach (var r in renderers)
				{
					// The last renderer whose name contains "Eyes" supplies eyesMaterial; reading
					// .material gives that renderer its own material instance, so tinting it does
					// not touch other pets that share the asset.
					if (r.name.Contains("Eyes"))
					{
						eyesMaterial = r.material;
					}
				}

				var animator = bodyInstance.GetComponentInChildren<Animator>();

				if (useCycleOffset) {
					CharacterAnimator.InitCycleOffset(animator);
				}

				// initialize animator
				PetAnimator pa = GetComponent<PetAnimator>();
				if (pa != null)
				{
					pa.Animator = animator;
				}
			}
		}

		// Unity's bool conversion is false for a missing or destroyed object, so nothing below
		// runs when the body prefab did not load.
		if (!bodyInstance)
		{
			return;
		}

		// When the body was kept from an earlier call, its CharacterPet is looked up again so the
		// scales can be reapplied.
		if (characterPet == null) {
			characterPet = bodyInstance.GetComponent<CharacterPet>();
		}

		if (characterPet != null) {
			// head size & scale
			if (characterPet.Head != null) {
				// Head scale runs opposite to body size: Scale 0 gives 1.1 and Scale 1 gives 0.9,
				// so smaller pets get larger heads.
				float headScale = Mathf.Lerp (1.1f, 0.9f, Mathf.Clamp01 (selection.Scale));
				characterPet.Head.transform.localScale = new Vector3(headScale, headScale, headScale);
			}

			// collar size & scale
			if (characterPet.CollarScale != null) {
				float collarScale = Mathf.Lerp (1.02f, 0.95f, Mathf.Clamp01 (selection.Scale));
				characterPet.CollarScale.transform.localScale = new Vector3(collarScale, collarScale, collarScale);

				if (characterPet.TagSocket != null) {
					// The tag socket cancels the collar scale and the collar parent's scale, then
					// multiplies by max(scale, 1/scale), so it never drops below that inverse.
					// Example: Scale 0.5 on a cat gives a collarScale of 0.985 and a body scale of
					// 0.8; with a parent scale of 1 the inverse is about 1.015, and the tag socket
					// gets about 1.27.
					collarScale = 1f / (collarScale * characterPet.CollarScale.transform.parent.localScale.x);
					collarScale = Mathf.Max (collarScale * scale, collarScale / scale);
					characterPet.TagSocket.transform.localScale = new Vector3 (collarScale, collarScale, collarScale);
				}
			}
		}

		// collar
		if (changedCollar && characterPet != null && characterPet.CollarSocket != null)
		{
			collarDef = selection.Collar;
			var resources = PetManager.GetResources<ResourcePrefabDefinition>(selection.Collar);

			if (resources.Prefab != null)
			{
				collarInstance = GameObject.Instantiate(resources.Prefab);
				collarInstance.transform.parent = characterPet.CollarSocket.transform;
				collarInstance.transform.Reset();

				// The collar's first child renderer supplies the material that is tinted below.
				var renderer = collarInstance.GetComponentInChildren<Renderer>();

				collarMaterial = renderer.material;

				// check emission texture state
				Texture emission = null;
				bool hasProperty = collarMaterial.HasProperty("_EmissionMap");

				if (hasProperty) {
					emission = collarMaterial.GetTexture("_EmissionMap");
				}

				// tint emission color if no texture
				tintCollarEmission = !hasProperty || emission == null;
			}
		}

		// collar tag
		if (changedTag && characterPet != null && characterPet.TagSocket != null)
		{
			tagDef = selection.Tag;
			var resources = PetManager.GetResources<ResourcePrefabDefinition>(tagDef);

			if (resources.Prefab != null)
			{
				tagInstance = GameObject.Instantiate(resources.Prefab);
				tagInstance.transform.parent = characterPet.TagSocket.transform;
				tagInstance.transform.Reset();

				var renderer = tagInstance.GetComponentInChildren<Renderer>();

				tagMaterial = renderer.material;
			}
		}

		// apply colors

		// cache values
		eyeColor = selection.EyeColor;

		// The indices are stored on every call, even when no piece changed, so the colors always
		// follow the newest selection.
		collarColor = selection.CollarColor;
		detailColor = selection.DetailColor;

		// cache defs
		var eyeColorDef = PetManager.GetEyeColor(eyeColor);

		var collarColorDef = PetManager.GetCollarColor(collarColor);
		var detailColorDef = PetManager.GetCollarColor(detailColor);

		// tint collar
		if (collarMaterial != null)
		{
			// background & emission color
			var tintColor = VehicleManager.GetColor(collarColor).ColorA;
			// This local shadows the detailColor field, so the field is read through this; both
			// tints use the palette entry's ColorA.
			var detailColor = VehicleManager.GetColor(this.detailColor).ColorA;

			ColorTintDefinition.Apply(collarMaterial, tintColor, detailColor);

			// tint emission
			if (tintCollarEmission ) {
				var emissionColor = detailColor;
				float h, s, v;

				Color.RGBToHSV (emissionColor, out h, out s, out v);

				// clamp saturation
				if (s > 0.15f) {
					// Any saturation above 0.15 is set to 0.8, so vivid colors are evened out
					// while greys and near-greys keep their low saturation.
					s = 0.8f;
					emissionColor = Color.HSVToRGB (h, s, v);
				}

				// apply brightness (gamma correction (2.2) * unity emission boost (2f))
				emissionColor.r = Mathf.Pow(emissionColor.r, 2.2f) * 2f;
				// Example: a channel of 0.5 becomes 0.5^2.2 ≈ 0.218, and after doubling ≈ 0.435.
				emissionColor.g = Mathf.Pow(emissionColor.g, 2.2f) * 2f;
				emissionColor.b = Mathf.Pow(emissionColor.b, 2.2f) * 2f;

				// apply opacity
				emissionColor.a = 1f;

				// apply to material
				collarMaterial.SetColor("_EmissionColor", emissionColor);
			}

			// tag background color
			if (tagMaterial != null)
			{
				// The tag is tinted only inside this branch, so with no collar material it keeps
				// its prefab colors; here it gets white as the first tint color and the detail
				// color as the second.
				ColorTintDefinition.Apply(tagMaterial, Color.white, detailColor);
			}
		}

		// tint eyes
		if (eyesMaterial != null)
		{
			// eyes colors are set up a bit differently
			ColorTintDefinition eyeColors = PetManager.EyesColorList [eyeColor];
			// Eye colors are applied as a ramp texture loaded for the palette entry rather than as
			// tint colors.
			ResourceTextureDefinition resources = CharacterManager.GetResources<ResourceTextureDefinition>(eyeColors);

			if (resources != null) {
				resources.ApplyRamp (eyesMaterial);
			}
		}

		// only reduce culling in the stage
		if (BaseStageScript.HasInstance) {
			var dynBones = bodyInstance.GetComponentsInChildren<DynamicBone>();
			var cam = Camera.main;

			foreach(var dynBone in dynBones) {
				// set player camera as reference for dynamic bone culling
				if (cam != null) {
					// Each dynamic bone is switched off beyond 30 units from the main camera; with
					// no main camera the bones keep their settings.
					dynBone.m_DistantDisable = true;
					dynBone.m_DistanceToObject = 30f;
					dynBone.m_ReferenceObject = Camera.main.transform;
				}
			}
		}

		// adjust footstep pitch
		var audioLoopHelper = bodyInstance.GetComponentInChildren<AudioLoopHelper>();
		if (audioLoopHelper != null) {
			// Mathf.Lerp clamps its t, so Scale 0 gives a footstep pitch of 1.1 and Scale 1 gives
			// 1.0.
			audioLoopHelper.Audio.pitch = Mathf.Lerp (1.1f, 1f, selection.Scale);
		}

		var animEvents = bodyInstance.GetComponentInChildren<CharacterAnimatorEvents>();
		if (animEvents != null) {
			// Animation event pitch runs from 1.2 down to 0.9 in the same way, so smaller pets
			// sound higher.
			animEvents.Pitch = Mathf.Lerp(1.2f, 0.9f, selection.Scale);
		}
	}

	public void EnableBody(bool enabled)
	{
		// hide the body while character is parented away (so it's not floating in the garage)
		if (bodyInstance != null)
		{
			bodyInstance.SetActive(enabled);
		}
	}
}
