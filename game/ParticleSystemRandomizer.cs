/*
 * After a random delay between the min and max times, plays one randomly chosen system from the
 * array. It then starts the next round unless a stop was requested, so with looping off only one
 * round runs. Each call to StartParticleSystemRandomizer begins its own chain of rounds.
 */
using UnityEngine;
using System.Collections;


public class ParticleSystemRandomizer : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem[] m_particleSystems;

	[SerializeField]
	private float m_minRandomTime;
	[SerializeField]
	private float m_maxRandomTime;
	[SerializeField]
	private bool m_autostart = true;
	[SerializeField]
	private bool m_loop = true;

	private bool m_requestStop = false;

	private void Awake()
	{
		if (m_autostart)
		{
			StartParticleSystemRandomizer(); 
		}
	}

	public void StartParticleSystemRandomizer()
	{
		// The stop flag is reset from m_loop on every round, so a stop request lasts only until
		// the next round starts.
		if (m_loop)
			m_requestStop = false;
		else
			m_requestStop = true;

		StartCoroutine(ParticleSystemRandomizerCourutine());
	}

	public void StopParticleSystemRandomizer()
	{
		m_requestStop = true;
	}

	private IEnumerator ParticleSystemRandomizerCourutine()
	{
		yield return new WaitForSeconds(Random.Range(m_minRandomTime, m_maxRandomTime));

		if (m_particleSystems.Length != 0)
		{
			int particleIndex = Random.Range(0, m_particleSystems.Length);
			m_particleSystems[particleIndex].Play();
		}

		// A stop request does not cut short the current delay; the pending round still plays one
		// system before the chain ends.
		if (m_requestStop == false)
		{
			StartParticleSystemRandomizer();
		}
	}
}
