/*
 * Lists gold exchanges as buttons: one per MoneyTypes value 0 to 3, then one per FarmResourceType
 * 1 to 16, skipping gold nuggets. The list is rebuilt each time the panel becomes interactable.
 * Clicking a button checks the player's gold and the target storage, then pushes the
 * SellGoldAmount dialog and listens for its submit. OnExchange closes this screen, resumes the
 * stage at end of frame and starts harvest work on the building's top-left tile with the encoded
 * exchange. SetBuilding must be called before a submit reaches OnExchange.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Lorrevia.Utils;
using Logic;
using Logic.Farm;
using System.Collections.Generic;
using Logic.Farm.Buildings;
using Config;

namespace _Scripts.UI.Hud
{
    class SellGoldScreen : MilkPanel
    {
        public GameObject ButtonPrefab;

        private Transform buttonRoot;
        private UICenterOnSelected centerOnSelectedRef;
        private InventoryUI inventoryWidget;

        private Building building;
        private LocalPlayerScript player;

        /// <summary>
        /// Set on both click and selection, so a rebuild after the amount dialog closes refocuses
        /// the same button.
        /// </summary>
        private int lastSelectIndex;

        public override void Awake()
        {
            base.Awake();

            centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
            buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;

            inventoryWidget = gameObject.GetComponentInChildren<InventoryUI>();
        }

        public void SetBuilding(Building building, LocalPlayerScript player)
        {
            this.building = building;
            this.player = player;
        }

        protected override void OnInteractable(bool value)
        {
            if (value)
            {
                // Stopping earlier runs first keeps two rebuilds from tearing down and adding
                // buttons at the same time.
                StopAllCoroutines();
                StartCoroutine(updateButtons(lastSelectIndex));
                inventoryWidget.UpdateText();
            }
        }

        private IEnumerator updateButtons(int selectIndex = 0)
        {
            // Each side of DestroyChildren waits a frame, so removing the old buttons and building
            // the new ones happen in separate frames.
            yield return null;

            buttonRoot.gameObject.DestroyChildren();

            yield return null;

            FarmResourceStorage storage = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget);

            int index = 0;

            // index runs across both loops, so money buttons take 0 to 3 and resource buttons
            // follow in type order.
            for (int type = 0; type < 4; type++)
            {
                var moneyType = (MoneyTypes)type;
                setButton(index++, new GoldExchangeData(moneyType));
            }

            for (int type = 1; type < 17; type++)
            {
                var resourceType = (FarmResourceType)type;
                if (resourceType == FarmResourceType.GoldNugget) continue;

                setButton(index++, new GoldExchangeData(resourceType));
            }

            // selectIndex must be below the number of buttons just built.
            EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

            Button[] buttons = new Button[buttonRoot.childCount];
            for (int i = 0; i < buttons.Length; i++)
                buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();

            centerOnSelectedRef.SetWidgets(buttons);
        }

        private void setButton(int index, GoldExchangeData exchangeData)
        {
            GameObject buttonObject = Instantiate(ButtonPrefab, buttonRoot);
            TextMeshProUGUI leftText = buttonObject.GetComponentInChildWithSuffix<TextMeshProUGUI>("Left");
            TextMeshProUGUI rightText = buttonObject.GetComponentInChildWithSuffix<TextMeshProUGUI>("Right");

            string resourceAbbreviation = exchangeData.GetSnippet();
            int exchangeRate = exchangeData.GetExchangeRate(out bool isTheExchangeRateForGold);
            string resourceAmount = FarmMoney.ToStringPretty(exchangeRate);

            // The left side shows the gold paid and the right side what it buys: "rate gold for 1
            // unit" when the rate is gold per unit, else "1 gold for rate units".
            leftText.text = (isTheExchangeRateForGold ? resourceAmount : "1") + FarmHelper.GetSnippet(FarmResourceType.GoldNugget);
            rightText.text = (isTheExchangeRateForGold ? "1" : resourceAmount) + resourceAbbreviation;

            Button button = buttonObject.GetComponent<Button>();

            // index and exchangeData are parameters of this call, so each button's handlers
            // capture their own values.
            button.onClick.AddListener(() =>
            {
                lastSelectIndex = index;
                OnClick(exchangeData);
            });

            UISelectionNotifier selectionNotifier = button.gameObject.AddComponent<UISelectionNotifier>();
            selectionNotifier.OnSelection += () => {
              lastSelectIndex = index;
            };
        }

        private void OnClick(GoldExchangeData exchangeData)
        {
            long playerGold = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget).Amount;
            int exchangeRate = exchangeData.GetExchangeRate(out bool isTheExchangeRateForGold);
            // The least gold one trade needs: the rate when it is gold per unit, otherwise 1.
            if (playerGold < (isTheExchangeRateForGold ? exchangeRate : 1))
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("CantExchangeGold"), String.Format(Localization.Get("CantExchangeGold_Text"), FarmHelper.Localize(FailedActionReason.NotEnoughResources)));
                return;
            }

            if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
            {
                FarmResourceStorage resource = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType);
                // A full target storage refuses the exchange before the amount dialog opens.
                if (resource.IsMaxedOut)
                {
                    PanelManager.Instance.ShowMessageBox(Localization.Get("CantExchangeGold"), String.Format(Localization.Get("CantExchangeGold_Text"), FarmHelper.Localize(FailedActionReason.StorageIsFull)));
                    return;
                }
            }

            GameObject panelObject = PanelManager.Instance.Push("UI/Game/SellGoldAmount");
            SellGoldAmountPanel panel = panelObject.GetComponent<SellGoldAmountPanel>();
            panel.SetExchangeData(exchangeData);
            // OnSubmit is subscribed on the panel that Push just returned.
            panel.OnSubmit += OnExchange;
        }

        private void OnExchange(int numberOfItems, GoldExchangeData exchangeData)
        {
            // The trade is dropped without a stage or player; the building is used unchecked
            // further down.
            if (!StageScript.HasInstance || player == null)
                return;

            if (numberOfItems <= 0)
                return;

            // Closes this screen; the amount dialog already popped itself in ActionSubmit.
            PanelManager.Instance.Pop();

            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
            {
                StageScript.Instance.Resume();
            }));

            player.StartWorking(WorkType.Harvest, building.FarmData.GetTile(building.TopLeftTile), building.EncodeSellGoldData(exchangeData, numberOfItems));
        }

        public override void ActionBack()
        {
            // Leaving without trading still resumes the stage, deferred to end of frame like
            // OnExchange.
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(StageScript.Instance.Resume));
            base.ActionBack();
        }
    }
}
