/*
 * A serializable NPC point of interest: a position and the face orientations allowed there, both
 * set by the constructor.
 */
using System;
using UnityEngine;

namespace MetaModel
{
    [Serializable]
    public class NPCPoiData
    {
        [SerializeField, ReadOnly] public Vector3 Position;
        [SerializeField, ReadOnly] public PossibleFaceOrientationType PossibleFaceOrientation;

        public NPCPoiData(Vector3 pos, PossibleFaceOrientationType orientation)
        {
            Position = pos;
            PossibleFaceOrientation = orientation;
        }
    }
}
