/*
 * Pairs a resource type with a signed amount and writes it as text with the type's snippet. It can
 * show a colored "Full" label instead when the farm's storage for that type is at its cap.
 * AddToList folds amounts of the same type into one list entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public struct FarmResource
{
    [SerializeField] private FarmResourceType type;
    [SerializeField] private long amount;

    public FarmResource(FarmResourceType resource = FarmResourceType.Unused, long amount = 0)
    {
        this.type = resource;
        this.amount = amount;
    }

    public FarmResourceType Type
    {
        get { return type; }
        set { type = value; }
    }

    public long Amount
    {
        get { return amount; }
        set { amount = value; }
    }

    /// <summary>
    /// Both multiply operators, the uint one and the int one, scale only the amount and keep the
    /// type.
    /// </summary>
    public static FarmResource operator *(FarmResource resource, uint value)
    {
        return new FarmResource(resource.type, resource.amount * value);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        ToString(sb);
        return sb.ToString();
    }

    public void ToString(StringBuilder sb, bool showPositiveSign = false, bool invertValue = false, bool showFullWarning = false)
    {
        // The full check runs only when a stage instance exists. At the cap, the label and type
        // snippet replace the number and the method returns early.
        if (showFullWarning && BaseStageScript.HasInstance)
        {
            FarmData farm = StageScript.Instance.FarmData;
            FarmResourceStorage storage = farm.GetResource(this.type);
            if (storage.IsMaxedOut)
            {
                sb.Append("<color=#FFFF44>");
                sb.Append(Localization.Get("Full", true));
                sb.Append("</color>");
                sb.Append(FarmHelper.GetSnippet(this.type));
                return;
            }
        }

        // invertValue negates the amount for display only; the stored amount is unchanged.
        sb.AppendNumber(invertValue ? -amount : amount, showPositiveSign ? AppendNumberOptions.AddSignForPositiveValue : AppendNumberOptions.None);
        sb.Append(FarmHelper.GetSnippet(this.type));
    }

    /// <summary>
    /// A non-zero resource whose type is already listed is added into that entry; otherwise it is
    /// appended. A zero amount skips the search and is always appended as its own entry.
    /// </summary>
    public static void AddToList(List<FarmResource> list, FarmResource resource)
    {
        if (resource.amount != 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].type == resource.type)
                {
                    // Indexing a list of structs returns a copy, so the summed value has to be
                    // written back as a new element.
                    list[i] = new FarmResource(resource.type, list[i].amount + resource.amount);
                    return;
                }
            }
        }

        list.Add(resource);
    }

    public static FarmResource operator *(FarmResource money1, int multiplier)
    {
        return new FarmResource(money1.type, money1.amount * multiplier);
    }
}
