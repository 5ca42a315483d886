/*
 * Lists each DLC as a button showing its localized name, image, an owned mark and a new mark.
 * Clicking the button of a DLC the player doesn't own starts a purchase. The list is rebuilt over
 * two frames each time the panel becomes interactable, and the last clicked position is selected
 * again. The new mark clears, and the DLC is recorded as visited, the first time its button is
 * selected.
 */
using Logic.Mode;
using Lorrevia.Utils;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DLCListScreen : MilkPanel
{
    public GameObject ButtonPrefab;
    private Transform buttonRoot;
    private UICenterOnSelected centerOnSelectedRef;
    private int lastSelectIndex;

    public override void Awake()
    {
        base.Awake();

        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        // Buttons are created under the Content child of the centering component's object.
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;

        // Creates a FarmManager with argument 0 when none exists, because the buttons read
        // ownership and visited state from it.
        if (FarmManager.Instance == null)
        {
            FarmManager.Initialize(0);
        }
    }

    /// <summary>
    /// Only the change to interactable does anything here: it stops any earlier rebuild and starts
    /// a new one at the last clicked position.
    /// </summary>
    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        // The first yield delays the clearing by a frame. The second lets the destroyed children
        // leave the hierarchy, so new buttons take child positions matching DLCList order.
        yield return null;
        buttonRoot.gameObject.DestroyChildren();

        yield return null;

        if (FarmManager.Instance != null)
        {
            selectIndex = Mathf.Clamp(selectIndex, 0, 10);

            int buttonCount = 0;

            for (int i = 0; i < DLCManager.DLCList.Count; i++)
            {
                var dlc = DLCManager.DLCList[i];
                setButton(buttonCount++, dlc);
            }
            if (DLCManager.DLCList.Count > 0)
            {
                // Selection is by child position, the same position a click stores in
                // lastSelectIndex.
                EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);
            }


            if (DLCManager.DLCList.Count > 0)
            {
                // Buttons are gathered in child order for the centering component.
                Button[] componentsInChildren = new Button[buttonRoot.childCount];

                for (int i = 0; i < componentsInChildren.Length; i++)
                {
                    int index = i;
                    componentsInChildren[index] = buttonRoot.GetChild(index).GetComponent<Button>();
                }

                centerOnSelectedRef.SetWidgets(componentsInChildren);
            }
        }
    }

    private void setButton(int index, DLC dlc)
    {
        GameObject instance = UnityEngine.Object.Instantiate(this.ButtonPrefab, this.buttonRoot);
        // Tilts the first child by a random angle between -2 and 2 degrees. A Random.value of 0.25
        // gives -1 degree.
        instance.transform.GetChild(0).localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-2f, 2f, Random.value));
        TextMeshProUGUI componentInChildrenWithSuffix = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(instance, "Name", false);
        componentInChildrenWithSuffix.text = Localization.Get(dlc.FullId, true);

        StringBuilder stringBuilder = new StringBuilder();

        var owned = instance.GetChild ("Owned");
        if (owned != null)
        {
            Image ownedImage = owned.GetComponent<Image>();
            // Ownership is shown through alpha: white when owned, fully transparent otherwise. The
            // new mark below uses the same scheme.
            ownedImage.color = FarmManager.Instance.OwnsDLC(dlc.Dlc) ? UnityEngine.Color.white : new Color(1, 1, 1, 0);
        }
        // New icon

        bool targetActive = !FarmManager.Instance.IsItemVisited(dlc);

        var newo = instance.GetChild("New");
        Image newIcon = null;
        if (newo)
        {
            newIcon = newo.GetComponent<Image>();
            newIcon.color = targetActive ? UnityEngine.Color.white : new Color(1, 1, 1, 0);
        }





        Texture texture = DLCManager.GetTexture(dlc);
        RawImage componentInChildrenWithSuffix2 = SceneUtils.GetComponentInChildrenWithSuffix<RawImage>(instance, "Image", false);
        componentInChildrenWithSuffix2.texture = texture;
        Button component = instance.GetComponent<Button>();
        // index is this button's position, stored so the next rebuild selects it again.
        component.onClick.AddListener(delegate
        {
            lastSelectIndex = index;
            this.showDLC(dlc);
        });

        // Only unvisited DLCs get a selection listener. It marks the DLC visited and hides the
        // mark, and does nothing when the button had no New child.
        if (targetActive)
        {
            var notifier = component.gameObject.AddComponent<UISelectionNotifier>();
            notifier.OnSelection += () =>
            {
                if (newIcon != null)
                {
                    FarmManager.Instance.SetVisitedItem(dlc);
                    newIcon.color = new UnityEngine.Color(1, 1, 1, 0);
                }
            };
        }
    }

    /// <summary>
    /// A click on an owned DLC does nothing; for any other DLC, FarmManager is asked to purchase
    /// it.
    /// </summary>
    private void showDLC(DLC dlc)
    {
        if (!FarmManager.Instance.OwnsDLC(dlc.Dlc))
        {
            FarmManager.Instance.TryPurchaseDLC(dlc);
        }
    }

}
