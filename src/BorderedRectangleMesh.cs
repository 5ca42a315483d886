/*
 * Builds a flat nine-slice rectangle in the XZ plane. Sixteen vertices split it into a border
 * frame and a center, and the UVs map the frame onto the outer UVBorder band of the texture, so
 * the borders keep their world size as Size changes. Start adds the mesh filter and renderer, and
 * UpdateMesh rewrites the vertex positions and UVs.
 */
using System;
using UnityEngine;

class BorderedRectangleMesh : MonoBehaviour
{
	public Material Material;
	
	private Mesh mesh;
	
	public Vector2 Size;
	public Vector2 Offset;
	public Vector2 CoordsBorder = new Vector2(0.1f, 0.1f);
	public Vector2 UVBorder = new Vector2(0.25f, 0.25f);

	/// <summary>
	/// The vertex and UV arrays are static, shared by every instance, and filled completely before
	/// each assignment to a mesh.
	/// </summary>
	static Vector2[] uvs = new Vector2[16];
	static int[] indices = new int[]
	{
		0, 1, 2,
		2, 1, 3,
		
		1, 5, 3,
		1, 4, 5,
		4, 6, 5,
		6, 7, 5,
		7, 8, 5,
		7, 9, 8,
		9, 11, 8,
		9, 10, 11,
		8, 13, 12,
		8, 11, 13,
		12, 14, 15,
		12, 13, 14,
		3, 15, 2,
		3, 12, 15,
		5, 12, 3,
		5, 8, 12
	};

	void Start()
	{
		var filter = gameObject.AddComponent<MeshFilter>();
		// The mesh must exist before UpdateMesh runs, because UpdateMesh returns early when it is
		// null.
		mesh = CreateMesh();
		UpdateMesh();
		filter.mesh = mesh;
		var renderer = gameObject.AddComponent<MeshRenderer>();
		renderer.material = Material;
	}

	Mesh CreateMesh()
	{
		return new Mesh { vertices = vertices, triangles = indices };
	}

	static Vector3[] vertices = new Vector3[16];

	public void UpdateMesh()
	{
		if (mesh == null)
			return;

		var left = -Size.x*0.5f;
		// Example: Size.x 2 and CoordsBorder.x 0.1 give left -1 and leftGap -0.9; with Size.x 0.1,
		// leftGap clamps to 0, so the border stops at the center line instead of crossing it.
		var leftGap = Math.Min(0, left+CoordsBorder.x);

		var right = Size.x*0.5f;
		var rightGap = Math.Max(0, right- CoordsBorder.x);

		var bottom = -Size.y*0.5f;
		var bottomGap = Math.Min(0, bottom+CoordsBorder.y);

		var top = Size.y*0.5f;
		var topGap = Math.Max(0, top- CoordsBorder.y);

		vertices[0] = new Vector3(left, 0, top);
		// Z grows toward the top while v grows toward the bottom, so the top edge gets v 0.
		uvs[0] = new Vector2(0, 0);

		vertices[1] = new Vector3(leftGap, 0, top);
		uvs[1] = new Vector2(UVBorder.x, 0);

		vertices[2] = new Vector3(left, 0, topGap);
		uvs[2] = new Vector2(0, UVBorder.y);

		vertices[3] = new Vector3(leftGap, 0, topGap);
		uvs[3] = new Vector2(UVBorder.x, UVBorder.y);

		vertices[4] = new Vector3(rightGap, 0, top);
		uvs[4] = new Vector2(1-UVBorder.x, 0);

		vertices[5] = new Vector3(rightGap, 0, topGap);
		uvs[5] = new Vector2(1-UVBorder.x, UVBorder.y);

		vertices[6] = new Vector3(right, 0, top);
		uvs[6] = new Vector2(1, 0);

		vertices[7] = new Vector3(right, 0, topGap);
		uvs[7] = new Vector2(1, UVBorder.y);

		vertices[8] = new Vector3(rightGap, 0, bottomGap);
		uvs[8] = new Vector2(1-UVBorder.x, 1-UVBorder.y);

		vertices[9] = new Vector3(right, 0, bottomGap);
		uvs[9] = new Vector2(1, 1-UVBorder.y);

		vertices[10] = new Vector3(right, 0, bottom);
		uvs[10] = new Vector2(1, 1);

		vertices[11] = new Vector3(rightGap, 0, bottom);
		uvs[11] = new Vector2(1-UVBorder.x, 1);

		vertices[12] = new Vector3(leftGap, 0, bottomGap);
		uvs[12] = new Vector2(UVBorder.x, 1-UVBorder.y);

		vertices[13] = new Vector3(leftGap, 0, bottom);
		uvs[13] = new Vector2(UVBorder.x, 1);

		vertices[14] = new Vector3(left, 0, bottom);
		uvs[14] = new Vector2(0, 1);

		vertices[15] = new Vector3(left, 0, bottomGap);
		uvs[15] = new Vector2(0, 1-UVBorder.y);


		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.RecalculateBounds();
	}
}
