/*
 * Anything that exposes a numeric weight as a double.
 */
using UnityEngine;

public interface IWeighted
{
	double Weight {get;}
}
