using System.Collections.Generic;
using UnityEngine;

namespace Logic.Farm
{
    /// <summary>
    /// A farm action done at a place: the experience and money earned, and the resources gained
    /// (or spent, with decreaseResources).
    /// </summary>
    public delegate void ActionPerformedHandler(Vector3 worldPosition, uint xp, FarmMoney money, List<FarmResource> resources, bool decreaseResources);
}
