/*
 * Unity property attribute that only stores another property's name and a boolean value, which
 * defaults to true.
 */
using UnityEngine;

public class ConditionalAttribute : PropertyAttribute
{
    public string ConditionalPropertyName;
    public bool ConditionalValue = true;
    public ConditionalAttribute(string conditionalPropertyName, bool conditionValue = true)
    {
        ConditionalPropertyName = conditionalPropertyName;
        ConditionalValue = conditionValue;
    }
}
