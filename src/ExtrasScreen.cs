/*
 * Panel that adds nothing beyond the base MilkPanel start-up.
 */
using Lorrevia;
using Lorrevia.Game;
using UnityEngine;

public class ExtrasScreen : MilkPanel
{
    public override void Awake()
    {
        base.Awake();

        
    }
}
