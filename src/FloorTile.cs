/*
 * Declares an empty component with no fields or methods of its own.
 */
using Lorrevia.Utils;
using UnityEngine;

class FloorTile : MonoBehaviour
{

}
