/*
 * Hides the feather orb's sprite and puts an active copy of its flight effect in its place.
 */
using System;
using UnityEngine;

public class M3_FeatherOrbView : M3_OrbView
{
	[SerializeField] GameObject m_flightFX;

	//Get
	public GameObject FlightFX => m_flightFX;

	public GameObject SpawnFlightFX()
	{
		var flight = FlightFX;
		if (flight == null)
		{
			throw new ArgumentNullException("M3_FeatherOrb.flightFX");
		}

		// The clone takes the template's world position and rotation, and the template itself
		// stays where it is.
		var flightGO = UnityEngine.Object.Instantiate(flight) as GameObject;
		var flighTransform = flightGO.transform;
		flighTransform.position = FlightFX.transform.position;
		flighTransform.rotation = FlightFX.transform.rotation;

		flightGO.gameObject.SetActive(true);
		m_sprite.gameObject.SetActive(false);
		return flightGO;
	}
}
