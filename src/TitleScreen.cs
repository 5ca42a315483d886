/*
 * Declares a MilkPanel screen that adds only an empty constructor.
 */
using Lorrevia;
using UnityEngine;

public class TitleScreen : MilkPanel
{
    public TitleScreen()
    {
    }
}
