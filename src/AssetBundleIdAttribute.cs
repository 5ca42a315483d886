/*
 * Parameterless PropertyAttribute subclass that carries no data; its presence alone marks a field.
 */
using UnityEngine;

public class AssetBundleIdAttribute : PropertyAttribute
{
    public AssetBundleIdAttribute()
    {
    }
}
