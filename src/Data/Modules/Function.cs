/*
 * Maps an integer level to a float by piecewise-linear interpolation over the point list stored
 * under JSON key "ps". With no points the result is 0. A level at or past the last point returns
 * that point's y. Between two points, the result lies on the straight line joining the nearest
 * point at or below the level and the nearest point above it.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Data.Modules
{
	[System.Serializable]
	public class Function
	{
		[JsonProperty("ps")]
		public Vector2[] Points;

		/// <summary>
		/// True for zero or one point, where Calculate can only return 0 or a constant y.
		/// </summary>
		[JsonIgnore]
		public bool IsDefault
		{
			get
			{
				int pointsLength = Points?.Length ?? 0;
				return pointsLength == 1 || pointsLength == 0;
			}
		}

		public float Calculate(int level)
		{
			if ((Points?.Length ?? 0) <= 0)
				return 0;
				
			// With several points on the same x, the first one in array order is taken. Below
			// every point, pointsBefore is empty, so firstPoint becomes the default (0,0) and the
			// line starts from the origin.
			Vector2 firstPoint;
			if (Points.Any(p => p.x == level))
			{
				firstPoint = Points.FirstOrDefault(p => p.x == level);
			}
			else
			{
				List<Vector2> pointsBefore = Points.Where(p => p.x <= level).ToList();
				float maxLevelBefore = pointsBefore.Count > 0 ? pointsBefore.Max(p => p.x) : 0;
				firstPoint = pointsBefore.FirstOrDefault(p => p.x >= maxLevelBefore);
			}

			List<Vector2> pointsAfter = Points.Where(p => p.x > level).ToList();
			Vector2 secondPoint;
			if (pointsAfter.Count > 0)
			{
				float minLevelAfter = pointsAfter.Count > 0 ? pointsAfter.Min(p => p.x) : 0;
				secondPoint = pointsAfter.FirstOrDefault(p => p.x <= minLevelAfter);
			}
			else
			{
				return firstPoint.y;
			}

			// Slope and intercept of the line through both points. Example: points (1,10) and
			// (3,30) at level 2 give k = 10 and b = (3*10 - 1*30)/2 = 0, so the result is 20.
			float k = (secondPoint.y - firstPoint.y) / (secondPoint.x - firstPoint.x);
			float b = (secondPoint.x * firstPoint.y - firstPoint.x * secondPoint.y) / (secondPoint.x - firstPoint.x);
			
			return k * level + b;
		}
	}
}
