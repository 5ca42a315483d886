/*
 * Drives a farmhand's Animator from its FarmhandScript. Start subscribes to work, state and
 * teleport events, which clear dynamics or restart the work animation. Update feeds a smoothed
 * speed and a state number each frame. When no stage instance exists, Update instead cycles the
 * current gesture through its start, middle and end phases.
 */
using Lorrevia.Utils;
using RootMotion.FinalIK;
using UnityEngine;
using static CharacterAnimator;
using static CharacterScript;

public class FarmhandAnimator : CharacterAnimator
{
	FarmhandScript farmhand;


	protected override void Start()
	{
		base.Start();

		farmhand = GetComponent<FarmhandScript>();
		if (farmhand != null)
		{
			farmhand.OnStartWork += OnStartWork;
			farmhand.OnStateChanged += PlayerStateChanged;
			farmhand.OnTeleport += Player_OnTeleport;
		}
	}

	private void Player_OnTeleport(Vector3 arg1, Vector3 arg2)
	{
		clearDynamics();
	}

	void PlayerStateChanged(FarmhandScript.FarmhandState state)
	{
		checkIK();

		switch (state)
		{
			case FarmhandScript.FarmhandState.Idle:
				speed = speedVel = 0;
				clearDynamics();
				break;
		}
	}

	/// <summary>
	/// Maps farmhand states to the animator's state integer: Working 1, Jump 2, everything else 0.
	/// </summary>
	static int GetPlayerState(FarmhandScript.FarmhandState state)
	{
		switch (state)
		{
			case FarmhandScript.FarmhandState.Working: return 1;
			case FarmhandScript.FarmhandState.Jump: return 2;

			default:
			case FarmhandScript.FarmhandState.GoingToTile:
			case FarmhandScript.FarmhandState.TeleportingToTile:
			case FarmhandScript.FarmhandState.Idle:
				return 0;
		}
	}

	void OnStartWork( FarmhandScript farmhand)
	{
		var inter = CharacterAnimator.GetInteractionAnimation(farmhand);

		if (props != null)
			props.StartWorkAnim(inter);

		if (animator != null && animator.gameObject.activeInHierarchy)
		{
			animator.SetInteger(INTERACTION_HASH, (int)inter);

			int inter2 = animator.GetInteger(INTERACTION_HASH);
			int state1 = animator.GetInteger(STATE_HASH);

			int state2 = GetPlayerState(farmhand.State);
			// If the parameters already read back as the wanted values, the animator would see no
			// change. Zeroing both, stepping it by zero time and setting them again lets the
			// transition fire anew.
			if (inter2 == (int)inter || state1 == state2)
			{
				animator.SetInteger(INTERACTION_HASH, 0);
				animator.SetInteger(STATE_HASH, 0);

				animator.Update(0F);

				animator.SetInteger(INTERACTION_HASH, (int)inter);
				animator.SetInteger(STATE_HASH, state2);
			}
		}
	}

	void checkIK()
	{
		bool ik = true;
		ikScript.solver.IKPositionWeight = ik ? 1F : 0;
		grounderScript.weight = ik ? 1F : 0;
	}

	protected override void Update()
	{
		if (body != null)
		{
			//put body back
			body.transform.localPosition = Vector3.Lerp(body.transform.localPosition, Vector3.zero, Time.deltaTime * 6);
			if (body.transform.localPosition.sqrMagnitude < 0.005f)
			{
				body.transform.localPosition = Vector3.zero;
				body = null;
			}
		}

		if (animator != null && animator.gameObject.activeInHierarchy)
		{
			if (BaseStageScript.HasInstance)
			{
				if (farmhand != null)
				{
					if (StageScript.Instance.IsPlaying)
					{
						// Speed is smoothed over 0.15 s only while the stage is playing; the state
						// number is sent regardless.
						speed = Mathf.SmoothDamp(speed, controller.Speed, ref speedVel, 0.15f);
						animator.SetFloat(SPEED_HASH, speed);
					}

					animator.SetInteger(STATE_HASH, GetPlayerState(farmhand.State));

					switch (farmhand.State)
					{
						case FarmhandScript.FarmhandState.Working:
							animEvents.Volume = 1;
							break;
					}
				}
			}
			else
			{
				if (currentGesture != null)
				{
					// Phases are timed from lastGestureChangeTime. Start 0.5 s, middle 1 s and end
					// 0.4 s give Gesturing until 0.5, Animation until 1.5, GesturingEnd until 1.9
					// if the end has a body clip, then the clock restarts and the gesture loops.
					// An empty end counts as 1 s; with no middle frames and a start body clip, the
					// state stays at Animation and never restarts.
					var startLenght = currentGesture.StartAnim.TimeLength;
					var endLenght = currentGesture.EndAnim.FrameCount <= 0 ? 1 : currentGesture.EndAnim.TimeLength;
					bool noMiddle = currentGesture.MiddleAnim.FrameCount <= 0 && currentGesture.StartAnim.BodyClip != null;

					float time = Time.time - lastGestureChangeTime;
					if (time < startLenght)
					{
						if (currentGesture.StartAnim.BodyClip != null)
							animator.SetInteger(STATE_HASH, (int)PlayerState.Gesturing);
						else
							animator.SetInteger(STATE_HASH, 0);
					}
					else if (noMiddle || time < startLenght + currentGesture.MiddleAnim.TimeLength)
					{
						animator.SetInteger(STATE_HASH, (int)PlayerState.Animation);
					}
					else if (currentGesture.EndAnim.BodyClip != null)
					{
						animator.SetInteger(STATE_HASH, (int)PlayerState.GesturingEnd);
					}
					else
						animator.SetInteger(STATE_HASH, 0);

					if (!noMiddle && time > startLenght + endLenght + currentGesture.MiddleAnim.TimeLength)
					{
						lastGestureChangeTime = Time.time;
					}
				}
			}
		}
	}
}
