/*
 * Draws a colour-picker square as a UI graphic. It builds a 16 by 16 grid of vertices that spans
 * the rect and shades it so the bottom row is black, the left column rises to white and the right
 * column rises to the graphic's colour. OnPopulateMesh calls Create to refill the three shared
 * lists, then copies them into the VertexHelper. The lists stay index-aligned, so vertex k has
 * colour k.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic; 

[RequireComponent(typeof(CanvasRenderer))]
public class ColorPickerImage : Graphic {

	List<Vector2> vertices = new List<Vector2>();
	List<Color32> vertexColors = new List<Color32>();
	List<int> triangles = new List<int>();

	
	/// <summary>
	/// Vertices are laid out row by row from the bottom, so grid point (row i, column j) has index
	/// i*16+j.
	/// </summary>
	private void Create() {
		triangles.Clear (); 
		vertices.Clear (); 
		vertexColors.Clear (); 

		float w = rectTransform.rect.width;
		float h = rectTransform.rect.height;

		int partsCount = 16;
		
		float n = (float)partsCount - 1;
		float deltaX = w / n;
		float deltaY = h / n;
		
		float hw = -w/2;
		float hh = -h/2;

		// These are the per-row steps for the left and right edges. After 15 steps the top row
		// reaches 15/15, which is full white on the left and the full graphic colour on the right.
		Color dXcolor = new Color((1.0f / n), (1.0f / n), (1.0f / n), 1.0f);
		Color  dYcolor = new Color(color.r / n, color.g / n, color.b / n, 1.0f);

		float y=hh;
		Color col1 = Color.black;
		Color col2 = Color.black;

		for (int i = 0; i < partsCount; i++)
		{
			float x=hw;
			Color col = col1;
			Color dcolX = new Color((col2.r - col1.r) / n, (col2.g- col1.g)/n, (col2.b- col1.b)/n, 1.0f);
			
			for (int j = 0; j < partsCount; j++)
			{
				vertices.Add(new Vector2(x,y));
				vertexColors.Add((Color32)col);
				
				x+=deltaX;
				col+=dcolX;
				
			}
			
			y+=deltaY;
			col1+=dXcolor;
			col2+=dYcolor;
		}
		
		// Each cell gets two triangles; for the first cell these are 0,16,17 and 0,17,1.
		for (int i = 0; i < partsCount-1; i++)
		{
			for (int j = 0; j < partsCount-1; j++)
			{
				triangles.Add(i*partsCount+j);
				triangles.Add((i+1)*partsCount+j);	
				triangles.Add((i+1)*partsCount+j+1);	
				
				
				triangles.Add(i*partsCount+j);
				triangles.Add((i+1)*partsCount+j+1);	
				triangles.Add(i*partsCount+j+1);	
				
			}
		}

	}
	protected override void OnPopulateMesh(VertexHelper vh) {
		
		Create ();
		
		vh.Clear();

		for (int i = 0; i < vertices.Count; i++) {
			vh.AddVert(vertices[i], vertexColors[i], Vector2.zero);
		}
		for (int i = 0; i < triangles.Count; i+=3) {
			vh.AddTriangle(triangles[i + 0], triangles[i + 1], triangles[i + 2]);
		}
	}
}
