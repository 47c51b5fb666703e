/*
 * Lazily builds and caches one fully transparent 1x1 sprite for callers to share.
 */
using UnityEngine;

namespace AM
{
    public static class SpriteHelper
    {
        private static Sprite s_transparentSprite;
        public static Sprite TransparentSprite
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed object, so a
                // destroyed sprite gets rebuilt.
                if (s_transparentSprite == null)
                {
                    var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    texture.SetPixel(0, 0, new Color(0f, 0f, 0f, 0f));
                    texture.Apply();
                    s_transparentSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                }
                return s_transparentSprite;
            }
        }
    }
}
