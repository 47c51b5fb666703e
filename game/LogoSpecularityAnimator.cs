/*
 * A coroutine started once sweeps the object along X from startX to endX at speed units per
 * second, then waits delay seconds and restarts, forever.
 */
using UnityEngine;
using System.Collections;

//  ============  LogoSpecularityAnimator  ============
public class LogoSpecularityAnimator : MonoBehaviour
{	
	public float startX;
	public float endX;
	public float speed;
	public float delay;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(AnimateSpecularity());
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	IEnumerator AnimateSpecularity()
	{
		while(true)
		{
			transform.position = new Vector3(startX, transform.position.y, transform.position.z);
			// If startX is already at or past endX, the sweep is skipped and only the delay
			// repeats.
			while(transform.position.x < endX)
			{
				transform.position += new Vector3(Time.deltaTime * speed, 0f, 0f);
				yield return null;	
			}
			yield return new WaitForSeconds(delay);
		}
	}
}
