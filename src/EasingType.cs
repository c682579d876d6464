/// <summary>
/// How a spline parameter is eased before the curve is sampled.
/// </summary>
public enum EasingType
{
	Linear,
	CubicEaseIn
}
