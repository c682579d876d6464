/// <summary>
/// Marks editor helper components whose settings change objects in bulk, so they can be checked
/// before such changes are applied.
/// </summary>
public interface ICheckForUnsafeChanges
{
}
