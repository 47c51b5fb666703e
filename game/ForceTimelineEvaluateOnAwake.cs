/*
 * Evaluates the attached PlayableDirector in Awake so its timeline state applies immediately.
 */
using UnityEngine;
using UnityEngine.Playables;

public class ForceTimelineEvaluateOnAwake : MonoBehaviour
{
	private void Awake()
	{
		GetComponent<PlayableDirector>().Evaluate();
	}
}
