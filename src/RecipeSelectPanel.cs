using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the recipes a house tool makes; choosing one starts it, if the tool is free and the farm
/// can pay.
/// </summary>
public class RecipeSelectPanel : MilkPanel
{
    public GameObject ButtonPrefab;
    public Transform ButtonRoot;

    private HouseTool tool;
    private LocalPlayerScript player;

    public void SetTool(HouseTool tool, LocalPlayerScript player)
    {
        this.tool = tool;
        this.player = player;

        foreach (var recipe in ShopManager.GetRecipeEnum(tool.Definition.ToolType))
        {
            var button = Instantiate(ButtonPrefab, ButtonRoot != null ? ButtonRoot : transform);
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.text = Localization.Get(recipe.FullId);
            }

            var chosen = recipe;
            button.GetComponent<Button>().onClick.AddListener(() => Select(chosen));
        }
    }

    /// <summary>
    /// The first recipe has the focus, as in the other pickers.
    /// </summary>
    public override void Start()
    {
        base.Start();
        var first = ButtonRoot != null ? ButtonRoot.GetComponentInChildren<Button>() : null;
        if (first != null)
        {
            first.Select();
        }
    }

    private void Select(RecipeDefinition recipe)
    {
        if (!tool.CanStartRecipe(player, recipe, out FailedActionReason failReason))
        {
            FloatingText.LogError(FarmHelper.Localize(failReason), player.transform.position);
            return;
        }

        ActionBack();
        player.StartRecipe(tool, recipe);
    }

    public override void ActionBack()
    {
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => StageScript.Instance.Resume()));
        base.ActionBack();
    }
}
