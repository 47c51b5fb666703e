/*
 * Swings the object back and forth along X on a cosine path, with a random phase and speed for
 * each instance, and mirrors its X scale to face the direction of travel.
 */
using UnityEngine;
using AM;

public class DungeonCharacterAnimator : MonoBehaviour 
{
    private float _initialRandomTime;
    private float _randomSpeed;

    void Start()
    {
        _initialRandomTime = Random.Range(0, 3f);
        _randomSpeed = Random.Range(1f, 1.7f);
    }

	void Update()
	{
		float runningWork = (Time.time * _randomSpeed) + _initialRandomTime;
		transform.position = new Vector3(Mathf.Cos(runningWork) * 3f, transform.position.y, transform.position.z);			
		// In the first half of each 2π cycle the cosine falls (moving left) and the scale stays
		// positive; in the second half it is mirrored.
		if(runningWork % (Mathf.PI * 2) < Mathf.PI)
			transform.localScale = new Vector3(0.5f,0.5f,0.5f);
		else 
			transform.localScale = new Vector3(-0.5f,0.5f,0.5f);			
	}
}
