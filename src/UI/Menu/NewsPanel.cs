using TMPro;
using UnityEngine;

namespace UI.Menu
{
    /// <summary>
    /// The main menu's news box: shows the localized news text, and hides itself when there is none.
    /// </summary>
    public class NewsPanel : MonoBehaviour
    {
        public string NewsKey = "News";

        public void UpdateText()
        {
            string text = Localization.Get(NewsKey);
            bool hasNews = !string.IsNullOrEmpty(text) && text != NewsKey;

            var label = GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null)
            {
                label.text = hasNews ? text : string.Empty;
            }
            gameObject.SetActive(hasNews);
        }
    }
}
