/*
 * Holds an array of icon sprites in a public serialized field.
 */
using UnityEngine;
using UnityEngine.UI;

internal class IconSprites : MonoBehaviour
{
	public Sprite[] Icons;
}
