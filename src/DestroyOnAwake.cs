/*
 * Destroys its GameObject on Awake when a random float from GameMath is below Probability.
 */
using Lorrevia.Utils;
using UnityEngine;

public class DestroyOnAwake : MonoBehaviour {

    [Range(0, 1)]
    public float Probability = 0.5f;

    private void Awake() {
        if(GameMath.Random.NextFloat() < Probability) {
            Destroy(gameObject);
        }
    }

}
