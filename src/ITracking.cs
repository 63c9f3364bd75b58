/// <summary>
/// Marks an object that TrackingService listeners can watch. The object itself is the key, so
/// listeners are matched by reference.
/// </summary>
public interface ITracking
{
}
