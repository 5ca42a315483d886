/*
 * Destroys its own GameObject, together with any children, as soon as the component awakens.
 */
using UnityEngine;

public class FarmTileGroup : MonoBehaviour
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
