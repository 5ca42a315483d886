using Lorrevia.Utils;

namespace UI.Game
{
    /// <summary>
    /// The pause panel a local player opens on the farm: back to the game, or leave the farm for
    /// the main menu.
    /// </summary>
    public class PauseScreen : MilkPanel
    {
        public override void ActionBack()
        {
            // The player is released once the panel is gone, so the closing press does not act.
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => StageScript.Instance.Resume()));
            base.ActionBack();
        }

        public void ActionExitFarm()
        {
            PanelManager.Instance.ShowDialog(Localization.Get("ExitFarmTitle"), Localization.Get("ExitFarmConfirm"), false, exit =>
            {
                if (exit)
                {
                    StageScript.Instance.ExitGame();
                }
            });
        }
    }
}
