/*
 * Customization hub panel. It removes the pet button when no non-default pet is unlocked, and when
 * more than one preset exists it shows a selector that switches the main preset.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomizeScreen : MilkPanel
{
    [Header("Customize Properties")] public string PresetSelectorTag = "PresetSelector";
    
    private MilkUISelector presetSelector;

    public override void Awake()
    {
        base.Awake();

        presetSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, PresetSelectorTag);
        
        // Found before the unlock check because it is destroyed only if no pet qualifies.
        var objPetButton = SceneUtils.GetChildWithSuffix(gameObject, "Pet", true);
        
        if (FarmManager.Instance != null)
        {
            bool someoneUnlocked = false;
            // Hay mascotas desbloqueadas?
            foreach (var item in PetManager.GetItemEnum(PetCustomizationCategory.Pet))
            {
                // Default pets do not count, so the pet button survives only if some other pet is
                // unlocked.
                if (item.IsDefault)
                {
                    continue;
                }

                var state = FarmManager.Instance.IsUnlocked(item, null);
                if (state == UnlockState.Unlocked)
                {
                    someoneUnlocked = true;
                }
            }

            if (!someoneUnlocked)
            {
                Destroy(objPetButton);
            }
        }
        

    }
    
    protected override void OnInteractable(bool value)
    {
        base.OnInteractable(value);
        if (!value) return;
            
        // With a single preset there is nothing to switch to, so the selector is hidden.
        if (FarmManager.Instance.PresetList.Count > 1)
        {
            presetSelector.gameObject.SetActive(true);
            presetSelector.Options.Clear();

            for (var i = 0; i < FarmManager.Instance.PresetList.Count; i++)
            {
                var charPreset = FarmManager.Instance.PresetList[i];
                presetSelector.Options.Add(charPreset.Name);
            }
                        
            // Options are refilled each time the panel becomes interactable, so renamed or added
            // presets appear. The value is set after Refresh so that it points at the equipped
            // preset.
            presetSelector.Refresh();
            presetSelector.Value = FarmManager.Instance.MainPresetIndex;
        }
        else
        {
            presetSelector.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selector positions follow preset list order, so the chosen value indexes the list directly.
    /// </summary>
    public void ActionChangePreset()
    {
        FarmManager.Instance.SetMainPreset(FarmManager.Instance.PresetList[presetSelector.Value]);
    }
}
