/*
 * Swaps the border value of the local player's camera blur material, using HouseBorder while
 * inside a house and the value read at start otherwise, switched as each house transition ends.
 */
using SuperBlur;
using UnityEngine;

class FakeBlurFX : MonoBehaviour
{
	private SuperBlurFake blur;
	private float defaultBorder;

	public float HouseBorder = 0.4f;

	// Use this for initialization
	private void Start()
	{
		if(StageScript.Instance.HasLocalPlayer)
		{
			blur = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.GetComponent<SuperBlurFake>();
			defaultBorder = blur.blurMaterial.GetFloat("_Border");

			StageScript.Instance.LocalPlayer.OnEndHouseTransition += LocalPlayer_OnEndHouseTransition;
		}
	}

	private void LocalPlayer_OnEndHouseTransition(PlayerScript arg1, bool isInHouse)
	{
		if(isInHouse)
		{
			blur.blurMaterial.SetFloat("_Border", HouseBorder);
		}
		else
		{
			blur.blurMaterial.SetFloat("_Border", defaultBorder);
		}

	}

	private void OnDestroy()
	{

		// Unsubscribes only if the stage and local player still exist at destruction.
		if(BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer)
		{
			StageScript.Instance.LocalPlayer.OnEndHouseTransition -= LocalPlayer_OnEndHouseTransition;
		}
	}

}
