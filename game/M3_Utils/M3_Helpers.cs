/*
 * Helpers for a match-3 board and its visuals. They cover direction arithmetic, Vector2Int and
 * BitArray utilities, neighbour lookup on M3_Field through GetFieldOffset, sprite layer and pivot
 * adjustments, and particle-system control, including a coroutine that waits for non-looping
 * particles. The direction helpers treat Direction as an integer in 0..3 and index the vector
 * tables by that value. Stepping +1 through the table turns a vector a quarter-turn
 * counter-clockwise, and the +1 / -1 arithmetic in DirToLeft and DirToRight depends on that order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UnityEngine;

namespace M3_Utils
{
    public static class M3_Helpers
    {
        /// <summary>
        /// Four orthogonal offsets; DirToVec, IsNeighbour and Neighbours4 all depend on this exact
        /// order.
        /// </summary>
        private static readonly Vector2Int[] m_dirVectors = new Vector2Int[] { new Vector2Int(0, 1), new Vector2Int(-1, 0), new Vector2Int(0, -1), new Vector2Int(1, 0) };

        /// <summary>
        /// The same four orthogonal offsets, followed by the four diagonals.
        /// </summary>
        private static readonly Vector2Int[] m_roseVectors = new Vector2Int[] { new Vector2Int(0, 1), new Vector2Int(-1, 0), new Vector2Int(0, -1), new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(-1, -1), new Vector2Int(1, -1), new Vector2Int(-1, 1) };

        public static Vector2Int DirToVec(this Direction dir)
        {
            return m_dirVectors[(int)dir];
        }

        public static Vector3 DirToVector3(Direction dir)
        {
            switch (dir)
            {
                case Direction.Down: return Vector3.down;
                case Direction.Left: return Vector3.left;
                case Direction.Up: return Vector3.up;
                case Direction.Right: return Vector3.right;
                // Any value outside the four named directions yields a zero vector.
                default: return Vector3.zero;
            }
        }

        public static Direction OppositeDir(this Direction dir)
        {
            // Adding 2 and masking with 3 wraps around the four values, e.g. 3 + 2 = 5, and 5 & 3
            // = 1.
            return (Direction)(((int)dir + 2) & 3);
        }

        public static Direction DirToLeft(this Direction dir)
        {
            return (Direction)(((int)dir + 1) & 3);
        }

        public static Direction DirToRight(this Direction dir)
        {
            // Masking also wraps negatives in two's complement, e.g. 0 - 1 = -1, and -1 & 3 = 3.
            return (Direction)(((int)dir - 1) & 3);
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public static Vector2Int Min(this Vector2Int v1, Vector2Int v2)
        {
            return new Vector2Int(Mathf.Min(v1.x, v2.x), Mathf.Min(v1.y, v2.y));
        }


        public static Vector2Int Max(this Vector2Int v1, Vector2Int v2)
        {
            return new Vector2Int(Mathf.Max(v1.x, v2.x), Mathf.Max(v1.y, v2.y));
        }

        public static int ManhattanLength(this Vector2Int v)
        {
            return Mathf.Abs(v.x) + Mathf.Abs(v.y);
        }

        /// <summary>
        /// Decrements by the frame time and clamps at zero. A counter at 0.01 with deltaTime 0.016
        /// becomes 0, not -0.006. A counter that is already zero or negative is left unchanged.
        /// </summary>
        public static void CountDown(ref this float timeCounter)
        {
            if (timeCounter > 0)
            {
                timeCounter -= Time.deltaTime;
                if (timeCounter <= 0)
                {
                    timeCounter = 0;
                }
            }
        }

        /// <summary>
        /// Moves each bit to an index `shift` lower; the top `shift` bits become false. With length
        /// 4, set bits at 1 and 2, and shift 1, the result has bits 0 and 1 set. A shift of at
        /// least the length returns all false.
        /// </summary>
        public static BitArray ShiftRight(this BitArray bitArray, int shift)
        {
            var newBitArray = new BitArray(bitArray.Length);

            for (int i = shift; i < newBitArray.Count; ++i)
            {
                newBitArray[i - shift] = bitArray[i];
            }
            return newBitArray;
        }

        public static BitArray ShiftRight(this BitArray bitArray)
        {
            return bitArray.ShiftRight(1);
        }

        /// <summary>
        /// Moves bits toward higher indices; the lowest `shift` bits become false and the highest
        /// ones fall off.
        /// </summary>
        public static BitArray ShiftLeft(this BitArray bitArray, int shift)
        {
            var newBitArray = new BitArray(bitArray.Length);

            for (int i = 0; i < newBitArray.Count - shift; ++i)
            {
                newBitArray[i + shift] = bitArray[i];
            }
            return newBitArray;
        }

        public static BitArray ShiftLeft(this BitArray bitArray)
        {
            return bitArray.ShiftLeft(1);
        }

        public static int CountBits(this BitArray bitArray)
        {
            int count = 0;
            foreach (bool bit in bitArray)
            {
                if (bit)
                    ++count;
            }
            return count;
        }

        public static Vector2Int Flipped(this Vector2Int vec)
        {
            return new Vector2Int(vec.y, vec.x);
        }

        /// <summary>
        /// Checks only the four orthogonal offsets from self's field and compares them with orb's
        /// field.
        /// </summary>
        public static bool IsNeighbour(this M3_Orb self, M3_Orb orb)
        {
            foreach (Vector2Int neighbourPos in m_dirVectors)
            {
                if (self.Field.GetFieldOffset(neighbourPos) == orb.Field)
                    return true;
            }
            return false;
        }

        public static List<M3_Field> Neighbours4(this M3_Field self)
        {
            return GetNeighbours(self, m_dirVectors);
        }

        public static List<M3_Field> Neighbours8(this M3_Field self)
        {
            return GetNeighbours(self, m_roseVectors);
        }

        /// <summary>
        /// A null field yields an empty list through the null-conditional call. Offsets for which
        /// GetFieldOffset returns null are left out, so edge fields get fewer entries.
        /// </summary>
        private static List<M3_Field> GetNeighbours(M3_Field field, Vector2Int[] vectors)
        {
            List<M3_Field> neighbours = new List<M3_Field>();
            foreach (Vector2Int neighbourPos in vectors)
            {
                M3_Field neighbourField = field?.GetFieldOffset(neighbourPos);
                if (neighbourField != null)
                    neighbours.Add(neighbourField);
            }
            return neighbours;
        }

        public static void SetSpriteUILayer(SpriteRenderer sprite)
        {
            if (sprite != null)
            {
                sprite.sortingLayerName = "UI_FX";
            }
        }

        public static void SetSpriteUILayer(GameObject gameObject)
        {
            if (gameObject == null)
                return;

            // Includes the object itself and every descendant, but only renderers that actually
            // have a sprite assigned.
            var sprites = from sr in gameObject.DescendantsAndSelf().OfComponent<SpriteRenderer>()
                          where sr.sprite != null
                          select sr;

            foreach (var sprite in sprites)
            {
                SetSpriteUILayer(sprite);
            }
        }

        public static void AdjustSpritePositionToPivot(SpriteRenderer sprite)
        {
            if (sprite != null && sprite.sprite != null)
            {
                var pivot = sprite.sprite.pivot;
                var size = sprite.sprite.rect.size;
                // The offset is from the rect centre to the pivot, converted from pixels to units.
                // For a 100x100 sprite with pivot (0,0) and 100 pixels per unit: (0,0) - (50,50) =
                // (-50,-50), divided by 100 gives (-0.5,-0.5). The z of localPosition becomes 0.
                var pivotCenterDiff = pivot - size * 0.5f;
                pivotCenterDiff /= sprite.sprite.pixelsPerUnit;
                sprite.transform.localPosition = pivotCenterDiff;
            }
        }

        public static void SetSpriteDefaultLayer(SpriteRenderer sprite)
        {
            if (sprite != null)
            {
                // Sorting layer ID 0 is Unity's Default layer.
                sprite.sortingLayerID = 0;
            }
        }

        public static void SetParticlesActive(this GameObject parent, bool active)
        {
            if (parent == null)
                return;

            // Including inactive children lets this reactivate systems that were switched off
            // earlier.
            var particles = parent.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var part in particles)
            {
                part.gameObject.SetActive(active);
            }
        }

        public static void SetParticlesDuration(GameObject parent, float duration)
        {
            if (parent == null)
                return;

            var particles = parent.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var part in particles)
            {
                // The main module is a struct wrapper whose setters write through to the system,
                // so assigning on the local copy takes effect.
                var main = part.main;
                main.duration = duration;
            }
        }

        public static IEnumerator WaitForParticlesComplete(this GameObject parent)
        {
            if (parent == null)
                yield break;

            // The list is captured once; particle systems added later are not watched.
            var particles = parent.GetComponentsInChildren<ParticleSystem>(true);
            while (true)
            {
                bool stillPlaying = false;
                foreach (ParticleSystem particle in particles)
                {
                    // Skips looping systems, which never finish.
                    if (particle.main.loop)
                        continue;
                    // Exits the inner loop on the first non-looping system still playing. If every
                    // system loops, the coroutine ends at once.
                    if (stillPlaying |= particle.isPlaying)
                        break;
                }
                if (!stillPlaying)
                    break;
                yield return null;
            }
        }

        /// <summary>
        /// An in-place insertion sort, O(n²). Only strictly greater elements are shifted past the
        /// key, so equal elements keep their order. Each comparison is made through the element's
        /// own Compare method.
        /// </summary>
        public static void StableSort<T>(this List<T> A) where T : System.Collections.IComparer
        {
            for (int i = 1; i < A.Count; i++)
            {
                T key = A[i];
                int j = i - 1;

                while (j >= 0 && A[j].Compare(A[j], key) > 0)
                {
                    A[j + 1] = A[j];
                    --j;
                }
                A[j + 1] = key;
            }
        }

        public static bool IsGoal(this M3_Orb orb)
        {
            // Delegates to the board singleton's goal check.
            return M3_Board.Instance.OrbIsGoal(orb);
        }

        public static bool IsSpecifiedColor(this int colorId)
        {
            // Negative ids count as unspecified; 0 and above count as a concrete colour.
            return colorId >= 0;
        }

        /// <summary>
        /// True when any of other's HeadLinks refers to field.
        /// </summary>
        public static bool IsOneFieldLower(this M3_Field field, M3_Field other)
        {
            foreach (var link in other.HeadLinks)
            {
                if (link.Field == field)
                    return true;
            }
            return false;
        }
    }
}
