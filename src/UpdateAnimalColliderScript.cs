/*
 * Each physics step moves this rigidbody to its parent's world position, so the collider follows
 * the parent.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class UpdateAnimalColliderScript : MonoBehaviour
{
    Transform parentTransform;
    Rigidbody rb;

    void Awake()
    {
        // The parent is read only once here, so later reparenting is not followed.
        parentTransform = transform.parent;

        rb = GetComponent<Rigidbody>();
        rb.sleepThreshold = 0;
    }

    void FixedUpdate()
    {
        rb.MovePosition(parentTransform.position);
    }
}
