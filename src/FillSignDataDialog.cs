/*
 * Empty component that adds no behaviour to its GameObject.
 */
using Lorrevia.Utils;
using UnityEngine;

internal class FillSignDataDialog : MonoBehaviour {
}
