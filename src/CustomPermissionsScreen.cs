/*
 * Shows one button per player entry in the local farm header's UserPermissions, with gamertag,
 * avatar and localized permission level. A coroutine rebuilds the list from scratch each time the
 * panel becomes interactable, restoring the last selected index. Selecting a button records its
 * index; clicking it also pushes the player details panel for that gamer. Gamers read from the
 * platform are kept in gamerCache and disposed in OnDestroy when they implement IDisposable.
 */
using System.Collections;
using System.Collections.Generic;
using Config;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class CustomPermissionsScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    private Transform buttonRoot;

    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// Index of the last selected or clicked row, reused as the selection when the list is rebuilt.
    /// </summary>
    private int lastSelectIndex = 0;

    private IGamer selected;
    /// <summary>
    /// Every gamer read across rebuilds is kept here so that OnDestroy can dispose it.
    /// </summary>
    private List<IGamer> gamerCache = new List<IGamer>();

    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();

        buttonRoot = Lorrevia.Utils.SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false)
            .transform;
    }

    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            // Stopping any running rebuild first keeps two coroutines from adding rows to the same
            // root.
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        // Yielding a frame on each side of the destroy lets deferred destruction complete before
        // childCount and GetChild are read below.
        yield return null;
        SceneUtils.DestroyChildren(buttonRoot.gameObject, false, false);
        yield return null;

        if (StageScript.Instance != null && StageScript.Instance.FarmData.IsLocal)
        {
            List<LocalFarmHeader.UserPermission> users = new List<LocalFarmHeader.UserPermission>();
            foreach (var item in StageScript.Instance.FarmData.LocalFarmHeader.UserPermissions)
            {
                users.Add(item.Value);
            }

            // Example: 3 users with lastSelectIndex 5 gives 2. The Count check below keeps an
            // empty list from being indexed.
            selectIndex = Mathf.Clamp(selectIndex, 0, users.Count - 1);
            if (users.Count > 0)
            {
                for (int i = 0; i < users.Count; i++)
                {
                    LocalFarmHeader.UserPermission user = users[i];
                    setButton(i, user);
                }

                // Buttons are created in the order of users, so the clamped index selects the same
                // row position as before the rebuild.
                EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

                Button[] buttons = new Button[buttonRoot.childCount];
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
                }

                centerOnSelectedRef.SetWidgets(buttons);
            }
        }
    }

    private void selectPlayer(IGamer gamer)
    {
        selected = gamer;
    }

    private void setButton(int index, LocalFarmHeader.UserPermission player)
    {
        GameObject obj = Instantiate(ButtonPrefab, buttonRoot);

        GameObject nameObject = SceneUtils.GetChildWithSuffix(obj, "Name");
        var nameText = nameObject.GetComponentInChildren<TextMeshProUGUI>();

        // ReadGamer returns a gamer at once and may call back later with loaded data. The callback
        // tests this and nameText against Unity's destroyed-object null, so a reply after the
        // panel is gone changes nothing.
        IGamer gamer = PlatformInterface.Instance.ReadGamer(FarmManager.Instance.PlayerIndex, player.GamerData,
            (g) =>
            {
                if (this != null && nameText != null)
                {
                    nameText.text = g.Gamertag;
                }
            });

        gamerCache.Add(gamer);
        nameText.text = gamer.Gamertag;

        // Only a Texture2D result becomes a sprite; otherwise the prefab's image is left as it is.
        Texture2D avatar = gamer.GetTexture(GamerTextureSize.Small) as Texture2D;
        if (avatar != null)
        {
            var image = SceneUtils.GetComponentInChildrenWithSuffix<Image>(obj, "Avatar", false);
            // The sprite covers the whole texture, pivots at its center and uses 100 pixels per
            // unit.
            image.sprite = Sprite.Create(avatar, new Rect(0f, 0f, avatar.width, avatar.height),
                new Vector2(0.5f, 0.5f), 100f);
        }

        GameObject permissionsObject = SceneUtils.GetChildWithSuffix(obj, "Permissions");
        var nameText2 =
            permissionsObject.GetComponentInChildren<TextMeshProUGUI>();
        // The key is "Permission" followed by the permission value as text.
        nameText2.text = Localization.Get("Permission" + player.Permissions);

        Button button = obj.GetComponent<Button>();
        // index and gamer are captured per row, so each listener acts on its own player and row
        // position.
        button.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            openPlayer(gamer);
        });

        var sel = button.gameObject.AddComponent<UISelectionNotifier>();
        sel.OnSelection += () =>
        {
            lastSelectIndex = index;
            selectPlayer(gamer);
        };
    }

    private void openPlayer(IGamer player)
    {
        GameObject playerMenuGo = PanelManager.Instance.Push("UI/Game/PlayerDetails");
        PlayerDetailsMenu playerMenu = playerMenuGo.GetComponent<PlayerDetailsMenu>();
        playerMenu.SetPlayer(player);
    }

    private void OnDestroy()
    {
        if (gamerCache != null)
        {
            foreach (var gamer in gamerCache)
            {
                (gamer as System.IDisposable)?.Dispose();
            }
        }
    }
}
