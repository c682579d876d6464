/// <summary>
/// The resource a collect button above a building takes in.
/// </summary>
public enum CollectibleType
{
	Gold,
	Rum
}
