using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	/// <summary>
	/// Attached to an Image will turn it into a Polygon with as many points needed to cover the original image surface.
	/// </summary>
	[AddComponentMenu("UI/Effects/PolygonImage", 16)]
	[RequireComponent(typeof(Image))]
	public class PolygonImage : BaseMeshEffect
	{
		protected PolygonImage()
		{ }

		/// <summary>
		/// Used by the component to modify the Mesh
		/// </summary>
		/// <param name="vh"></param>
		public override void ModifyMesh(VertexHelper vh)
		{
			Image image = GetComponent<Image>();
			// Only Simple images emit the single quad that this effect reshapes.
			if (image.type != Image.Type.Simple)
				return;

			Sprite sprite = image.overrideSprite;
			// A sprite with six indices is already two triangles, a plain quad, so it keeps the
			// default mesh.
			if (sprite == null || sprite.triangles.Length == 6)
				return;

			if (vh.currentVertCount != 4)
				return;

			//Get Rectangle Corners (Bottom Left and Top Right)
			UIVertex vertex;
		    vertex = new UIVertex();
			// Vertex 0 is the bottom left corner and vertex 2 the top right corner of the quad.
			vh.PopulateUIVertex(ref vertex, 0);
			Vector2 bl = vertex.position;
			vh.PopulateUIVertex(ref vertex, 2);
			Vector2 tr = vertex.position;

			//Generate Polygon points
			int vertexCount = sprite.vertices.Length;
			List<UIVertex> vertices = new List<UIVertex>(vertexCount);
            Vector2 sbc = sprite.bounds.center; //Sprite Bounds Center
			Vector2 sbs = new Vector2(1f / sprite.bounds.size.x, 1f / sprite.bounds.size.y); //Sprite Bounds Size inverted
			for (int i = 0; i < vertexCount; i++)
			{
			    vertex = new UIVertex();
				// Maps each sprite vertex into 0..1 across the sprite bounds, then into the rect;
				// the bounds center becomes 0.5.
				float xp = ((sprite.vertices[i].x - sbc.x) * sbs.x) + 0.5f;
				float yp = ((sprite.vertices[i].y - sbc.y) * sbs.y) + 0.5f;
				vertex.position = new Vector2(Mathf.Lerp(bl.x, tr.x, xp), Mathf.Lerp(bl.y, tr.y, yp));
                vertex.color = image.color;
				vertex.uv0 = sprite.uv[i];
				vertices.Add(vertex);
			}

			vertexCount = sprite.triangles.Length;
			List<int> indices = new List<int>(vertexCount);
			for (int i = 0; i < vertexCount; i++)
			{
				indices.Add(sprite.triangles[i]);
			}

			// The quad is replaced, so the output uses the sprite's own vertex and triangle
			// indices directly.
			vh.Clear();
			vh.AddUIVertexStream(vertices, indices);
		}
	}
}
