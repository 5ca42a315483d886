/*
 * Wraps a farmhand body choice and moves it through JSON, XML and a network stream: JSON and XML
 * by FullId, the network by FullIdHash. Every constructor and Assign replaces a null body with
 * CharacterManager's default farmhand body.
 */
using System.Xml.Linq;
using Logic.Mode;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class FarmhandSelection
{
	public FarmhandBodyDefinition Body;

	/// <summary>
	/// False only when even the default lookup left Body null.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return Body != null;
		}
	}

	public FarmhandSelection()
	{
		Body = CharacterManager.GetDefaultItem<FarmhandBodyDefinition>();
	}

	public FarmhandSelection(FarmhandSelection otherSelection)
	{
		Assign(otherSelection);
	}

	public FarmhandSelection(FarmhandBodyDefinition bodyId)
	{
		Body = bodyId;
		checkNull();
	}

	private void checkNull()
	{
		if (Body == null)
		{
			Body = CharacterManager.GetDefaultItem<FarmhandBodyDefinition>();
		}
	}

	/// <summary>
	/// A null selection leaves the current body in place, and checkNull then fills it if empty.
	/// </summary>
	public void Assign(FarmhandSelection selection)
	{
		if (selection != null)
		{
			Body = selection.Body;
		}
		checkNull();
	}

	public JObject ToJson()
	{
		checkNull();
		JObject json = new JObject();
		json.Add("body", Body.FullId);
		return json;
	}

	/// <summary>
	/// Writes only the hash. Unlike ToJson it runs no checkNull, so Body must already be set.
	/// </summary>
	public void Write(NetworkWriter writer)
	{
		writer.Write(Body.FullIdHash);
	}

	/// <summary>
	/// A hash that resolves to nothing gives the default body through the constructor.
	/// </summary>
	public static FarmhandSelection Read(NetworkReader reader)
	{
		FarmhandBodyDefinition bodyId = CharacterManager.GetFarmhandBodyByHash(reader.ReadInt32());
		return new FarmhandSelection(bodyId);
	}

	public static FarmhandSelection FromXml(XElement xe)
	{
		FarmhandBodyDefinition bodyId = CharacterManager.GetFarmhandBody(XDocHelper.GetAttribute(xe, "body"));
		return new FarmhandSelection(bodyId);
	}

	public static FarmhandSelection FromJson(JObject json)
	{
		FarmhandBodyDefinition bodyId = CharacterManager.GetFarmhandBody(JsonHelper.GetAttribute(json, "body"));
		return new FarmhandSelection(bodyId);
	}
}
