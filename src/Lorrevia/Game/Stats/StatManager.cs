namespace Lorrevia.Game.Stats
{
    /// <summary>
    /// The platform's player stats; PlatformInterface.InitStatManager sets Instance.
    /// </summary>
    public abstract class StatManager
    {
        public static StatManager Instance { get; protected set; }

        public abstract int GetStatValue(PlayerIndex player, string statId);

        /// <summary>
        /// Sends changed stats to the platform's store, where it keeps them apart.
        /// </summary>
        public virtual void Save()
        {
        }
    }
}
