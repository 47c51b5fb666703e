/*
 * Bobs the object up to 0.2 units around its start position and rocks it up to 5 degrees about Z,
 * both on the same time wave.
 */
using UnityEngine;

//  ============  ShipMover  ============
public class ShipMover : MonoBehaviour
{	
	private Vector3 _primaryPosition;
	
	void Start () 
	{
		_primaryPosition = transform.position; 	
	}

	void Update() 
	{
		transform.position = _primaryPosition + new Vector3(0, Mathf.Sin(Time.time * 2f) * 0.2f, 0);
		transform.eulerAngles = new Vector3(0, 0, Mathf.Cos(-Time.time * 2f) * 5f);
	}
}
