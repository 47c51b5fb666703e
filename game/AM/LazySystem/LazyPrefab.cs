/*
 * Lazy asset typed to GameObject, with no members beyond its base.
 */
using UnityEngine;

namespace AM.LazySystem
{
    public class LazyPrefab : LazyAsset<GameObject>
    {
    }
}
