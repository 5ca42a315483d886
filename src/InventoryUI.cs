using TMPro;

/// <summary>
/// Shows how much of one farm resource (gold nuggets by default) the farm holds.
/// </summary>
public class InventoryUI : UnityEngine.MonoBehaviour
{
    public FarmResourceType Resource = FarmResourceType.GoldNugget;

    public void UpdateText()
    {
        var label = GetComponentInChildren<TextMeshProUGUI>();
        if (label == null || !BaseStageScript.HasInstance)
        {
            return;
        }

        label.text = FarmMoney.ToStringPretty(StageScript.Instance.FarmData.GetResource(Resource).Amount, false);
    }
}
