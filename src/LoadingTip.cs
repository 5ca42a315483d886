/*
 * Shows one tip from GameTips when the loading screen starts, setting the tip's sprite and its
 * localized message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorrevia;

/// <summary>
/// Random loading tip placer.
/// </summary>
internal class LoadingTip : MonoBehaviour
{
    public Image TipImage;
    public TextMeshProUGUI TipLabel;

    private void Start()
    {
        GameTips.Tip tip = GameTips.GetTip();
        TipImage.sprite = tip.Texture;
        TipLabel.text = Localization.Get(tip.Message, true);
    }
}
