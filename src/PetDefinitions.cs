/*
 * Defines the pet customization items (body, collar, tag) and PetSelection, which holds a pet's
 * chosen items plus its colour values and scale. Each item caches its category-prefixed FullId and
 * hash in OnEnable. PetSelection saves to XML and JSON by FullId and to the network by FullIdHash,
 * and loads back through PetManager lookups. Each load goes through a constructor that runs
 * checkNull. checkNull puts PetManager defaults in place of null parts, and for XML and JSON it
 * also replaces parts whose FarmManager unlock result is not None.
 */
using System.Xml.Linq;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

[CreateAssetMenu(menuName = "Definitions/Pet/Body Definition")]
public class PetBodyDefinition : PetItemDefinition
{
    public PetBodyTypes BodyType;

    public override PetCustomizationCategory Category => PetCustomizationCategory.Pet;
}

[CreateAssetMenu(menuName = "Definitions/Pet/Collar Definition")]
public class PetCollarDefinition : PetItemDefinition
{
	public override PetCustomizationCategory Category => PetCustomizationCategory.Collar;
}



public abstract class PetItemDefinition : CustomizationItemDefinition
{
	/// <summary>
	/// cachedId holds the plain Id and cachedFullId holds the category name plus Id. FullId and
	/// FullIdHash are served from these rather than rebuilt on each call.
	/// </summary>
	private string cachedFullId;
	private string cachedId;
	private int cachedHash;

	public abstract PetCustomizationCategory Category { get; }

	public override string FullId { get { return cachedFullId; } }
	public string CachedId { get { return cachedId; } }
	public override int FullIdHash { get { return cachedHash; } }


	private void OnEnable()
	{
		// cache the id since we compute it often
		cachedId = Id;
		// A body, collar and tag that share an asset name still get different full ids and hashes.
		cachedFullId = Category.ToString() + Id;
		cachedHash = cachedFullId.GetHashCode();
	}
}


[CreateAssetMenu(menuName = "Definitions/Pet/Tag Definition")]
public class PetTagDefinition : PetItemDefinition
{
	public override PetCustomizationCategory Category => PetCustomizationCategory.Tag;
}


public class PetSelection
{
	public PetBodyDefinition Body;
	public PetCollarDefinition Collar;
	public PetTagDefinition Tag;

	public const int DefaultEyeColor = 0;
	public const int DefaultCollarColor = 1;
	public const int DefaultDetailColor = 4;
	public const float DefaultScale = 0.5f;

	public int EyeColor;
	public int CollarColor;
	public int DetailColor;
	public float Scale;

	/// <summary>
	/// Default constructor
	/// </summary>
	public PetSelection()
	{
		Body = PetManager.GetDefaultItem<PetBodyDefinition>( PetCustomizationCategory.Pet );
		Collar = PetManager.GetDefaultItem<PetCollarDefinition>( PetCustomizationCategory.Collar );
		Tag = PetManager.GetDefaultItem<PetTagDefinition>( PetCustomizationCategory.Tag );

		EyeColor = DefaultEyeColor;
		CollarColor = DefaultCollarColor;
		DetailColor = DefaultDetailColor;
		Scale = DefaultScale;
	}

	/// <summary>
	/// Safe copy constructor
	/// </summary>
	public PetSelection( PetSelection otherSelection )
	{
		Assign( otherSelection );
	}

	public PetSelection( PetBodyDefinition bodyId, PetCollarDefinition collarId, PetTagDefinition tagId, int eyeColor, int collarColor, int detailColor, float scale, bool isOnline = false )
	{
		Body = bodyId;
		Collar = collarId;
		Tag = tagId;

		EyeColor = eyeColor;
		CollarColor = collarColor;
		DetailColor = detailColor;
		Scale = scale;

		// Network reads pass isOnline true, so only null parts are replaced. XML and JSON loads
		// also replace parts whose IsUnlocked result is not None.
		checkNull( !isOnline );
	}

	/// <summary>
	/// Check the pet selection
	/// </summary>
	public bool IsValid => (Body != null) && (Body.BodyType != PetBodyTypes.None);


	/// <summary>
	/// Each part is reset on its own, so replacing one leaves the others untouched. Unlock checks
	/// run only when requested and when a FarmManager instance exists.
	/// </summary>
	private void checkNull( bool checkUnlocks )
	{
		bool canCheckUnlocks = checkUnlocks && Logic.Mode.FarmManager.HasInstance;
		// && binds tighter than ||, so a null part is always replaced. A set part is replaced only
		// when checks are on and IsUnlocked returns anything other than ShopUnlockMethod.None.
		if( Body==null || canCheckUnlocks && Logic.Mode.FarmManager.Instance.IsUnlocked( Body, null )!=ShopUnlockMethod.None )
		{
			Body = PetManager.GetDefaultItem<PetBodyDefinition>( PetCustomizationCategory.Pet );
		}
		if( Collar == null || canCheckUnlocks && Logic.Mode.FarmManager.Instance.IsUnlocked( Collar, null )!=ShopUnlockMethod.None )
		{
			Collar = PetManager.GetDefaultItem<PetCollarDefinition>( PetCustomizationCategory.Collar );
		}
		if( Tag == null || canCheckUnlocks && Logic.Mode.FarmManager.Instance.IsUnlocked( Tag, null )!=ShopUnlockMethod.None )
		{
			Tag = PetManager.GetDefaultItem<PetTagDefinition>( PetCustomizationCategory.Tag );
		}

	}

	/// <summary>
	/// Coping from other selection
	/// </summary>
	/// <param name="selection">The selection to copy</param>
	public void Assign( PetSelection selection )
	{
		Body = selection.Body;
		Collar = selection.Collar;
		Tag = selection.Tag;
		EyeColor = selection.EyeColor;
		CollarColor = selection.CollarColor;
		DetailColor = selection.DetailColor;
		Scale = selection.Scale;

		// All fields are copied first; then null parts are filled with defaults without consulting
		// unlocks.
		checkNull( false );
	}

