/*
 * Shows one local farm's name, level, dates and savings, and lets the player change its visibility
 * and its friend and guest permissions, rename it, delete it or play it. Awake fills three
 * selectors with localized options. Their positions are cast directly to and from PlayMode and
 * PlayerPermissions values, so option order must follow those enums. SetFarm must then be called
 * to load a farm into the labels and selectors. Save writes the selector values back when the
 * panel goes back or the farm is played. Deletion needs two confirmations.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FarmDetailsScreen : MilkPanel
{

    public LocalFarmHeader farm;

    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI InfoLabel;
    public TextMeshProUGUI LevelLabel;

    private MilkUISelector visibilitySelector;
    private MilkUISelector friendPermissionsSelector;
    private MilkUISelector guestPermissionsSelector;

    public override void Awake()
    {
        base.Awake();

        // Visibility
        visibilitySelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>("Visibility");

        var visibilityOptions = new System.Collections.Generic.List<string>();

        visibilityOptions.Add(Localization.Get("VisibilityLocal"));
        visibilityOptions.Add(Localization.Get("VisibilityPrivate"));
        visibilityOptions.Add(Localization.Get("VisibilityPublic"));
        visibilitySelector.Options = visibilityOptions;

        // Friends
        var friendOptions = new System.Collections.Generic.List<string>();

        friendOptions.Add(Localization.Get("PermissionNone"));
        friendOptions.Add(Localization.Get("PermissionHarvest"));
        friendOptions.Add(Localization.Get("PermissionCustom"));
        friendOptions.Add(Localization.Get("PermissionQuests"));
        friendOptions.Add(Localization.Get("PermissionPlant"));
        friendOptions.Add(Localization.Get("PermissionBuild"));
        friendOptions.Add(Localization.Get("PermissionFull"));

        friendPermissionsSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>("FriendPermissions");
        friendPermissionsSelector.Options = friendOptions;

        // Guests
        guestPermissionsSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>("GuestPermissions");
        // Guests get only the first five levels, so unlike the friend selector, the guest selector
        // never offers the build or full permission options.
        var guestOptions = new System.Collections.Generic.List<string>();

        guestOptions.Add(Localization.Get("PermissionNone"));
        guestOptions.Add(Localization.Get("PermissionHarvest"));
        guestOptions.Add(Localization.Get("PermissionCustom"));
        guestOptions.Add(Localization.Get("PermissionQuests"));
        guestOptions.Add(Localization.Get("PermissionPlant"));
        guestPermissionsSelector.Options = guestOptions;

        // When BaseStageScript has an instance, the Delete and Load buttons are removed from this
        // panel.
        if (BaseStageScript.HasInstance)
        {
            GameObject deleteButtonObj = gameObject.GetChildWithSuffix("Delete");
            GameObject loadButtonObj = gameObject.GetChildWithSuffix("Load");
            Destroy (deleteButtonObj);
            Destroy (loadButtonObj);
        }

    }

    /// <summary>
    /// Stores the farm that Save, rename, delete and play act on, then fills the labels. The dates
    /// use ToShortDateString, which follows the current culture's short date format.
    /// </summary>
    public void SetFarm (LocalFarmHeader farm)
    {
        this.farm = farm;

        TitleLabel.text = farm.Name;
        LevelLabel.text = farm.Level.ToString();

        StringBuilder text = new StringBuilder();
        text.Append(Localization.Get("Creation date"));
        text.Append(": <color=#FFFF00>");
        text.Append(farm.CreationTime.ToShortDateString());
        text.AppendLine("</color>");

        text.Append(Localization.Get("Last saved"));
        text.Append(": <color=#FFFF00>");
        text.Append(farm.LastSave.ToShortDateString());
        text.AppendLine("</color>");

        text.Append(Localization.Get("Savings"));
        text.Append(": <color=#FFFF00>");
        farm.Money.ToString(text);
        text.AppendLine("</color>");

        InfoLabel.SetText(text);

        // Enum values are cast to selector positions, the reverse of the casts in Save.
        visibilitySelector.Value = (int)farm.PlayMode;
        guestPermissionsSelector.Value = (int)farm.PublicPermissions;
        friendPermissionsSelector.Value = (int)farm.FriendPermissions;

    }

    /// <summary>
    /// Selector values are saved before going back.
    /// </summary>
    public override void ActionBack()
    {
        Save();

        base.ActionBack();
    }

    public void ActionRename()
    {
        // Tries the platform text input first, and falls back to the in-game panel when the
        // platform reports UseManualInput. The farm's current name is the default text.
        var result = PlatformInterface.Instance.ShowTextInput(GameManager.MainPlayerIndex.Value, Localization.Get("RenameFarmTitle"), Localization.Get("FarmNameBody"), farm.Name, OnRenameTextInput, 40u);
        if (result == InputResult.UseManualInput)
        {
            PanelManager.Instance.ShowTextInput(Localization.Get("RenameFarmTitle"), Localization.Get("FarmNameBody"), farm.Name, OnRenameTextInput);
        }
    }
    
    private void OnRenameTextInput(bool confirm, PlayerIndex player, string text)
    {
        if (confirm)
        {
            // The label is refreshed from farm.Name after SetName rather than from the typed text.
            farm.SetName(text);
            TitleLabel.text = farm.Name;
        }
    }

    /// <summary>
    /// Casts the three selector positions to their enums, stores them on the farm header, then
    /// saves through FarmManager with false.
    /// </summary>
    private void Save()
    {

        PlayerPermissions fp = (PlayerPermissions)friendPermissionsSelector.Value;
        PlayerPermissions gp = (PlayerPermissions)guestPermissionsSelector.Value;
        farm.SetPermissions((PlayMode) visibilitySelector.Value, fp, gp);
        FarmManager.Instance.Save(false);
    }

    public void ActionDelete()
    {
        if (farm == null) return;
        PanelManager.Instance.ShowDialog(
            Localization.Get("DeleteFarmTitle"), 
            string.Format(Localization.Get("DeleteFarmBody"), farm.Name),
            true, deleteFarm1);
    }

    /// <summary>
    /// First confirmation step. Only a confirmed answer opens the second dialog, and deleteFarm
    /// runs only after both dialogs are confirmed.
    /// </summary>
    private void deleteFarm1(bool confirm)
    {
        if (FarmManager.Instance == null || !confirm) return;
        PanelManager.Instance.ShowDialog(
            Localization.Get("DeleteFarmTitle"),
            string.Format(Localization.Get("DeleteFarmBody2"), farm.Name),
            true, deleteFarm);
    }

    /// <summary>
    /// After the farm is deleted, ActionBack closes the panel.
    /// </summary>
    private void deleteFarm (bool confirm)
    {
        if (FarmManager.Instance == null || !confirm) return;
        Debug.Log("Deleting farm " + farm.Name);
        FarmManager.Instance.DeleteFarm(farm);
        ActionBack();
    }

    /// <summary>
    /// Settings are saved before MainScreen.PlayFarm starts the farm.
    /// </summary>
    public void ActionPlay()
    {
        if (farm == null) return;
        Save();
        MainScreen.PlayFarm(farm);
    }
}
