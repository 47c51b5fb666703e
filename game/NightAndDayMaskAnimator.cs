/*
 * Pulses the object's uniform scale between 0 and maxScale on a sine wave.
 */
using UnityEngine;

//  ============  NightAndDayMaskAnimator  ============
public class NightAndDayMaskAnimator : MonoBehaviour
{	
	public float speed;
	public float maxScale = 1f;
	
	void Start() 
	{
		transform.localScale = new Vector3 (0f, 0f, 0f);
	}

	void Update() 
	{
		// The -π/2 shift starts the wave at 0, matching the scale set in Start.
		float scale = (Mathf.Sin(Time.time * speed - Mathf.PI / 2f) + 1f) * 0.5f * maxScale;
		transform.localScale = new Vector3 (scale, scale, scale);
	}
}
