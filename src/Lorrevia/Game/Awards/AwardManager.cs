namespace Lorrevia.Game.Awards
{
    /// <summary>
    /// The platform's achievements; PlatformInterface.InitAwardManager sets Instance.
    /// </summary>
    public abstract class AwardManager
    {
        public static AwardManager Instance { get; protected set; }

        public abstract void UnlockAward(PlayerIndex player, string awardId);

        /// <summary>
        /// Sends unlocked awards to the platform's store, where it keeps them apart.
        /// </summary>
        public virtual void Save()
        {
        }
    }
}
