/*
 * A settings panel that adds nothing to MilkPanel beyond calling its Awake.
 */
using UnityEngine;
using static Lorrevia.Utils.SceneUtils;

public class SettingsScreen : MilkPanel
{
    public override void Awake()
    {
        base.Awake();
    }
}
