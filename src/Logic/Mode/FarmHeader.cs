using System;
using Logic.Farm;

namespace Logic.Mode
{
    /// <summary>
    /// What a farm list needs to know of a farm without loading it: level and money, the farmhand
    /// look, and how to load the farm itself.
    /// </summary>
    public abstract class FarmHeader
    {
        protected uint level = 1;

        protected FarmMoney money;

        public uint Level => level;

        public FarmMoney Money => money;

        public abstract FarmhandSelection FarmhandSelection { get; }

        public abstract FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded);
    }
}
