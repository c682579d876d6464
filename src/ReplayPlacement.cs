using UnityEngine;

/// <summary>
/// How replay events store a placement: the position in "X", "Y", "Z" and the rotation around
/// the up axis in "R" (for events that record one). Missing fields read as 0.
/// </summary>
public static class ReplayPlacement
{
	public static void SavePosition(JALROTIA_JSONObject obj, Vector3 position)
	{
		obj.AddField("X", position.x);
		obj.AddField("Y", position.y);
		obj.AddField("Z", position.z);
	}

	public static void SaveRotation(JALROTIA_JSONObject obj, Quaternion rotation)
	{
		obj.AddField("R", rotation.eulerAngles.y);
	}

	public static Vector3 LoadPosition(JALROTIA_JSONObject obj)
	{
		return new Vector3(
			obj.HasField("X") ? obj["X"].n : 0f,
			obj.HasField("Y") ? obj["Y"].n : 0f,
			obj.HasField("Z") ? obj["Z"].n : 0f);
	}

	public static Quaternion LoadRotation(JALROTIA_JSONObject obj)
	{
		return Quaternion.Euler(0f, obj.HasField("R") ? obj["R"].n : 0f, 0f);
	}
}
