/// <summary>
/// Two shadowmap modes for light shafts; Dynamic is the default zero value.
/// </summary>
public enum LightShaftsShadowmapMode
{
	Dynamic,
	Static
}