	/// <summary>
	/// Store to xml
	///  <tt>(selection in xe)</tt>
	/// </summary>
	public void ToXml( XElement xe )
	{
		// checkNull runs with unlock checks first, so null parts, and parts whose unlock result is
		// not None, are saved as their defaults.
		checkNull( true );
		XDocHelper.SetAttribute( xe, "body", Body.FullId );
		XDocHelper.SetAttribute( xe, "collar", Collar.FullId );
		XDocHelper.SetAttribute( xe, "tag", Tag.FullId );
		XDocHelper.SetIntAttribute( xe, "eyeColor", EyeColor );
		XDocHelper.SetIntAttribute( xe, "collarColor", CollarColor );
		XDocHelper.SetIntAttribute( xe, "detailColor", DetailColor );
		XDocHelper.SetFloatAttribute( xe, "scale", Scale );
	}

	public JObject ToJson()
	{
		// Same normalisation as ToXml. The scale goes through JsonHelper, while the integer fields
		// are added directly.
		checkNull( true );
		JObject json = new JObject();
		json.Add( "body", Body.FullId );
		json.Add( "collar", Collar.FullId );
		json.Add( "tag", Tag.FullId );
		json.Add( "eyeColor", EyeColor );
		json.Add( "collarColor", CollarColor );
		json.Add( "detailColor", DetailColor );
		JsonHelper.SetFloatAttribute( json, "scale", Scale );

		return json;
	}

	/// <summary>
	/// Write a Selection to the network.
	/// </summary>
	public void Write( NetworkWriter writer )
	{
		Debug.Log( "Pet BodyHash: " + Body.FullIdHash );
		// The field order here must match Read exactly: three item hashes, then three int colours,
		// then the float scale. Items are sent by FullIdHash only.
		writer.Write( Body.FullIdHash );
		writer.Write( Collar.FullIdHash );
		writer.Write( Tag.FullIdHash );
		writer.Write( EyeColor );
		writer.Write( CollarColor );
		writer.Write( DetailColor );
		writer.Write( Scale );
	}

	/// <summary>
	/// Read a Selection from the network.
	/// </summary>
	public static PetSelection Read( NetworkReader reader )
	{
		// Each hash is resolved through PetManager for its own item type. The resulting selection
		// then has its null parts replaced by defaults.
		int bodyIdHash = reader.ReadInt32();
		Debug.Log( "Pet BodyHash: " + bodyIdHash );
		PetBodyDefinition body = PetManager.GetPetItemByHash<PetBodyDefinition>( bodyIdHash );
		PetCollarDefinition collarId = PetManager.GetPetItemByHash<PetCollarDefinition>( reader.ReadInt32() );
		PetTagDefinition tag = PetManager.GetPetItemByHash<PetTagDefinition>( reader.ReadInt32() );
		int eyeColor = reader.ReadInt32();
		int collarColor = reader.ReadInt32();
		int detailColor = reader.ReadInt32();
		float scale = reader.ReadSingle();
		return new PetSelection( body, collarId, tag, eyeColor, collarColor, detailColor, scale, true );
	}

	/// <summary>
	/// Loads from xml
	/// </summary>
	public static PetSelection FromXml( XElement xe )
	{
		// Attributes are read by the same names ToXml writes. Item ids are FullIds resolved by
		// PetManager.GetPetItem.
		PetBodyDefinition body = PetManager.GetPetItem<PetBodyDefinition>( XDocHelper.GetAttribute( xe, "body" ) );
		PetCollarDefinition collarId = PetManager.GetPetItem<PetCollarDefinition>( XDocHelper.GetAttribute( xe, "collar" ) );
		PetTagDefinition tag = PetManager.GetPetItem<PetTagDefinition>( XDocHelper.GetAttribute( xe, "tag" ) );
		int eyeColor = XDocHelper.ParseIntAttribute( xe, "eyeColor" );
		int collarColor = XDocHelper.ParseIntAttribute( xe, "collarColor" );
		int detailColor = XDocHelper.ParseIntAttribute( xe, "detailColor" );
		float scale = XDocHelper.ParseFloatAttribute( xe, "scale" );
		return new PetSelection( body, collarId, tag, eyeColor, collarColor, detailColor, scale );
	}

	public static PetSelection FromJson( JObject json )
	{
		// Missing ids are looked up as empty strings, and any null result is replaced by the
		// constructor's checkNull.
		PetBodyDefinition body = PetManager.GetPetItem<PetBodyDefinition>( JsonHelper.GetAttribute( json, "body", string.Empty ) );
		PetCollarDefinition collarId = PetManager.GetPetItem<PetCollarDefinition>( JsonHelper.GetAttribute( json, "collar", string.Empty ) );
		PetTagDefinition tag = PetManager.GetPetItem<PetTagDefinition>( JsonHelper.GetAttribute( json, "tag", string.Empty ) );
		int eyeColor = JsonHelper.ParseIntAttribute( json, "eyeColor", DefaultEyeColor );
		// Unlike eyeColor, a missing collarColor, detailColor or scale defaults to 0 here, not to
		// DefaultCollarColor, DefaultDetailColor or DefaultScale.
		int collarColor = JsonHelper.ParseIntAttribute( json, "collarColor", 0 );
		int detailColor = JsonHelper.ParseIntAttribute( json, "detailColor", 0 );
		float scale = JsonHelper.ParseFloatAttribute( json, "scale", 0f );

		return new PetSelection( body, collarId, tag, eyeColor, collarColor, detailColor, scale );
	}
}
