/*
 * An empty MonoBehaviour with no behaviour of its own; its presence on a GameObject is all it
 * contributes.
 */
using UnityEngine;

public class FarmTileBlocker : MonoBehaviour
{
}
