/// <summary>
/// Piece item: a room item of type PIECE.
/// </summary>
public class PieceItem : Item
{
    protected override void OnEnable()
    {
        // itemType is set before base.OnEnable so the base class sees PIECE.
        itemType = ItemType.PIECE;
        base.OnEnable();
    }
}
