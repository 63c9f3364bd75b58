// The room prefab "Prefabs/Room/Room1", as RoomSceneUI instantiates it: RoomManager on its root,
// the floor and the two walls the items stand on, eight decor items (Decor_1.1 … Decor_1.8, four
// styles each, a billboard and the shop block that opens it), a piece (the same), three trash items
// and the trash bin.
// Art is blank: a sprite is 1 × 1 unit.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes;

public static partial class RoomScene
{
    /// <summary>Where each decor item stands: four on the floor, two on each wall.</summary>
    static readonly Vector2[] DecorSpots =
    {
        new Vector2(-4, -1.5f), new Vector2(-2, -1.5f), new Vector2(0, -1.5f), new Vector2(2, -1.5f),
        new Vector2(-4, 2), new Vector2(-2, 2), new Vector2(2, 2), new Vector2(4, 2),
    };

    static GameObject Room1()
    {
        var room = Add("Room1").transform;
        var manager = room.gameObject.AddComponent<RoomManager>();
        manager.floor = Wall("Floor", room, 0, -2.5f, 10, 4, "Untagged");
        manager.leftWall = Wall("LeftWall", room, -2.5f, 2, 5, 5, "LeftWall");
        manager.rightWall = Wall("RightWall", room, 2.5f, 2, 5, 5, "RightWall");
        manager.currentSelectHighlight = Prefab("Prefabs/Room/Highlight", () =>
        {
            return Add("Highlight").AddComponent<SpriteRenderer>();
        });
        var stylePref = StyleButtonPrefab();
        for (int n = 1; n <= 8; n++)
        {
            var decor = Thing<DecorItem>("Decor_1." + n, room, DecorSpots[n - 1], 0);
            decor.baseType = n <= 4 ? Base.BaseType.FLOOR : n <= 6 ? Base.BaseType.LEFTWALL : Base.BaseType.RIGHTWALL;
            Billboard(decor, stylePref);
        }
        var piece = Thing<PieceItem>("Piece_1.1", room, new Vector2(4, -1.5f), 0);
        piece.baseType = Base.BaseType.FLOOR;
        Billboard(piece, stylePref);
        for (int i = 0; i < 3; i++)
        {
            var trash = Thing<TrashItem>("Trash" + (i + 1), room, new Vector2(-3 + 2 * i, -3.5f), -3, MoveTypeOf(i));
            trash.idTrashPos = i;
        }
        var bin = Thing<TrashBinItem>("TrashBin", room, new Vector2(3.5f, -3.5f), 0, Item.MoveType.STILL);
        bin.tag = "trashbin";
        bin.materialTouched = Asset<Material>("Materials/TrashBinTouched");
        return room.gameObject;
    }

    /// <summary>The first two trash items are cleared by a tap; the third is carried to the bin.</summary>
    static Item.MoveType MoveTypeOf(int trash) => trash < 2 ? Item.MoveType.STILL : Item.MoveType.MOVEABLE_ALL;

    /// <summary>A base the items stand on: a box collider, tagged as Item.cs reads the walls.</summary>
    static GameObject Wall(string name, Transform room, float x, float y, float width, float height, string tag)
    {
        var wall = Add(name, room);
        wall.tag = tag;
        wall.transform.localPosition = new Vector3(x, y, 5);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return wall;
    }

    /// <summary>A room item with its sprite (four styles, style n priced (n - 1) × 100) and a collider fitted to it.</summary>
    static T Thing<T>(string name, Transform room, Vector2 at, float z, Item.MoveType move = Item.MoveType.MOVEABLE_BASE) where T : Item
    {
        var go = Add(name, room);
        go.transform.localPosition = new Vector3(at.x, at.y, z);
        var styles = Enumerable.Range(1, 4).Select(n => new ItemLevelSprite { sprite = Asset<Sprite>("Room1/" + name + "_" + n), price = (n - 1) * 100 }).ToArray();
        go.AddComponent<SpriteRenderer>().sprite = styles[0].sprite;
        go.AddComponent<BoxCollider2D>();
        var item = go.AddComponent<T>();
        item.moveType = move;
        item.itemLevelSprites = styles;
        return item;
    }

    /// <summary>
    /// An item's style picker (world space, switched off): the style list first, its styles in a row over
    /// the picker's buttons and in their columns, then the buttons; and
    /// above the item its shop block, a world-space button that edit mode shows and that opens the picker.
    /// </summary>
    static void Billboard(Item item, GameObject stylePref)
    {
        var block = Button("ShopBlock", item.transform, 0, 0.8f);
        block.gameObject.AddComponent<ShopBlockButton>();
        block.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        block.transform.localScale = Vector3.one * 0.005f;
        var board = Hidden(UI<BillboardVisible>("Billboard", item.transform));
        block.onClick.AddListener(() => board.gameObject.SetActive(true));
        board.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        board.itemPref = stylePref;
        var styles = UI<ScrollRect>("Styles", board.transform, 0, 200);
        styles.content = UI("Content", styles.transform, -240);
        styles.content.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 60;
        UnityAction[] actions = { board.Confirm, board.Close, board.SendToStorage, board.GoBottomLayer };
        string[] names = { "Confirm", "Close", "Storage", "Bottom" };
        for (int i = 0; i < actions.Length; i++) Button(names[i], board.transform, -240 + i * 160, 0).onClick.AddListener(actions[i]);
    }

    /// <summary>A style's button: its picture, the price on its "Image" back, and the lock text.</summary>
    static GameObject StyleButtonPrefab() => Prefab("Prefabs/UI/StyleButton", () =>
    {
        var button = Button("StyleButton", null).transform;
        Image("Picture", button);
        Text("Price", Image("Image", button, 0, -60).transform);
        Text("LockText", button);
        return button;
    });
}
