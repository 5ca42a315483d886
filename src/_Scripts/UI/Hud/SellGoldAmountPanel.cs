/*
 * Dialog where the player chooses how much gold to trade for one money or resource type.
 * SetExchangeData must run before anything else: it stores the exchange, caps the slider by the
 * player's gold and, for resources, by free storage, then fills the labels. UpdateLabel recomputes
 * both sides of the trade each time the slider moves. ActionSubmit closes the panel and passes the
 * chosen amount, converted into trade units, to OnSubmit listeners.
 */
using Lorrevia;
using System;
using System.Linq;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Logic.Farm.Buildings;
using Logic;
using Config;

namespace _Scripts.UI.Hud
{
    class SellGoldAmountPanel : MilkPanel
    {
        UISliderEx goldAmountSlider;
        TextMeshProUGUI goldAmountLabel;
        TextMeshProUGUI resourceAmountLabel;
        GoldExchangeData exchangeData;

        public string GoldAmountSliderTag = "GoldAmountSlider";
        public string GoldAmountLabelTag = "GoldAmountLabel";
        public string ResourceAmountLabelTag = "ResourceAmountLabel";

        public event Action<int, GoldExchangeData> OnSubmit;

        public override void Awake()
        {
            base.Awake();

            goldAmountSlider = SceneUtils.GetComponentInChildrenWithSuffix<UISliderEx>(gameObject, GoldAmountSliderTag);
            goldAmountLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, GoldAmountLabelTag);
            resourceAmountLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, ResourceAmountLabelTag);

            goldAmountSlider.GetComponent<Slider>().onValueChanged.AddListener(AmountChange);
        }

        private void AmountChange(float value)
        {
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            int amount = Mathf.RoundToInt(goldAmountSlider.value);
            int exchangeRate = exchangeData.GetExchangeRate(out bool isTheExchangeRateForGold);
            // When the rate is gold per resource unit, the slider counts gold and the result is
            // gold divided by the rate; otherwise each gold yields rate units, so slider 3 at rate
            // 50 shows 150.
            int resourceAmount = isTheExchangeRateForGold ? amount / exchangeRate : amount * exchangeRate;
            string resourceAmountText = FarmMoney.ToStringPretty(resourceAmount);
            goldAmountLabel.text = FarmMoney.ToStringPretty(amount) + FarmHelper.GetSnippet(FarmResourceType.GoldNugget);
            resourceAmountLabel.text = resourceAmountText + exchangeData.GetSnippet();
        }

        public void SetExchangeData(GoldExchangeData exchangeData)
        {
            this.exchangeData = exchangeData;

            int exchangeRate = exchangeData.GetExchangeRate(out bool isTheExchangeRateForGold);

            long availableGoldAmount = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget).Amount;
            long maxAmount;
            // In the gold-per-unit case maxAmount is counted in resource units, not gold; 1000
            // gold at rate 200 gives 5.
            if (isTheExchangeRateForGold)
                maxAmount = availableGoldAmount / exchangeRate;
            else
                maxAmount = availableGoldAmount;

            if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
            {
                long amount = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType).Amount;
                long maxValue = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType).MaxValue;
                // Free space left in the target storage caps the trade.
                long remainingSpace = maxValue - amount;
                if (isTheExchangeRateForGold)
                    maxAmount = Math.Min(maxAmount, remainingSpace);
                else
                    maxAmount = Math.Min(maxAmount, (remainingSpace + exchangeRate - 1) / exchangeRate);
            }

            // A floor of 1 keeps the slider range non-empty even with no gold or no space.
            maxAmount = Math.Max(maxAmount, 1);

            // Units are scaled back to gold and the step equals the rate, so the slider lands only
            // on whole units; 5 units at rate 200 gives max 1000 and step 200.
            goldAmountSlider.maxValue = maxAmount * (isTheExchangeRateForGold ? exchangeRate : 1);
            goldAmountSlider.minValue = 0;
            goldAmountSlider.step = isTheExchangeRateForGold ? exchangeRate : 1;
            goldAmountSlider.value = isTheExchangeRateForGold ? exchangeRate : 1;

            UpdateLabel();
        }

        public void ActionSubmit()
        {
            int amount = Mathf.RoundToInt(goldAmountSlider.value);
            int exchangeRate = exchangeData.GetExchangeRate(out bool isTheExchangeRateForGold);
            // Gold-per-unit amounts become resource units here, so OnSubmit receives units in that
            // case and a gold count otherwise.
            if (isTheExchangeRateForGold)
                amount = amount / exchangeRate;

            // Popping happens before the zero check, so the dialog closes even when the slider
            // sits at 0 and nothing is submitted.
            PanelManager.Instance.Pop();

            if (amount <= 0)
                return;

            OnSubmit?.Invoke(amount, exchangeData);
        }
    }
}
