using UnityEngine.Networking;

namespace Lorrevia.Game.Network
{
    /// <summary>
    /// A networked object that belongs to a player's slot.
    /// </summary>
    public class MilkNetworkBehaviour : NetworkBehaviour
    {
        /// <summary>
        /// Called on the host before the object spawns, with the owner's slot.
        /// </summary>
        public virtual void OnSetOwner(byte slot)
        {
        }
    }
}
