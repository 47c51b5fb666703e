/*
 * Step whose run yields every frame and never completes on its own.
 */
using System.Collections;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionStepWaitForInfinity : ActionStep 
	{
		protected override IEnumerator OnRun ()
		{
			while (true)
			{
				yield return null;
			}
		}
	}
}
