/*
 * Lets the first intro scene skip straight to the finished initial-flow step, setting the cheat
 * flag first.
 */
using UnityEngine;

public class Intro1Scene : MonoBehaviour
{
	public void CheatSkipToFinish()
	{
		IntroSceneCheats.UsingCheatSkip = true;
		MetaInitialFlow.Instance.SetStep(MetaInitialFlowState.Finished);
	}

	void Start()
	{
	}

	void OnDestroy()
	{
	}
}
