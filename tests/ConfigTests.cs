/*
 * Checks that a sound config section writes its three volumes into a Config element and reads them
 * back, and that reading falls back to the constructor's three values when the section or a value
 * is absent or unreadable.
 */
using System.Xml.Linq;
using Lorrevia.GameUtils.Config;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void SectionRoundTripsThroughXml()
    {
        var saved = new SoundConfigSection(1f, 1f, 1f) { SoundVolume = 0.25f, MusicVolume = 0.5f, MenuVolume = 0.75f };
        var root = new XElement("Config");
        saved.ToXml(root);

        var loaded = new SoundConfigSection(1f, 1f, 1f);
        // Parsing the written text, rather than reusing root, checks the XML as serialized and not
        // only the live element tree.
        loaded.FromXml(XElement.Parse(root.ToString()));

        Assert.Equal(0.25f, loaded.SoundVolume);
        Assert.Equal(0.5f, loaded.MusicVolume);
        Assert.Equal(0.75f, loaded.MenuVolume);
    }

    [Fact]
    public void MissingSectionResetsToDefaultsAndBadValueKeepsDefault()
    {
        var section = new SoundConfigSection(0.3f, 0.6f, 0.9f) { SoundVolume = 0.1f };
        // An empty Config has no Sound child, so the earlier 0.1 gives way to the constructor's
        // 0.3.
        section.FromXml(new XElement("Config"));
        Assert.Equal(0.3f, section.SoundVolume);

        // "loud" is not a number, so Sound keeps 0.3; Music reads 0.2, and with no Menu element
        // MenuVolume keeps 0.9.
        section.FromXml(XElement.Parse("<Config><Sound><Sound>loud</Sound><Music>0.2</Music></Sound></Config>"));
        Assert.Equal(0.3f, section.SoundVolume);
        Assert.Equal(0.2f, section.MusicVolume);
        Assert.Equal(0.9f, section.MenuVolume);
    }
}
