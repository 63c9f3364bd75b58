/// <summary>
/// An empty class with no fields or members.
/// </summary>
public class XProfileLikedItem
{
}
