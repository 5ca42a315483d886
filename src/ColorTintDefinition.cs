/*
 * Stores a two-color tint and writes it into a material's _Color and _ColorB properties. The
 * shader property IDs are looked up once, on the first Apply call, and reused afterwards; the
 * instance Apply passes this asset's ColorA and ColorB.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Color Tint Definition")]
public class ColorTintDefinition : ItemDefinition
{
	private static int ShaderColorA = 0;

	private static int ShaderColorB;

	private static bool hashInitialized;

	public int ColorSort;

	public Color ColorA;

	public Color ColorB;

	public Color PreviewColor
	{
		get
		{
			return ColorA;
		}
	}

	private static void initHashes()
	{
		ShaderColorA = Shader.PropertyToID("_Color");
		ShaderColorB = Shader.PropertyToID("_ColorB");
	}

	public static void Apply(Material mat, Color colorA, Color colorB)
	{
		if (!hashInitialized)
		{
			hashInitialized = true;
			initHashes();
		}
		mat.SetColor(ShaderColorA, colorA);
		mat.SetColor(ShaderColorB, colorB);
	}

	public void Apply(Material mat)
	{
		Apply(mat, ColorA, ColorB);
	}
}
