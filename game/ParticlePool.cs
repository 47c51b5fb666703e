/*
 * Pool of ParticlePooledObject instances, with all behaviour inherited from the generic Pool.
 */
using UnityEngine;
using AM;

public class ParticlePool : Pool<ParticlePooledObject, ParticlePool>
{
    
}
