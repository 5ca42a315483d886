/*
 * Lets the owner of a local farm choose which specific actions the custom permission level allows.
 * Start builds one toggle row per action, each starting from the farm's current setting, and
 * records it with its action in selectors. ActionBack ORs the actions whose toggles are on into
 * one flag value and passes it to SetCustomPermissions before the base back handling closes the
 * panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class CustomPermissionSettingsScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    private Transform buttonRoot;

    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// Pairs each toggle with the action it stands for, in the order the rows were added.
    /// </summary>
    private List<KeyValuePair<SpecificPermissionActions, MilkUISelector>> selectors =
        new List<KeyValuePair<SpecificPermissionActions, MilkUISelector>>();


    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();

        // Awake must run before Start, since AddSelector parents every row under this "Content"
        // transform.
        buttonRoot = Lorrevia.Utils.SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false)
            .transform;
    }

    public override void Start()
    {
        base.Start();
        if (StageScript.Instance != null && StageScript.Instance.FarmData.IsLocal)
        {
            MilkUISelector ret;


            // Only the first row's selector is kept, so that it can receive the initial selection
            // below.
            ret = AddSelector(SpecificPermissionActions.PlowGravel);

            AddSelector(SpecificPermissionActions.PlantQuestCrops);
            AddSelector(SpecificPermissionActions.PlantCrops);

            AddSelector(SpecificPermissionActions.Water);
            AddSelector(SpecificPermissionActions.HarvestCrop);
            AddSelector(SpecificPermissionActions.HarvestTree);
            AddSelector(SpecificPermissionActions.FeedAnimals);
            AddSelector(SpecificPermissionActions.HarvestAnimals);
            AddSelector(SpecificPermissionActions.HarvestPond);

            AddSelector(SpecificPermissionActions.HarvestFlower);
            AddSelector(SpecificPermissionActions.HarvestBuildings);
            AddSelector(SpecificPermissionActions.UseShops);

            ret.Select();
            centerOnSelectedRef.SetWidgets(buttonRoot);
        }
    }

    private MilkUISelector AddSelector(SpecificPermissionActions action)
    {
        GameObject obj = Instantiate(ButtonPrefab);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position.
        obj.transform.SetParent(buttonRoot, false);

        var textTextMeshProUi =
            Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(obj, "Label", false);

        // The label key is the prefix plus the action name, for example
        // "SpecificPermission_Water".
        textTextMeshProUi.SetText(Localization.Get("SpecificPermission_" + action, false));

        var toggle = obj.GetComponentInChildren<MilkUISelector>();
        toggle.MakeToggle();
        // Each toggle starts from the farm's current answer for its action, so leaving without
        // changes writes back the same set.
        toggle.Toggle = StageScript.Instance.FarmData.IsSpecificActionAllowed(action);

        selectors.Add(new KeyValuePair<SpecificPermissionActions, MilkUISelector>(action, toggle));

        return toggle;
    }


    public override void ActionBack()
    {
        SpecificPermissionActions permissions = SpecificPermissionActions.None;
        foreach (var pair in selectors)
        {
            // Example: with only Water and UseShops toggled on, permissions ends as Water |
            // UseShops. With no rows built, it stays None.
            permissions |= pair.Value.AsToggle ? pair.Key : SpecificPermissionActions.None;
        }

        StageScript.Instance.FarmData.SetCustomPermissions(permissions);
        base.ActionBack();
    }
}
