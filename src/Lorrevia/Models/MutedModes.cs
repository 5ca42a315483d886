namespace Lorrevia.Models
{
    /// <summary>
    /// The mute levels from which a player's chat is hidden: NoText hides typed chat, NoChat also
    /// hides quick chat.
    /// </summary>
    public static class MutedModes
    {
        public const MilkNetworkPlayerBehaviour.MuteLevels NoText = MilkNetworkPlayerBehaviour.MuteLevels.MuteTextAndVoice;
        public const MilkNetworkPlayerBehaviour.MuteLevels NoChat = MilkNetworkPlayerBehaviour.MuteLevels.MuteEverything;
    }
}
