using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Extensions that files with no Lorrevia.Utils import call too.
/// </summary>
public static class UnityExtensions
{
    public static Vector2 _XZ(this Vector3 v) => new Vector2(v.x, v.z);

    public static bool Between(this float value, float min, float max) => value >= min && value <= max;

    public static void SetLabelText(this TMP_Text label, StringBuilder text)
    {
        label.text = text.ToString();
    }
}
