/*
 * Each frame moves this object to the character's X and Y while keeping its own Z depth.
 */
using UnityEngine;
using AM;

public class FogOfWarAlphaPositioner : MonoBehaviour 
{	
	public Transform dungeonCharacter;
	
	// Use this for initialization
	void Start () 
	{

	}

	void Update()
	{
		transform.position = new Vector3(dungeonCharacter.position.x, dungeonCharacter.position.y, transform.position.z);
	}
}
