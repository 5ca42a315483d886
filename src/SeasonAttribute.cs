/// <summary>
/// Checkbox settings for seasons: 20-unit icons for spring, summer, fall and winter, with 0 and 5
/// passed as ignored values and 1 as the start index.
/// </summary>
public class SeasonAttribute : FlagEnumCheckboxAttribute
{
    private const string p = "Assets/Scripts/Helpers/Editor/EditorIcons/";

    public SeasonAttribute() : base(20f,
            new string[] {
                p + "spring_icon.png",
                p + "summer_icon.png",
                p + "fall_icon.png",
                p + "winter_icon.png"
            },
            new int[] { 0, 5 },
            1)
    {
    }
}
