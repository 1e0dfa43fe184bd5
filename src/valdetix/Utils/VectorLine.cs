/*
 * A red, two-wide polyline of 2D points, where the rectangle constructor outlines a closed box.
 */
using UnityEngine;
using System.Collections.Generic;

namespace valdetix.Utils
{
	
	public class VectorLine {
		public Color Color = Color.red;
		public int  Width = 2;
		public List<Vector2> Points = new List<Vector2>();
	
		public VectorLine(){}
	
		/// <summary>
		/// For min (0,0) and max (2,1) the points are (0,0), (0,1), (2,1), (2,0), then back to
		/// (0,0).
		/// </summary>
		public VectorLine (Vector2 min, Vector2 max) {
			Points.Add(new Vector2(min.x, min.y));
			Points.Add(new Vector2(min.x, max.y));
			Points.Add(new Vector2(max.x, max.y));
			Points.Add(new Vector2(max.x, min.y));
			Points.Add(new Vector2(min.x, min.y));
		}
	}
	
}
