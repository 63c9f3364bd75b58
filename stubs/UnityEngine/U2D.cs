// Stand-in for UnityEngine.U2D.SpriteAtlas: the atlas has no art, so every sprite asked of it is a
// blank placeholder of that name.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal SpriteAtlas() { }
        public Sprite GetSprite(string name) => (Sprite)Placeholders.Create(typeof(Sprite), name);
    }
}
