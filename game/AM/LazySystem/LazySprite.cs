/*
 * Lazy asset typed to Sprite, as used by LazyImage, with no members of its own.
 */
using UnityEngine;

namespace AM.LazySystem
{
    public class LazySprite : LazyAsset<Sprite>
    {
    }
}
