/*
 * Waits until the global config reports loaded, then loads NextScene; if startup failed it shows
 * the initialization error with its exception text.
 */
using Config;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.Input;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

class GameInitScript : MonoBehaviour
{
    public string NextScene;

    public GameObject ErrorObject;
    public TextMeshProUGUI Text;

    private void Update()
    {
        if (GlobalConfig.Instance.ConfigLoaded)
        {
            // allLoaded is set true when some open scene is not yet loaded, and NextScene is
            // requested only when none is.
            bool allLoaded = false;
            
            for (int i = 0, count = SceneManager.sceneCount; i < count; i++)
            {
                if(!SceneManager.GetSceneAt(i).isLoaded)
                {
                    allLoaded = true;
                    break;
                }
            }

            if(!allLoaded)
            {
                SceneManager.LoadScene(NextScene);
            }
        }

        if (GameInit.Instance.InitializationError)
        {
            ErrorObject.SetActive(true);
            // Disabling the script stops further Update calls, so the error text is built once.
            this.enabled = false;
            
            Text.text = "<b>" + Localization.Get("InitializationError") + "</b>\n\n";
            Text.text += Localization.Get("InitializationErrorSteamWindows") + "\n\n";
            Text.text += GameInit.Instance.InitializationException.ToString();
        }
    }
}
