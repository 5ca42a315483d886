/*
 * Fills a list with one row per configured StatItem when the screen starts. Each row is a copy of
 * LabelPrefab under LabelRoot. Its "Label" text shows the localized "Stat_" + Id string, and its
 * "Value" text shows the main player's value for StatId.
 */
using Lorrevia;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

public class StatsScreen : MilkPanel
{
    [System.Serializable]
    public class StatItem
    {
        /// <summary>
        /// Id only builds the localization key; StatId is the key passed to StatManager.
        /// </summary>
        public string Id;
        public string StatId;
    }

    public GameObject LabelPrefab;
    public Transform LabelRoot;
      
    [Header("Item List")]
    public System.Collections.Generic.List<StatItem> Items;



    #region Life Cycle
    private UICenterOnSelected centerOnSelectedRef;

    public override void Awake()
    {
        base.Awake();
        this.centerOnSelectedRef = this.GetComponentInChildren<UICenterOnSelected>();
    }

   
    public override void Start()
    {
        base.Start();
        this.updateButtons();
    }
    #endregion

    private void updateButtons()
    {
        if (Items != null && Items.Count > 0) {
            for (int i = 0; i < Items.Count; i++) {
                var item = Items[i];
                setButton(i, item);
            }
        }
    }


    private void setButton(int index, StatItem item)
    {
        var go = GameObject.Instantiate(LabelPrefab, LabelRoot);

        var text = go.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Label", false);
        text.text = Localization.Get("Stat_" + item.Id);

        text = go.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Value", false);
        // GetValueOrDefault falls back to the default index when no main player index is set.
        text.text = Lorrevia.Utils.GameMath.IntToString(Lorrevia.Game.Stats.StatManager.Instance.GetStatValue(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.GetValueOrDefault(), item.StatId));

    }
}
