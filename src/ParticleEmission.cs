/*
 * Emits particles one at a time from the attached ParticleSystem, ParticlesPerSecond times a
 * second, from Start until EndEmission clears the flag the coroutine loops on.
 */
using UnityEngine;
using System.Collections;

public class ParticleEmission : MonoBehaviour {
	
	private bool m_Emit;
	public int ParticlesPerSecond = 3;
	
	private ParticleSystem m_Emitter;

	void Start ()
	{
		StartEmission ();
	}
	
	public void StartEmission ()
	{
		if(m_Emit == true)
			return;

		m_Emit = true;

		m_Emitter = GetComponent<ParticleSystem>();

		StartCoroutine(ParticleEmitting());
	}
	
	public void EndEmission ()
	{
		m_Emit = false;
	}
	
	IEnumerator ParticleEmitting ()
	{
		// The interval is fixed when the coroutine starts: 3 per second gives about 0.33 s.
		WaitForSeconds waitforit = new WaitForSeconds((1.0f / ParticlesPerSecond));
		while (m_Emit) {
			// Emit the particles.
           	m_Emitter.Emit (1);
			yield return waitforit;
		}
    }
}
