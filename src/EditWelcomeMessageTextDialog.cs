/*
 * Offers every predefined welcome message line as a button showing its default text. The opening
 * screen must call SetIndex before a choice is made, since selectText writes the chosen line into
 * that screen at lineIndex. Choosing a line pops this panel and raises OnDialogClose; leaving with
 * back raises it too.
 */
using System;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class EditWelcomeMessageTextDialog : MilkPanel
{
    public GameObject ButtonPrefab;

    private Transform buttonRoot;

    private UICenterOnSelected centerOnSelectedRef;

    private EditWelcomeMessageScreen screen;

    private int lineIndex;
    public event Action OnDialogClose;


    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();

        buttonRoot = Lorrevia.Utils.SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false)
            .transform;
    }

    public override void Start()
    {
        base.Start();
        updateButtons();
    }

    public void SetIndex(EditWelcomeMessageScreen screen, int index)
    {
        this.screen = screen;
        lineIndex = index;
    }

    private void updateButtons()
    {
        // The buttons are built synchronously in Start, one per predefined line, in manager order.
        for (int i = 0; i < WelcomeMessageManager.LinesCount; i++)
        {
            setButton(i);
        }

        Button[] buttons = new Button[buttonRoot.childCount];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
        }

        // The first button gets the initial selection, so at least one predefined line is
        // expected.
        buttons[0].Select();
        centerOnSelectedRef.SetWidgets(buttons);
    }

    private void setButton(int index)
    {
        GameObject obj = Instantiate(ButtonPrefab, buttonRoot);

        TextMeshProUGUI pageText;

        GameObject nameObject = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(obj, "Name");
        pageText = nameObject.GetComponentInChildren<TextMeshProUGUI>();

        pageText.text = WelcomeMessageManager.GetLine(index).GetDefaultText();

        Button button = obj.GetComponent<Button>();
        button.onClick.AddListener(() => { selectText(index); });
    }

    private void selectText(int index)
    {
        var selectedLine = WelcomeMessageManager.GetLine(index);

        // Lines that take a parameter only log a warning and are then stored like any other line.
        if (selectedLine.ParameterType != WelcomeMessageManager.LineDefinition.LineParameters.None)
        {
            Debug.LogWarning("Line parameters not implemented!");
        }

        // The line is stored on the screen before this panel is popped.
        screen.SetLine(lineIndex, selectedLine);
        PanelManager.Instance.Pop();

        OnDialogClose?.Invoke();
    }

    public override void ActionBack()
    {
        // The base back handling runs before listeners hear of the close.
        base.ActionBack();
        OnDialogClose?.Invoke();
    }
}
