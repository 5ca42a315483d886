// Stand-in for UnityEngine.U2D (Unity engine): a sprite atlas gives its sprites by name.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite[] sprites = new Sprite[0];

        public Sprite GetSprite(string name)
        {
            return System.Array.Find(sprites, s => s != null && s.name == name);
        }
    }
}
