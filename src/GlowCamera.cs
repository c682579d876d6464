/*
 * Holds the camera and quad object that UIGlow renders sprites through, exposed as a singleton
 * found on first access and kept alive across scene loads.
 */
using UnityEngine;

public class GlowCamera : MonoBehaviour
{
	private static GlowCamera m_instance;
	public Camera glowCamera;
	public GameObject spriteBuffer;
	
	public static GlowCamera Instance
	{
		get
		{
			if(m_instance != null)
				return m_instance;
			
			m_instance = (GlowCamera)FindObjectOfType(typeof(GlowCamera));
			DontDestroyOnLoad(m_instance.gameObject);
			
			return m_instance;
		}
	}
	
	private void Reset()
	{
		glowCamera = GetComponent<Camera>();
		spriteBuffer = GetComponentInChildren<MeshRenderer>().gameObject;
	}
}
