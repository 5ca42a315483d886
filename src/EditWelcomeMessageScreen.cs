/*
 * Edits a welcome message of up to MaxLines lines in a local array, and writes it to the farm only
 * when the panel is left. Start copies the farm's current lines into that array. Each rebuild
 * shows one button per slot, with the line text or a localized "Empty". Clicking a slot pushes
 * EditWelcomeMessageTextDialog, which sends its choice back through SetLine. ActionClear empties
 * the selected slot and rebuilds, and ActionBack wraps the array in a new WelcomeMessage for
 * SetWelcomeMessage.
 */
using System;
using System.Collections;
using Config;
using Logic.Mode;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


internal class EditWelcomeMessageScreen : MilkPanel
{
    private const int MaxLines = 4;

    public GameObject ButtonPrefab;

    private Transform buttonRoot;

    private int lastSelectIndex = 0;


    /// <summary>
    /// Always MaxLines long. A null slot means an empty line and is passed on as null in
    /// ActionBack.
    /// </summary>
    private WelcomeMessage.WelcomeMessageLineData[] lines =
        new WelcomeMessage.WelcomeMessageLineData[MaxLines];

    /// <summary>
    /// Set by the selection notifier and read by ActionClear to pick the slot to empty.
    /// </summary>
    private int selectedLine = 0;

    public override void Awake()
    {
        base.Awake();
        buttonRoot = Lorrevia.Utils.SceneUtils.GetChild(this.gameObject, "Content", false, false).transform;
    }

    public override void Start()
    {
        // Example: a farm with 6 lines keeps the first 4; with 2 lines, slots 2 and 3 are set to
        // null.
        var lineCount = Math.Min(MaxLines,
            StageScript.Instance.FarmData.WelcomeMessage.Lines.Count);
        for (var i = 0; i < lineCount; i++)
        {
            lines[i] = StageScript.Instance.FarmData.WelcomeMessage.Lines[i];
        }

        for (var i = lineCount; i < MaxLines; i++)
        {
            lines[i] = null;
        }

        // lines is filled before base.Start runs.
        base.Start();
    }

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
        yield return null;
        Lorrevia.Utils.SceneUtils.DestroyChildren(buttonRoot.gameObject, false, false);
        yield return null;

        if (StageScript.Instance != null)
        {
            selectIndex = Mathf.Clamp(selectIndex, 0, lines.Length);

            int count = 0;
            // Every slot gets a button, null ones included, so a child's index equals its line
            // index.
            for (int i = 0; i < lines.Length; i++)
            {
                WelcomeMessage.WelcomeMessageLineData line = lines[i];
                setButton(i, line);
                count++;
            }

            // Clamp keeps a negative stored index at 0 before the child is looked up.
            EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

            Button[] buttons = new Button[buttonRoot.childCount];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
            }
        }
    }

    private void setButton(int index, WelcomeMessage.WelcomeMessageLineData lineData)
    {
        GameObject obj = Instantiate(ButtonPrefab, buttonRoot);

        TextMeshProUGUI pageText;

        GameObject nameObject = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(obj, "Name");
        pageText = nameObject.GetComponentInChildren<TextMeshProUGUI>();

        if (lineData != null)
        {
            pageText.text = lineData.GetText();
        }
        else
        {
            pageText.text = Localization.Get("Empty");
        }

        Button button = obj.GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            openLine(index);
        });

        UISelectionNotifier sel = obj.AddComponent<UISelectionNotifier>();
        sel.OnSelection += () =>
        {
            lastSelectIndex = index;
            selectLine(index);
        };
    }

    private void selectLine(int index)
    {
        selectedLine = index;
    }

    private void openLine(int index)
    {
        GameObject worldMapGo = PanelManager.Instance.Push("UI/Game/EditWelcomeMessageTextDialog");
        EditWelcomeMessageTextDialog welcomeMessageLineMenu = worldMapGo.GetComponent<EditWelcomeMessageTextDialog>();
        // The dialog receives this screen and the slot index, so it can call SetLine back on it.
        welcomeMessageLineMenu.SetIndex(this, index);
    }

    public void SetLine(int lineIndex, WelcomeMessageManager.LineDefinition lineDefinition)
    {
        // Replaces only the local copy; the farm sees the change in ActionBack.
        lines[lineIndex] = new WelcomeMessage.WelcomeMessageLineData(lineDefinition);
    }

    public void ActionClear()
    {
        // The range check guards the array. Clearing then restarts the rebuild so the slot shows
        // "Empty".
        if (selectedLine >= 0 && selectedLine < lines.Length)
        {
            lines[selectedLine] = null;
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    public override void ActionBack()
    {
        StageScript.Instance.FarmData.SetWelcomeMessage(new WelcomeMessage(lines));
        base.ActionBack();
    }
}
