/*
 * Holds one character's look: body features plus one item per slot (body, head, hair, glasses,
 * optional earrings, backpack) and four emotes. Selections are built with defaults, copied with
 * Assign, edited through the head-decoration and body-type methods, and moved through three
 * formats: XML and JSON keyed by item FullId, and a binary network stream keyed by FullIdHash.
 * FromXml, FromJson and Read all end in the private constructor, whose checkNull fills empty slots
 * with defaults. File loads and ToXml/ToJson also swap items the FarmManager reports as not
 * unlocked, while network reads skip that check. checkNull never refills Earrings.
 */
using System.Xml.Linq;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class CharacterSelection
{
	public CharacterFeatures Features;

	public CharacterBodyDefinition Body;

	public CharacterHeadDefinition Head;

	public CharacterHairDefinition Hair;

	public CharacterHeadDecoDefinition Glasses;

	/// <summary>
	/// Optional slot: checkNull leaves it alone, and the serializers omit it when null.
	/// </summary>
	public CharacterHeadDecoDefinition Earrings;

	public CharacterBackpackDefinition Backpack;

	/// <summary>
	/// Every constructor and loader gives this four entries; slot i falls back to
	/// CharacterManager.GetDefaultEmote(i), and the serializers write one entry per element.
	/// </summary>
	public CharacterEmoteDefinition[] EmoteList;

	/// <summary>
	/// Starts as a Female character with that body type's default body, head and hair. Glasses and
	/// backpack defaults are requested for BodyTypes.Male regardless, earrings stay empty, and each
	/// of the four emotes takes its per-index default.
	/// </summary>
	public CharacterSelection()
	{
		Features = new CharacterFeatures();
		Features.BodyType = BodyTypes.Female;
		EmoteList = new CharacterEmoteDefinition[4];
		Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
		Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
		Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);
		Glasses = CharacterManager.GetDefaultItem<CharacterHeadDecoDefinition>(AvatarCustomizationCategory.Glasses, BodyTypes.Male);
		Earrings = null;
		Backpack = CharacterManager.GetDefaultItem<CharacterBackpackDefinition>(AvatarCustomizationCategory.Backpack, BodyTypes.Male);
		for (int i = 0; i < EmoteList.Length; i++)
		{
			EmoteList[i] = CharacterManager.GetDefaultEmote(i);
		}
	}

	/// <summary>
	/// EmoteList is still null at this point, so Assign allocates four slots before copying.
	/// </summary>
	public CharacterSelection(CharacterSelection otherSelection)
	{
		Assign(otherSelection);
	}

	/// <summary>
	/// Shared target of FromXml, FromJson and Read. A null emote array, or one whose length is not
	/// 4, is ignored, which leaves EmoteList null so checkNull builds four defaults. isOnline true
	/// (from Read) turns off the unlock check, so received items are kept whenever they resolved;
	/// file loads replace locked items with defaults.
	/// </summary>
	private CharacterSelection(CharacterFeatures features, CharacterBodyDefinition body, CharacterHeadDefinition head, CharacterHairDefinition hair, CharacterHeadDecoDefinition glasses, CharacterHeadDecoDefinition earrings, CharacterBackpackDefinition backpack, CharacterEmoteDefinition[] emotes, bool isOnline = false)
	{
		Features = features;
		Body = body;
		Head = head;
		Hair = hair;
		Glasses = glasses;
		Earrings = earrings;
		Backpack = backpack;
		if (emotes != null && emotes.Length == 4)
		{
			EmoteList = emotes;
		}
		checkNull(!isOnline);
	}

	/// <summary>
	/// Any deco type other than Earrings, including Glasses, reads the Glasses slot.
	/// </summary>
	public CharacterHeadDecoDefinition GetHeadDeco(CharacterHeadDecoTypes decoType)
	{
		switch (decoType)
		{
		case CharacterHeadDecoTypes.Earrings:
			return Earrings;
		case CharacterHeadDecoTypes.Glasses:
		default:
			return Glasses;
		}
	}

	/// <summary>
	/// Routes the item to the slot named by its own DecoType and returns what that slot held, so
	/// the caller can take back the replaced item. A null item, or one whose DecoType is neither
	/// value, changes nothing and returns null.
	/// </summary>
	public CharacterHeadDecoDefinition SetHeadDeco(CharacterHeadDecoDefinition headDeco)
	{
		CharacterHeadDecoDefinition result = null;
		if (headDeco != null)
		{
			switch (headDeco.DecoType)
			{
			case CharacterHeadDecoTypes.Earrings:
				result = Earrings;
				Earrings = headDeco;
				break;
			case CharacterHeadDecoTypes.Glasses:
				result = Glasses;
				Glasses = headDeco;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Empties one slot and returns its old item; other types return null. A cleared Glasses slot
	/// is refilled with a default the next time checkNull runs (ToXml, ToJson, Assign), while
	/// cleared Earrings stay empty.
	/// </summary>
	public CharacterHeadDecoDefinition ClearHeadDeco(CharacterHeadDecoTypes decoType)
	{
		CharacterHeadDecoDefinition result = null;
		switch (decoType)
		{
		case CharacterHeadDecoTypes.Glasses:
			result = Glasses;
			Glasses = null;
			break;
		case CharacterHeadDecoTypes.Earrings:
			result = Earrings;
			Earrings = null;
			break;
		}
		return result;
	}

	/// <summary>
	/// Fills each required slot that is null with a default. When checkUnlocks is true and a
	/// FarmManager instance exists, it also replaces items whose IsUnlocked result is anything but
	/// Unlocked. Body, head and hair defaults follow Features.BodyType; glasses and backpack
	/// defaults use BodyTypes.Male. The serializers run this first so their FullId reads do not
	/// meet null slots.
	/// </summary>
	private void checkNull(bool checkUnlocks)
	{
		bool flag = checkUnlocks && Logic.Mode.FarmManager.HasInstance;
		if (Body == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(Body) != UnlockState.Unlocked))
		{
			Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
		}
		if (Head == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(Head) != UnlockState.Unlocked))
		{
			Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
		}
		if (Hair == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(Hair) != UnlockState.Unlocked))
		{
			Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);
		}
		if (Glasses == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(Glasses) != UnlockState.Unlocked))
		{
			Glasses = CharacterManager.GetDefaultItem<CharacterHeadDecoDefinition>(AvatarCustomizationCategory.Glasses, BodyTypes.Male);
		}
		if (Backpack == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(Backpack) != UnlockState.Unlocked))
		{
			Backpack = CharacterManager.GetDefaultItem<CharacterBackpackDefinition>(AvatarCustomizationCategory.Backpack, BodyTypes.Male);
		}
		if (EmoteList == null)
		{
			EmoteList = new CharacterEmoteDefinition[4];
		}
		for (int i = 0; i < EmoteList.Length; i++)
		{
			if (EmoteList[i] == null || (flag && Logic.Mode.FarmManager.Instance.IsUnlocked(EmoteList[i]) != UnlockState.Unlocked))
			{
				EmoteList[i] = CharacterManager.GetDefaultEmote(i);
			}
		}
	}

	/// <summary>
	/// Body, head and hair are reset to the new type's defaults. Glasses are swapped for the new
	/// type's default, and earrings cleared, only when the item requires a body type that no longer
	/// matches. Backpack and emotes are kept. Setting the current type does nothing, so custom
	/// choices survive.
	/// </summary>
	public void SetBodyType(BodyTypes bodyType)
	{
		if (Features.BodyType != bodyType)
		{
			Features.BodyType = bodyType;
			Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, Features.BodyType);
			Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, Features.BodyType);
			Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, Features.BodyType);
			if (Glasses != null && Glasses.RequiresBodyType && Glasses.BodyType != bodyType)
			{
				Glasses = CharacterManager.GetDefaultItem<CharacterHeadDecoDefinition>(AvatarCustomizationCategory.Glasses, Features.BodyType);
			}
			if (Earrings != null && Earrings.RequiresBodyType && Earrings.BodyType != bodyType)
			{
				Earrings = null;
			}
		}
	}

	public void Assign(CharacterSelection selection)
	{
		// Features is copied, not shared, so later edits here do not change the source selection.
		Features = new CharacterFeatures(selection.Features);
		Body = selection.Body;
		Head = selection.Head;
		Hair = selection.Hair;
		Glasses = selection.Glasses;
		Earrings = selection.Earrings;
		Backpack = selection.Backpack;
		// Copies emote references element by element up to the shorter array, keeping this array's
		// length; with a null source list the existing emotes stay.
		if (EmoteList == null)
		{
			EmoteList = new CharacterEmoteDefinition[4];
		}
		if (selection.EmoteList != null)
		{
			for (int i = 0; i < EmoteList.Length && i < selection.EmoteList.Length; i++)
			{
				EmoteList[i] = selection.EmoteList[i];
			}
		}
		// Passing false means copying only fills empty slots and never drops an item because of
		// its lock state.
		checkNull(false);
	}

	public void ToXml(XElement xe)
	{
		// The unlock check runs first, so saving can itself change this selection by swapping
		// locked items for defaults.
		checkNull(true);
		XDocHelper.SetEnumAttribute(xe, "bodyType", Features.BodyType);
		XDocHelper.SetIntAttribute(xe, "skinColor", Features.SkinColor);
		XDocHelper.SetIntAttribute(xe, "hairColor", Features.HairColor);
		XDocHelper.SetIntAttribute(xe, "eyeColor", Features.EyeColor);
		XDocHelper.SetFloatAttribute(xe, "scale", Features.Scale);
		XDocHelper.SetAttribute(xe, "body", Body.FullId);
		XDocHelper.SetAttribute(xe, "head", Head.FullId);
		XDocHelper.SetAttribute(xe, "hair", Hair.FullId);
		XDocHelper.SetAttribute(xe, "glasses", Glasses.FullId);
		if (Earrings != null)
		{
			XDocHelper.SetAttribute(xe, "earrings", Earrings.FullId);
		}
		XDocHelper.SetAttribute(xe, "backpack", Backpack.FullId);
		// The attribute names emote0 to emote3 are the keys FromXml reads back.
		for (int i = 0; i < EmoteList.Length; i++)
		{
			XDocHelper.SetAttribute(xe, "emote" + i, EmoteList[i].FullId);
		}
	}

	public JObject ToJson()
	{
		// Applies the same normalization as ToXml; the JSON keys match those FromJson reads.
		checkNull(true);
		JObject json = new JObject();
		JsonHelper.SetEnumAttribute(json, "bodyType", Features.BodyType);
		json.Add("skinColor", Features.SkinColor);
		json.Add("hairColor", Features.HairColor);
		json.Add("eyeColor", Features.EyeColor);
		JsonHelper.SetFloatAttribute(json, "scale", Features.Scale);
		json.Add("body", Body.FullId);
		json.Add("head", Head.FullId);
		json.Add("hair", Hair.FullId);
		json.Add("glasses", Glasses.FullId);
		if (Earrings != null)
		{
			json.Add("earrings", Earrings.FullId);
		}
		json.Add("backpack", Backpack.FullId);
		for (int i = 0; i < EmoteList.Length; i++)
		{
			json.Add("emote" + i, EmoteList[i].FullId);
		}
		return json;
	}

	/// <summary>
	/// Reads the features and looks up each item by FullId. The private constructor sets a default
	/// for any slot the lookup leaves null, and for any slot whose item is locked while a
	/// FarmManager exists.
	/// </summary>
	public static CharacterSelection FromXml(XElement xe)
	{
		CharacterFeatures features = new CharacterFeatures();
		features.BodyType = XDocHelper.ParseEnumAttribute<BodyTypes>(xe, "bodyType");
		features.SkinColor = XDocHelper.ParseIntAttribute(xe, "skinColor");
		features.HairColor = XDocHelper.ParseIntAttribute(xe, "hairColor");
		features.EyeColor = XDocHelper.ParseIntAttribute(xe, "eyeColor");
		features.Scale = XDocHelper.ParseFloatAttribute(xe, "scale");
		CharacterBodyDefinition body = CharacterManager.GetCharacterItem<CharacterBodyDefinition>(XDocHelper.GetAttribute(xe, "body"));
		CharacterHeadDefinition head = CharacterManager.GetCharacterItem<CharacterHeadDefinition>(XDocHelper.GetAttribute(xe, "head"));
		CharacterHairDefinition hair = CharacterManager.GetCharacterItem<CharacterHairDefinition>(XDocHelper.GetAttribute(xe, "hair"));
		CharacterHeadDecoDefinition glasses = CharacterManager.GetCharacterItem<CharacterHeadDecoDefinition>(XDocHelper.GetAttribute(xe, "glasses"));
		CharacterHeadDecoDefinition earrings = CharacterManager.GetCharacterItem<CharacterHeadDecoDefinition>(XDocHelper.GetAttribute(xe, "earrings"));
		// An earrings item found in the glasses attribute is moved to the earrings slot, and
		// glasses falls back to the default for the body type, taken from the features when body
		// is missing.
		if (glasses != null && glasses.DecoType == CharacterHeadDecoTypes.Earrings)
		{
			earrings = glasses;
			glasses = CharacterManager.GetDefaultItem<CharacterHeadDecoDefinition>(AvatarCustomizationCategory.Glasses, body != null ? body.BodyType : features.BodyType);
		}
		CharacterBackpackDefinition backpack = CharacterManager.GetCharacterItem<CharacterBackpackDefinition>(XDocHelper.GetAttribute(xe, "backpack"));
		CharacterEmoteDefinition[] emotes = new CharacterEmoteDefinition[4];
		for (int i = 0; i < emotes.Length; i++)
		{
			emotes[i] = CharacterManager.GetCharacterItem<CharacterEmoteDefinition>(XDocHelper.GetAttribute(xe, "emote" + i));
		}
		return new CharacterSelection(features, body, head, hair, glasses, earrings, backpack, emotes);
	}

	public static CharacterSelection FromJson(JObject json)
	{
		CharacterFeatures features = new CharacterFeatures();
		features.BodyType = JsonHelper.ParseEnumAttribute<BodyTypes>(json, "bodyType");
		features.SkinColor = JsonHelper.ParseIntAttribute(json, "skinColor");
		features.HairColor = JsonHelper.ParseIntAttribute(json, "hairColor");
		features.EyeColor = JsonHelper.ParseIntAttribute(json, "eyeColor");
		features.Scale = JsonHelper.ParseFloatAttribute(json, "scale");
		CharacterBodyDefinition body = CharacterManager.GetCharacterItem<CharacterBodyDefinition>(JsonHelper.GetAttribute(json, "body"));
		CharacterHeadDefinition head = CharacterManager.GetCharacterItem<CharacterHeadDefinition>(JsonHelper.GetAttribute(json, "head"));
		CharacterHairDefinition hair = CharacterManager.GetCharacterItem<CharacterHairDefinition>(JsonHelper.GetAttribute(json, "hair"));
		CharacterHeadDecoDefinition glasses = CharacterManager.GetCharacterItem<CharacterHeadDecoDefinition>(JsonHelper.GetAttribute(json, "glasses"));
		CharacterHeadDecoDefinition earrings = CharacterManager.GetCharacterItem<CharacterHeadDecoDefinition>(JsonHelper.GetAttribute(json, "earrings"));
		// Applies the same slot correction as FromXml, so an earrings id saved under the glasses
		// key loads the same way from either format.
		if (glasses != null && glasses.DecoType == CharacterHeadDecoTypes.Earrings)
		{
			earrings = glasses;
			glasses = CharacterManager.GetDefaultItem<CharacterHeadDecoDefinition>(AvatarCustomizationCategory.Glasses, body != null ? body.BodyType : features.BodyType);
		}
		CharacterBackpackDefinition backpack = CharacterManager.GetCharacterItem<CharacterBackpackDefinition>(JsonHelper.GetAttribute(json, "backpack"));
		CharacterEmoteDefinition[] emotes = new CharacterEmoteDefinition[4];
		for (int i = 0; i < emotes.Length; i++)
		{
			emotes[i] = CharacterManager.GetCharacterItem<CharacterEmoteDefinition>(JsonHelper.GetAttribute(json, "emote" + i));
		}
		return new CharacterSelection(features, body, head, hair, glasses, earrings, backpack, emotes);
	}

	/// <summary>
	/// Writes fields in the exact order Read consumes them: body type as one byte, three colors,
	/// scale, then item hashes. Earrings is preceded by a presence flag, and its hash is written
	/// only when set. No checkNull runs here, so every slot except Earrings must already be
	/// non-null.
	/// </summary>
	public void Write(NetworkWriter writer)
	{
		writer.Write((byte)Features.BodyType);
		writer.Write(Features.SkinColor);
		writer.Write(Features.HairColor);
		writer.Write(Features.EyeColor);
		writer.Write(Features.Scale);
		writer.Write(Body.FullIdHash);
		writer.Write(Head.FullIdHash);
		writer.Write(Hair.FullIdHash);
		writer.Write(Glasses.FullIdHash);
		writer.Write(Earrings != null);
		if (Earrings != null)
		{
			writer.Write(Earrings.FullIdHash);
		}
		writer.Write(Backpack.FullIdHash);
		for (int i = 0; i < EmoteList.Length; i++)
		{
			writer.Write(EmoteList[i].FullIdHash);
		}
	}

	/// <summary>
	/// Must mirror Write field for field, because one mismatch shifts every later read. Passing
	/// true to the constructor keeps received items without the unlock check.
	/// </summary>
	public static CharacterSelection Read(NetworkReader reader)
	{
		CharacterFeatures features = new CharacterFeatures();
		features.BodyType = (BodyTypes)reader.ReadByte();
		features.SkinColor = reader.ReadInt32();
		features.HairColor = reader.ReadInt32();
		features.EyeColor = reader.ReadInt32();
		features.Scale = reader.ReadSingle();
		CharacterBodyDefinition body = CharacterManager.GetCharacterItemByHash<CharacterBodyDefinition>(reader.ReadInt32());
		CharacterHeadDefinition head = CharacterManager.GetCharacterItemByHash<CharacterHeadDefinition>(reader.ReadInt32());
		CharacterHairDefinition hair = CharacterManager.GetCharacterItemByHash<CharacterHairDefinition>(reader.ReadInt32());
		CharacterHeadDecoDefinition glasses = CharacterManager.GetCharacterItemByHash<CharacterHeadDecoDefinition>(reader.ReadInt32());
		CharacterHeadDecoDefinition earrings = null;
		// Reads an earrings hash only when the flag Write sent says one follows.
		if (reader.ReadBoolean())
		{
			earrings = CharacterManager.GetCharacterItemByHash<CharacterHeadDecoDefinition>(reader.ReadInt32());
		}
		CharacterBackpackDefinition backpack = CharacterManager.GetCharacterItemByHash<CharacterBackpackDefinition>(reader.ReadInt32());
		CharacterEmoteDefinition[] emotes = new CharacterEmoteDefinition[4];
		for (int i = 0; i < emotes.Length; i++)
		{
			emotes[i] = CharacterManager.GetCharacterItemByHash<CharacterEmoteDefinition>(reader.ReadInt32());
		}
		return new CharacterSelection(features, body, head, hair, glasses, earrings, backpack, emotes, true);
	}
}
