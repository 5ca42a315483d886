/*
 * Base component whose Destroy returns its object to the GameObjectPool when one exists and the
 * pool accepts it; otherwise the object is destroyed outright.
 */
using UnityEngine;

[AddComponentMenu("Lorrevia/PooledObject")]
public class PooledObject : MonoBehaviour
{
    public virtual void Awake()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Start()
    {
    }

    public virtual void Destroy()
    {
        if (GameObjectPool.Instance != null)
        {
            if (!GameObjectPool.Instance.Release(gameObject))
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
