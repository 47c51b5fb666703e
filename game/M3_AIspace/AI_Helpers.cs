/*
 * Extension checks that classify match-3 orbs. Obstacles are stage orbs. An orb counts as trapped
 * when its field has an overlay (cage) or the orb itself has one (ice).
 */
using UnityEngine;

namespace M3_AIspace
{
    public static class AI_Helpers
    {
        public static bool IsObstacle(this M3_Orb orb)
        {
            if (orb is M3_StageOrb)
            {
                return true;
            }

            return false;
        }

        public static bool CanBeHittedByNeighbour(this M3_Orb orb)
        {
            // Exactly the obstacle orbs count as hittable by a neighbour.
            return orb.IsObstacle();
        }

        public static bool IsTrapped(this M3_Orb orb)
        {
            return orb.HasCage() || orb.HasIce();
        }

        public static bool HasCage(this M3_Orb orb)
        {
            return orb.Field.Overlay != null;
        }

        public static bool HasIce(this M3_Orb orb)
        {
            return orb.Overlay != null;
        }
    }
}
