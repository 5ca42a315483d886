/*
 * Component that only holds two flags; AllowMerge defaults to true.
 */
using UnityEngine;

public class MilkStaticObject : MonoBehaviour
{
    public bool isStatic;
    public bool AllowMerge = true;
}
