using System;
using System.Collections;
using Lorrevia.Game.Tasks;
using Lorrevia.Utils;

namespace Lorrevia.Game
{
    /// <summary>
    /// What a request for text input gives: shown (the callback follows), to be typed in the
    /// game's own panel, or failed.
    /// </summary>
    public enum InputResult
    {
        Success,
        UseManualInput,
        Error_PlatformIssue
    }

    public enum OnlineRestrictionNotifyResult
    {
        None,
        Show,
        MessageQueued
    }

    /// <summary>
    /// The sign-in platform: its gamers, clock and overlays. The platform's Init sets Instance.
    /// </summary>
    public abstract class PlatformInterface
    {
        public delegate void TextInputResult(bool confirm, PlayerIndex player, string text);

        public static PlatformInterface Instance { get; protected set; }

        /// <summary>
        /// Raised when a local player signs out of the platform.
        /// </summary>
        public event Action<PlayerIndex, ISignedInGamer> SignedOut;

        public DateTime CurrentTime
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// True while the platform's overlay covers the game.
        /// </summary>
        public virtual bool IsGuideVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Null when no gamer is signed in at that index.
        /// </summary>
        public abstract ISignedInGamer GetGamer(PlayerIndex player);

        /// <summary>
        /// Rebuilds a gamer from WriteGamer's text; the callback fires if details arrive later.
        /// </summary>
        public abstract IGamer ReadGamer(PlayerIndex player, string data, Action<IGamer> detailsRead = null);

        public abstract string WriteGamer(IGamer gamer);

        public abstract void InitStatManager();

        public abstract void InitAwardManager();

        public virtual void InitDLCManager()
        {
        }

        /// <summary>
        /// Runs the finished storage tasks' callbacks; call once a frame.
        /// </summary>
        public virtual void Update()
        {
            TaskManager.Instance.Update();
        }

        public virtual void Dispose()
        {
        }

        public virtual void SetPresence(PlayerIndex player, string presence)
        {
        }

        public virtual void ShowGamerCard(PlayerIndex player, IGamer gamer)
        {
        }

        /// <summary>
        /// Show: the game shows its own message. None: the gamer is not restricted.
        /// </summary>
        public virtual OnlineRestrictionNotifyResult ShowOnlineRestrictionMessage(PlayerIndex player, bool useUGC)
        {
            ISignedInGamer gamer = GetGamer(player);
            bool restricted = gamer == null || !gamer.AllowOnlineSessions || (useUGC && !gamer.AllowUGC);
            return restricted ? OnlineRestrictionNotifyResult.Show : OnlineRestrictionNotifyResult.None;
        }

        public virtual IEnumerator ShowOnlineRestrictionCoroutine(PlayerIndex player, bool useUGC, Future<OnlineRestrictionNotifyResult> result)
        {
            result.Value = ShowOnlineRestrictionMessage(player, useUGC);
            yield break;
        }

        /// <summary>
        /// Asks the player for a text; the callback gets it when the dialog closes. Without a
        /// keyboard of the platform's own, the game's text panel asks.
        /// </summary>
        public virtual InputResult ShowTextInput(PlayerIndex player, string title, string description, string defaultText, TextInputResult callback, uint maxLength)
        {
            if (PanelManager.Instance == null)
            {
                return InputResult.Error_PlatformIssue;
            }

            PanelManager.Instance.ShowTextInput(title, description, defaultText, callback);
            return InputResult.Success;
        }
    }
}
