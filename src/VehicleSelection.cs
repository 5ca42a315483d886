/*
 * Holds a vehicle choice of body, pattern, antenna and two colour indices. Missing parts are
 * filled with VehicleManager defaults, and the default pattern depends on the body, so changing
 * Body resets Pattern. checkNull replaces null parts and, when asked and a FarmManager exists,
 * also parts that are not unlocked. Saving writes FullId strings to JSON, and the network writes
 * FullIdHash ints in a fixed order that Read consumes the same way.
 */
using System.Xml.Linq;
using UnityEngine.Networking;
using Lorrevia.Utils;
using Logic.Mode;
using Newtonsoft.Json.Linq;

public class VehicleSelection
{
    protected VehicleBodyDefinition body;
    public VehiclePatternDefinition Pattern;
    public VehicleAntennaDefinition Antenna;

    public const int DefaultPrimaryColor = 6;
    public const int DefaultSecondaryColor = 2;
    public int PrimaryColor;
    public int SecondaryColor;
    
    public VehicleSelection()
    {
        // The body is picked first because the default pattern is chosen for that body.
        body = VehicleManager.GetDefaultItem<VehicleBodyDefinition>(VehicleCustomizationCategory.Body);
        Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern, body);
        Antenna = VehicleManager.GetDefaultItem<VehicleAntennaDefinition>(VehicleCustomizationCategory.Antenna);

        PrimaryColor = DefaultPrimaryColor;
        SecondaryColor = DefaultSecondaryColor;
    }
    
    public VehicleSelection(VehicleSelection otherSelection)
    {
        Assign( otherSelection );
    }

    public VehicleSelection(VehicleBodyDefinition bodyId, VehicleAntennaDefinition antennaId, VehiclePatternDefinition pattern, int primaryColor, int secondaryColor, bool isOnline = false)
    {
        body = bodyId;
        Antenna = antennaId;
        Pattern = pattern;
        PrimaryColor = primaryColor;
        SecondaryColor = secondaryColor;

        // Network-read selections pass isOnline true, so only null parts are replaced. XML and
        // JSON loads also replace locked parts.
        checkNull( !isOnline );
    }

    public VehicleBodyDefinition Body
    {
        get { return body; }
        set
        {
            // Setting the same body keeps the current pattern. A different body discards any
            // pattern and takes that body's default.
            if ( body == value )
                return;
            body = value;
            Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>( VehicleCustomizationCategory.Pattern, body );
        }
    }
    
    private void checkNull(bool checkUnlocks)
    {
        // Unlocks are checked only when asked for and when a FarmManager instance exists.
        // Otherwise only null parts are replaced.
        bool unlocksChecked = checkUnlocks && FarmManager.HasInstance;
        // The body is settled first so that a replacement pattern is chosen for the final body.
        if (body == null || (unlocksChecked && FarmManager.Instance.IsUnlocked(body) != Farm.ShopUnlockedStatus.Unlocked ))
            body = VehicleManager.GetDefaultItem<VehicleBodyDefinition>(VehicleCustomizationCategory.Body);
        if (Pattern == null || (unlocksChecked && FarmManager.Instance.IsUnlocked(Pattern) != Farm.ShopUnlockedStatus.Unlocked))
            Pattern = VehicleManager.GetDefaultItem<VehiclePatternDefinition>(VehicleCustomizationCategory.Pattern, body);
        if (Antenna == null || (unlocksChecked && FarmManager.Instance.IsUnlocked(Antenna) != Farm.ShopUnlockedStatus.Unlocked))
            Antenna = VehicleManager.GetDefaultItem<VehicleAntennaDefinition>(VehicleCustomizationCategory.Antenna);
    }
    
    public void Assign( VehicleSelection selection )
    {
        // Body goes through its setter, which resets Pattern, so Pattern must be copied after it.
        // The other order would lose the copied pattern.
        Body = selection.Body;
        Antenna = selection.Antenna;
        Pattern = selection.Pattern;

        PrimaryColor = selection.PrimaryColor;
        SecondaryColor = selection.SecondaryColor;

        // Only nulls are filled here, so locked parts copied from the other selection stay.
        checkNull(false);
    }

    public JObject ToJson()
    {
        // This replaces locked or missing parts on the instance itself before writing, so the
        // saved selection can differ from the one held before the call.
        checkNull(true);

        var result = new JObject();
        
        result.Add("body", Body.FullId);
        result.Add("antenna", Antenna.FullId);
        result.Add("pattern", Pattern.FullId);
        result.Add("color", PrimaryColor);
        result.Add("secondaryColor", SecondaryColor);
        
        return result;
    }

    public void Write(NetworkWriter writer)
    {
        // The order is body, antenna, pattern, primary colour, secondary colour, and Read must use
        // the same order. Unlike ToJson, this does not call checkNull first.
        writer.Write(Body.FullIdHash);
        writer.Write(Antenna.FullIdHash);
        writer.Write(Pattern.FullIdHash);
        writer.Write(PrimaryColor);
        writer.Write(SecondaryColor);
    }

    public static VehicleSelection Read( NetworkReader reader )
    {
        VehicleBodyDefinition bodyId = VehicleManager.GetVehicleItemByHash<VehicleBodyDefinition>(reader.ReadInt32());
        VehicleAntennaDefinition antenna = VehicleManager.GetVehicleItemByHash<VehicleAntennaDefinition>(reader.ReadInt32());
        VehiclePatternDefinition pattern = VehicleManager.GetVehicleItemByHash<VehiclePatternDefinition>(reader.ReadInt32());
        int primaryColor = reader.ReadInt32();
        int secondaryColor = reader.ReadInt32();

        return new VehicleSelection(bodyId, antenna, pattern, primaryColor, secondaryColor, true);
    }
    
    public static VehicleSelection FromXml(XElement xe)
    {
        VehicleBodyDefinition bodyId = VehicleManager.GetVehicleItem<VehicleBodyDefinition>(xe.GetAttribute("body"));
        VehicleAntennaDefinition antenna = VehicleManager.GetVehicleItem<VehicleAntennaDefinition>(xe.GetAttribute("antenna"));
        VehiclePatternDefinition pattern = VehicleManager.GetVehicleItem<VehiclePatternDefinition>(xe.GetAttribute("pattern"));
        int primaryColor = xe.ParseIntAttribute("color");
        int secondaryColor = xe.ParseIntAttribute("secondaryColor");

        return new VehicleSelection(bodyId, antenna, pattern, primaryColor, secondaryColor);
    }

    public static VehicleSelection FromJson(JObject json)
    {
        VehicleBodyDefinition bodyId = VehicleManager.GetVehicleItem<VehicleBodyDefinition>(json.GetAttribute("body", string.Empty));
        VehicleAntennaDefinition antenna = VehicleManager.GetVehicleItem<VehicleAntennaDefinition>(json.GetAttribute("antenna", string.Empty));
        VehiclePatternDefinition pattern = VehicleManager.GetVehicleItem<VehiclePatternDefinition>(json.GetAttribute("pattern", string.Empty));
        // Missing colours fall back to 0 here, not to DefaultPrimaryColor or
        // DefaultSecondaryColor.
        int primaryColor = json.ParseIntAttribute("color", 0);
        int secondaryColor = json.ParseIntAttribute("secondaryColor", 0);

        return new VehicleSelection(bodyId, antenna, pattern, primaryColor, secondaryColor);
    }
}
