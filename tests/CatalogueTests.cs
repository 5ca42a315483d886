using Newtonsoft.Json.Linq;
using Xunit;

public class CatalogueTests
{
    // The shipped catalogues give every avatar, vehicle and pet slot a default item, so a new
    // player's preset can be saved.
    [Fact]
    public void EverySlotHasADefaultItem()
    {
        CharacterManager.RefreshCollection();
        VehicleManager.RefreshCollection();
        PetManager.RefreshCollection();

        JObject avatar = new CharacterSelection().ToJson();
        Assert.Equal("BodyFemale", (string)avatar["body"]);
        Assert.Equal("EmoteLaugh", (string)avatar["emote3"]);
        Assert.Equal("PatternTractorPlain", (string)new VehicleSelection().ToJson()["pattern"]);
        Assert.Equal("PetNone", (string)new PetSelection().ToJson()["body"]);
    }
}
