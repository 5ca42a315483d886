/*
 * Lists recent players as buttons and opens a details panel for the one clicked. Whenever the
 * panel becomes interactable, a coroutine clears the buttons, rebuilds one per entry in
 * StageScript's RecentPlayers, selects the button at the last used index and passes all buttons to
 * UICenterOnSelected. Each button shows the gamertag, which a platform callback may update later,
 * an avatar when available, the join date and time, and how long the player stayed or has stayed.
 * The IGamer objects created here are kept in gamerCache and disposed in OnDestroy when they
 * implement IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logic;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Logic.Mode;

internal class RecentPlayersScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    /// <summary>
    /// The "Content" child of the centering component's object; buttons are created under it.
    /// </summary>
    private Transform buttonRoot;

    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// Index of the last selected or clicked button, used to restore the selection after a rebuild.
    /// </summary>
    private int lastSelectIndex;

    private RecentPlayer selected;

    private List<IGamer> gamerCache = new List<IGamer>();

    public override void Awake() {
        base.Awake();

        // Expects a UICenterOnSelected somewhere in the children with a child named "Content".
        this.centerOnSelectedRef = base.GetComponentInChildren<UICenterOnSelected>();

        this.buttonRoot = SceneUtils.GetChild(((Component) this.centerOnSelectedRef).gameObject, "Content", false, false).transform;
    }

    protected override void OnInteractable(bool value) {
        if (value) {
            // Stops any earlier rebuild so two coroutines never fill the list at once.
            base.StopAllCoroutines();

            base.StartCoroutine(this.updateButtons(this.lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0) {

        yield return null;

        SceneUtils.DestroyChildren(this.buttonRoot.gameObject, false, false);

        yield return null;

        if (StageScript.Instance != null) {

            List<RecentPlayer> playerHistory = StageScript.Instance.RecentPlayers;
            // Example: with 3 players and a saved index of 5, selection goes to index 2; an empty
            // list is excluded by the check below.
            selectIndex = Mathf.Clamp(selectIndex, 0, playerHistory.Count - 1);
            if (playerHistory.Count > 0) {

                for (int i = 0; i < playerHistory.Count; i++) {
                    this.setButton(i, playerHistory[i]);
                }

                EventSystem.current.SetSelectedGameObject(this.buttonRoot.GetChild(selectIndex).gameObject);

                var array = new Button[this.buttonRoot.childCount];

                for (int i = 0; i < array.Length; i++) {
                    array[i] = this.buttonRoot.GetChild(i).GetComponent<Button>();
                }

                this.centerOnSelectedRef.SetWidgets(array);

            }
        }

    }

    private void selectPlayer(RecentPlayer gamer) {
        this.selected = gamer;
    }

    private void setButton(int index, RecentPlayer player) {
        var button = Instantiate(this.ButtonPrefab, this.buttonRoot);
        var gamerButtonLabel = SceneUtils.GetChildWithSuffix(button, "Name");
        TextMeshProUGUI label = gamerButtonLabel.GetComponentInChildren<TextMeshProUGUI>();
        // The callback may run later, so it checks that this screen and the label still exist
        // before writing; until then the label shows the tag available now.
        var gamer = PlatformInterface.Instance.ReadGamer(FarmManager.Instance.PlayerIndex, player.GamerData, gamerTg => {
            if (this != null && label != null) {
                label.text = gamerTg.Gamertag;
            }
        });
        gamerCache.Add(gamer);
        label.text = gamer.Gamertag;
        // The avatar is set only when the texture is a Texture2D.
        var image = gamer.GetTexture(GamerTextureSize.Small64) as Texture2D;
        if (image != null) {
            SceneUtils.GetComponentInChildrenWithSuffix<Image>(button, "Avatar", false).sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f), 100f);
        }
        GameObject dateObj = SceneUtils.GetChildWithSuffix(button, "Date");
        TextMeshProUGUI dateLabel = dateObj.GetComponentInChildren<TextMeshProUGUI>();
        var sb = new StringBuilder();

        // Date and time formats come from localization, so their order and style follow the active
        // language.
        sb.Append(player.JoinTime.ToString(Localization.Get("DateFormat", true)));
        sb.Append(" ");
        sb.Append(player.JoinTime.ToString(Localization.Get("TimeFormat", true)));
        dateLabel.text = sb.ToString();


        GameObject timeObj = SceneUtils.GetChildWithSuffix(button, "Time");
        TextMeshProUGUI timelabel = timeObj.GetComponentInChildren<TextMeshProUGUI>();

        // For a player still present, the duration runs until now. Example: joined 10:00:00, left
        // 10:01:30.4 gives 90.4 s, which rounds to 90.
        DateTime leaveTime = player.HasLeft ? player.LeaveTime : DateTime.Now;
        uint timeSeconds = (uint) Mathf.RoundToInt((float) (leaveTime - player.JoinTime).TotalSeconds);
        sb.Length = 0;
        FarmHelper.FormatTime(timeSeconds, sb, true);

        timelabel.text = sb.ToString();
        Button buttonRef = button.GetComponent<Button>();
        // Each closure captures its own index, player and gamer, so every button opens and records
        // the right entry.
        buttonRef.onClick.AddListener(delegate {
            this.lastSelectIndex = index;
            this.openPlayer(player, gamer);
        });
        UISelectionNotifier selectNotifier = buttonRef.gameObject.AddComponent<UISelectionNotifier>();
        selectNotifier.OnSelection += delegate {
            this.lastSelectIndex = index;
            this.selectPlayer(player);
        };
    }

    private void openPlayer(RecentPlayer player, IGamer gamer) {
        GameObject obj = PanelManager.Instance.Push("UI/Game/PlayerDetails");
        PlayerDetailsMenu playerDetailsMenu = obj.GetComponent<PlayerDetailsMenu>();
        playerDetailsMenu.SetPlayer(player, gamer);
    }

    private void OnDestroy() {
        // Disposes the gamers created by setButton, including those from earlier rebuilds still
        // held in the cache.
        if (gamerCache != null) {
            foreach (var g in gamerCache) {
                var d = g as IDisposable;
                if (d != null) {
                    d.Dispose();
                }
            }
        }
    }
}
