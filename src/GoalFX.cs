/*
 * Spawns the goal effect where a SoccerBall enters this trigger, at most once per TimeBetweenFX
 * seconds; because Awake starts the timer, nothing spawns during the first interval.
 */
using UnityEngine;

public class GoalFX : MonoBehaviour
{

	[SerializeField]
	public GameObject GoalFxPrefab;

	private float lastGoalTime;
	[Range(1f, 10.0f)]
	public float TimeBetweenFX = 3f;

	private void Awake()
	{
		lastGoalTime = Time.time;
	}

	private void OnTriggerEnter(Collider other)
	{
		SoccerBall ball = other.GetComponent<SoccerBall>();

		if (ball != null && GoalFxPrefab != null && Time.time - lastGoalTime > TimeBetweenFX)
		{
			UnityEngine.Object.Instantiate(GoalFxPrefab, other.transform.position, Quaternion.identity);
			lastGoalTime = Time.time;
		}
	}
}
