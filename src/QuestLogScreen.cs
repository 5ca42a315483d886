using System;
using Logic.Events;

/// <summary>
/// The farm's quest log panel; tells who opened it when it closes.
/// </summary>
public class QuestLogScreen : MilkPanel
{
    public event Action OnBack;

    public override void ActionBack()
    {
        OnBack?.Invoke();
        base.ActionBack();
    }

    public static string GetEventTitle(EventProgress evt)
    {
        return Localization.Get(evt.Event.name);
    }
}
