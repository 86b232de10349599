/*
 * A UI mesh effect that stores, in uv1, each vertex's offset from the first vertex divided
 * component-wise by the offset of vertex 51. Meshes with fewer than 52 stream vertices are left
 * unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FillUVs : BaseMeshEffect
{
	readonly List<UIVertex> vertList = new();
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
		{
			return;
		}
		vh.GetUIVertexStream(vertList);
		if (vertList.Count < 52)
		{
			vertList.Clear();
			return;
		}
		Vector3 origin = vertList[0].position;
		Vector3 right = vertList[51].position - origin;
		vh.Clear();
		for (int i = 0; i < vertList.Count; i++)
		{
			UIVertex v = vertList[i];
			var quadPos = v.position-origin;
			v.uv1 = new Vector2(quadPos.x / right.x, quadPos.y / right.y);
			vertList[i] = v;
		}
		vh.AddUIVertexTriangleStream(vertList);
		vertList.Clear();
	}
}
