/*
 * Grid of harvest items for choosing what a sign decoration shows. SetDecoration must be called
 * before Start. Start builds one button per enabled item, skips items whose DLC is not owned, and
 * focuses the sign's current item, or else the first button built. Picking an item closes the
 * panel; at end of frame it writes the item to the sign and resumes the stage. Update remembers
 * the last focused grid button so ActionOK can press it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorrevia.Utils;
using Logic;
using Logic.Farm;
using System.Linq;
using Logic.Farm.Buildings;
using System.Text;
using Lorrevia;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Config;
using Logic.Mode;

namespace _Scripts.UI.Hud
{
    class SignEditPanel : MilkPanel
    {
        public GameObject ButtonPrefab;

        private Decoration decoration;
        private LocalPlayerScript player;
        private Button gridSelection;

        public void SetDecoration(Decoration decoration, LocalPlayerScript player)
        {
            this.decoration = decoration;
            this.player = player;
        }

        public override void Start()
        {
            base.Start();

            GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();

            var harvestItems = ShopManager.GetHarvestItems();
            var strBuilder = new StringBuilder();
            FarmData farmData = StageScript.Instance.FarmData;
            foreach (var sid in harvestItems)
            {
                if (!sid.IsEnabled)
                    continue;

                // Items that need DLC appear only when FarmManager reports that DLC as owned.
                if (sid.RequiresDLC)
                {
                    if (!FarmManager.Instance.OwnsDLC(sid.RequiredDLC))
                        continue;
                }

                GameObject buttonObject = (GameObject)Instantiate(ButtonPrefab, grid.transform);

                BaseShopHud.SetupShopButton(buttonObject, strBuilder, SpriteLibrary.GetSprite(sid.SpriteId));

                Button button = buttonObject.GetComponent<Button>();
                button.onClick.AddListener(() => selectItem(sid));

                // The first button is selected while it is the only child; if the sign's current
                // item comes later, its Select call runs after and takes focus.
                if (decoration != null && decoration.SignContents != null && decoration.SignContents.Item != null && sid == decoration.SignContents.Item)
                    button.Select();
                else if (grid.transform.childCount <= 1)
                    button.Select();
            }
        }

        private void selectItem(FarmItemDefinition item)
        {
            // base.ActionBack runs first; setting the sign and resuming the stage wait until the
            // end of the frame.
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
            {
                decoration.SetSignData(player, item);
                StageScript.Instance.Resume();
            }));

            base.ActionBack();
        }

        public override void Update()
        {
            base.Update();

            // OK takes the focus when the arrows reach it, so the grid's last focused button is
            // kept for it.
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // Only buttons whose parent holds a GridLayoutGroup count, so focus on OK or any other
            // control leaves gridSelection unchanged.
            if (selected != null && selected.transform.parent != null && selected.transform.parent.GetComponent<GridLayoutGroup>() != null)
                gridSelection = selected.GetComponent<Button>();
        }

        public void ActionOK()
        {
            // Confirm clicks the grid's selected button; with none it resumes the stage and closes
            // the panel, as back does.
            if (gridSelection != null)
            {
                gridSelection.onClick.Invoke();
            }
            else
            {
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                {
                    StageScript.Instance.Resume();
                }));

                base.ActionBack();
            }
        }

        public override void ActionBack()
        {
            // Closing without choosing still resumes the stage, deferred to end of frame like the
            // other exits.
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
            {
                StageScript.Instance.Resume();
            }));
            base.ActionBack();
        }
    }
}
