/*
 * Walks a spline by sampling it at evenly spaced parameters, three per waypoint. GetNearesPoint
 * puts the cursor just past the sample nearest a position; GetNextPoint returns the sample at the
 * cursor and advances it, restarting at 1 once past the end.
 */
using UnityEngine;

public class ShipPath
{
		const int stepSize = 3;
		public Spline.Path WayPoints;
		int currentPoint = 0;
		int totalPoints = 0;

		public ShipPath (Spline.Path wayPoints)
		{
				WayPoints = wayPoints;
				Start ();
		}

		private void Start ()
		{
				totalPoints = WayPoints.Length * stepSize;
		}


		public Vector3 GetNearesPoint (Vector3 currentPos)
		{
				float distance;
				float distance2 = Mathf.Infinity;
				for (int i = 1; i <= totalPoints; i++) {
						distance = Vector3.Distance (currentPos, Spline.Interp (WayPoints, (((float)i / (float)totalPoints)), EasingType.CubicEaseIn, true, true));
						if (distance2 > distance) {
								distance2 = distance;
								// With 12 samples and sample 5 nearest, the result is at 5/12 and
								// the cursor at 6.
								currentPoint = i + 1;
						}
				}
				
				return Spline.Interp (WayPoints, (((currentPoint - 1) / (float)totalPoints)), EasingType.CubicEaseIn, true, true);
		}

		public Vector3 GetNextPoint ()
		{
				Vector3 retval = Spline.Interp (WayPoints, ((currentPoint) / (float)totalPoints), EasingType.CubicEaseIn, true, true);
				if (currentPoint <= totalPoints) {
						currentPoint += 1;
				} else {
						currentPoint = 1;
				}
				return retval;
		}
}
