/*
 * Farm settings panel covering permission levels, the welcome message, recent players and emptying
 * the farm. Awake fills the friend and guest selectors with localized permission names; the guest
 * list stops after Plant. When offline, Awake hides every online-only control and shrinks the
 * panel. When online, it shows the custom permissions button only while either selector is on
 * Custom, and hides buttons whose lists are empty. Start loads the header's current levels into
 * the selectors, and ActionBack saves them when online. Other actions push subpanels by resource
 * path or run the two-step empty-farm confirmation.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FarmSettingsScreen : MilkPanel
{
    private MilkUISelector friendPermissionsSelector;
    private MilkUISelector guestPermissionsSelector;
    private Button customPermissionsButton;

    public override void Awake()
    {
        // Selector indices are cast straight to PlayerPermissions in Save and compared with
        // PlayerPermissions.Custom, so each list's order has to follow that enum's numbering.
        List<string> friendOptionList = new List<string>();
        friendOptionList.Add(Localization.Get("PermissionNone"));
        friendOptionList.Add(Localization.Get("PermissionHarvest"));
        friendOptionList.Add(Localization.Get("PermissionCustom"));
        friendOptionList.Add(Localization.Get("PermissionQuests"));
        friendOptionList.Add(Localization.Get("PermissionPlant"));
        friendOptionList.Add(Localization.Get("PermissionBuild"));
        friendOptionList.Add(Localization.Get("PermissionFull"));

        List<string> guestOptionList = new List<string>();
        guestOptionList.Add(Localization.Get("PermissionNone"));
        guestOptionList.Add(Localization.Get("PermissionHarvest"));
        guestOptionList.Add(Localization.Get("PermissionCustom"));
        guestOptionList.Add(Localization.Get("PermissionQuests"));
        guestOptionList.Add(Localization.Get("PermissionPlant"));
            //No permission to allow building public. Will be difficult to sort out if allowed. 

        guestPermissionsSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(this.gameObject, "GuestPermissions", false);
        guestPermissionsSelector.Options = guestOptionList;
        
        friendPermissionsSelector =
            SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, "FriendPermissions", false);
        friendPermissionsSelector.Options = friendOptionList;

        
        Button recentButton = SceneUtils.GetComponentInChildWithSuffix<Button>(gameObject, "RecentPlayers", false);
        customPermissionsButton =
            SceneUtils.GetComponentInChildWithSuffix<Button>(gameObject, "CustomPermissions", false);
        Button userPermissionsButton =
            SceneUtils.GetComponentInChildWithSuffix<Button>(gameObject, "CustomUserPermissions", false);
        Button welcomeMessageButton = SceneUtils.GetComponentInChildWithSuffix<Button>(gameObject, "WelcomeMessage",
            false);

        // Offline, startSelectedTag moves the starting selection to ClearContents, and the first
        // child is shrunk to 250 units high to fit the remaining controls.
        if (!StageScript.Instance.IsOnline)
        {
            guestPermissionsSelector.gameObject.SetActive(false);
            friendPermissionsSelector.gameObject.SetActive(false);
            customPermissionsButton.gameObject.SetActive(false);
            userPermissionsButton.gameObject.SetActive(false);
            recentButton.gameObject.SetActive(false);
            welcomeMessageButton.gameObject.SetActive(false);
            startSelectedTag = "ClearContents";
            transform.GetChild(0).GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                250);
        }
        else
        {
            // Any change on either selector re-evaluates whether the custom permissions button is
            // shown.
            guestPermissionsSelector.onValueChanged.AddListener(valueChanged);
            friendPermissionsSelector.onValueChanged.AddListener(valueChanged);
            
            RefreshCustomPermissionsButton();
            // The user permissions button stays visible on a local farm only when UserPermissions
            // has at least one entry.
            if (StageScript.Instance.FarmData.IsLocal &&
                StageScript.Instance.FarmData.LocalFarmHeader.UserPermissions.Count == 0)
            {
                userPermissionsButton.gameObject.SetActive(false);
            }

            if (StageScript.Instance.RecentPlayers.Count == 0)
            {
                recentButton.gameObject.SetActive(false);
            }
        }

        // base.Awake runs last, after the options, visibility and startSelectedTag are set.
        base.Awake();
    }

    private void valueChanged(int value)
    {
        RefreshCustomPermissionsButton();
    }

    private void RefreshCustomPermissionsButton()
    {
        bool enable = false;
        // Example: friends on Custom and guests on None shows the button; neither on Custom hides
        // it.
        if (friendPermissionsSelector != null && friendPermissionsSelector.Value == (int) PlayerPermissions.Custom)
        {
            enable = true;
        }

        if (guestPermissionsSelector != null && guestPermissionsSelector.Value == (int) PlayerPermissions.Custom)
        {
            enable = true;
        }

        customPermissionsButton.gameObject.SetActive(enable);
    }

    public override void Start()
    {
        base.Start();
        // The selectors take the stored levels as indices, relying on the same enum order as the
        // option lists.
        this.guestPermissionsSelector.Value =
            (int) StageScript.Instance.FarmData.LocalFarmHeader.PublicPermissions;
        this.friendPermissionsSelector.Value =
            (int) StageScript.Instance.FarmData.LocalFarmHeader.FriendPermissions;
    }

    public void ActionRecentPlayers()
    {
        PanelManager.Instance.Push("UI/Game/RecentPlayers");
    }

    public void ActionCustomUserPermissions()
    {
        PanelManager.Instance.Push("UI/Game/CustomUserPermissions");
    }

    public void ActionCustomPermissions()
    {
        PanelManager.Instance.Push("UI/Game/CustomPermissions");
    }

    public void ActionWelcomeMessage()
    {
        PanelManager.Instance.Push("UI/Game/EditWelcomeMessage");
    }

    public void ActionEmptyFarm()
    {
        // This first call, with false, decides whether to go on and fills in the money shown in
        // the warning. If it returns false, the method stops here without any dialog.
        if (StageScript.Instance.FarmData.EmptyFarm(StageScript.Instance.LocalPlayer, false, out FarmMoney money,
            out FailedActionReason failReason) == false)
        {
            return;
        }

        PanelManager.Instance.ShowDialog(Localization.Get("Warning"),
            string.Format(Localization.Get("EmptyFarmWarning"), money.ToString()), true,
            b =>
            {
                if (b)
                {
                    PanelManager.Instance.ShowDialog(Localization.Get("Warning"),
                        Localization.Get("EmptyFarmWarning2"), true, b2 =>
                        {
                            if (b2)
                            {
                                // After both confirmations, an online game sends the empty-farm
                                // message before the local call with true.
                                if (StageScript.Instance.IsOnline)
                                {
                                    StageScript.Instance.NetworkLogic.SendEmptyFarm(StageScript.Instance.LocalPlayer);
                                }

                                StageScript.Instance.FarmData.EmptyFarm(StageScript.Instance.LocalPlayer, true,
                                    out money,
                                    out failReason);
                            }
                        });
                }
            });
    }

    public override void ActionBack()
    {
        // Offline the selectors are hidden, so nothing is saved.
        if (StageScript.Instance.IsOnline)
        {
            Save();
        }

        base.ActionBack();
    }

    private void Save()
    {
        var friendPerm = (PlayerPermissions) friendPermissionsSelector.Value;
        var publicPerm = (PlayerPermissions) guestPermissionsSelector.Value;
        var labels = StageScript.Instance.FarmData.LocalFarmHeader;
        // Saves only when either level differs from the header, which skips a redundant
        // SetPermissions and Save.
        if (friendPerm != labels.FriendPermissions || publicPerm != labels.PublicPermissions)
        {
            StageScript.Instance.FarmData.SetPermissions(friendPerm, publicPerm);
            StageScript.Instance.FarmData.Save(false);
        }
    }
}
