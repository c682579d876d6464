/*
 * Builds a glow image for a UISprite. StartGlow copies the sprite's atlas pixels onto the shared
 * GlowCamera quad and points the glow camera at a render texture padded by glowSize. It renders
 * once into a Texture2D, shows that on a child UITexture and pulses its alpha. The steps share the
 * GlowCamera camera and quad: InitSpriteBuffer sets the sizes InitRenderTexture uses, and
 * GetGlowTexture reads the camera's target texture.
 */
using UnityEngine;

public class UIGlow : MonoBehaviour
{
	public Shader glowShader;
	public int glowSize = 120;

	private UISprite m_spriteSource;
	private GameObject m_spriteBuffer;

	private string m_previousSprite;

	private int m_glowWidth;
	private int m_glowHeight;

	private UITexture m_uiGlowTex;	

	private void Reset()
	{
		glowShader = Shader.Find("Mobile/Particles/Additive");
	}

	public void StartGlow()
	{
		// A glow is rebuilt only when the sprite name differs from the one last rendered.
		if (m_spriteSource != null && m_previousSprite == m_spriteSource.spriteName)
			return;

		InitSpriteBuffer ();
		InitRenderTexture ();
		SetGlowTexture ();
	}

	public void SetGlowVisible(bool visible)
	{
		if (m_uiGlowTex == null) {
			Debug.Log("ui glow tex doesn't create");
			return;
		}

		m_uiGlowTex.gameObject.SetActive (visible);
	}

	private void InitSpriteBuffer()
	{
		m_spriteSource = GetComponent<UISprite>();

		if (m_spriteSource == null)
			return;

		m_previousSprite = m_spriteSource.spriteName;
		m_spriteBuffer = GlowCamera.Instance.spriteBuffer;
		
		// A 100×80 sprite with glowSize 120 gives a 220×200 render texture, and an orthographic
		// size of 200 / 1536, about 0.13.
		m_glowWidth = m_spriteSource.width + glowSize;
		m_glowHeight = m_spriteSource.height + glowSize;
		
		SetSpriteTexture();
	}

	private void SetSpriteTexture()
	{
		UISpriteData atlasSprite = m_spriteSource.GetAtlasSprite();
		Texture2D blackTexture = new Texture2D(atlasSprite.width, atlasSprite.height, TextureFormat.ARGB32, false);

		for(int y=0;y<atlasSprite.height;y++)
		{
			for(int x=0;x<atlasSprite.width;x++)
			{	
				blackTexture.SetPixel(x, y, Color.black);
			}
		}

		Texture2D atlasTexture = (Texture2D)m_spriteSource.mainTexture;

		for(int y=0;y<atlasSprite.height;y++)
		{
			for(int x=0;x<atlasSprite.width;x++)
			{	
		
				// Source rows are flipped against the sprite's y: in a 1024-high atlas, a sprite
				// at y 0 with height 64 is read from rows 960 to 1023. GetPixel needs the atlas
				// texture to be readable.
				Color atlasPixel = atlasTexture.GetPixel(atlasSprite.x + x, atlasTexture.height - atlasSprite.y - atlasSprite.height + y);
				blackTexture.SetPixel(x, y, atlasPixel);
				
			}
		}

		blackTexture.Apply();

		MeshRenderer bufferRenderer = m_spriteBuffer.GetComponent<MeshRenderer>();
		bufferRenderer.enabled = true;
		bufferRenderer.material.SetTexture("_MainTex", blackTexture);
		m_spriteBuffer.transform.localScale = new Vector3(m_spriteSource.width, m_spriteSource.height, 1f);
	}

	private void InitRenderTexture()
	{
		RenderTexture glowRenderTexture = new RenderTexture(m_glowWidth, m_glowHeight, 24);
		GlowCamera.Instance.glowCamera.orthographicSize = m_glowHeight / 1536f;
		GlowCamera.Instance.glowCamera.targetTexture = glowRenderTexture;
	}

	private void SetGlowTexture()
	{
		m_uiGlowTex = GetComponentInChildren<UITexture>();

		if(m_uiGlowTex == null)
		{
			GameObject glowTextureObject = new GameObject("GlowTexture");
			glowTextureObject.transform.parent = this.transform;
			glowTextureObject.transform.localScale = Vector3.one;
			glowTextureObject.transform.localPosition = Vector3.zero;
			m_uiGlowTex = glowTextureObject.AddComponent<UITexture>();
			m_uiGlowTex.shader = glowShader;
			m_uiGlowTex.color = new Color(1f, 1f, 1f, 0f);
		}
		
		m_uiGlowTex.mainTexture = GetGlowTexture();
		m_uiGlowTex.MakePixelPerfect();

		// Once the pixels are read, the render texture is detached, released and destroyed, so
		// each build holds it only briefly.
		RenderTexture usedRenderTexture = GlowCamera.Instance.glowCamera.targetTexture;
		GlowCamera.Instance.glowCamera.targetTexture = null;
		if (usedRenderTexture != null)
		{
			usedRenderTexture.Release();
			Destroy(usedRenderTexture);
		}

		StartGlowAnimation(m_uiGlowTex.gameObject);
	}	

	private Texture2D GetGlowTexture()
	{
		Camera cameraTemp = GlowCamera.Instance.glowCamera;
		cameraTemp.enabled = true; 

		// ReadPixels copies from the active render texture, so the camera's target is made active
		// for the read and the previous one restored afterwards.
		RenderTexture tempTexture = RenderTexture.active;
		RenderTexture.active = cameraTemp.targetTexture;

		cameraTemp.Render();

		Texture2D glowTexture = new Texture2D(cameraTemp.targetTexture.width, cameraTemp.targetTexture.height);
		glowTexture.ReadPixels(new Rect(0, 0, cameraTemp.targetTexture.width, cameraTemp.targetTexture.height), 0, 0);
		glowTexture.Apply();
		
		RenderTexture.active = tempTexture;
		glowTexture.name = this.name;
		
		// Camera and quad are switched off again so they draw nothing until the next build.
		cameraTemp.enabled = false;
		GlowCamera.Instance.spriteBuffer.GetComponent<MeshRenderer>().enabled = false;

		return glowTexture;
	}	

	private void StartGlowAnimation(GameObject texture)
	{
		// An existing TweenAlpha is kept, so rebuilding does not stack tweens; the alpha swings
		// from 0.2 to 1 and back, a second each way.
		if (texture.GetComponent<TweenAlpha>() != null)
			return;
		
		TweenAlpha glowAlphaAnimation = texture.AddComponent<TweenAlpha> ();
		glowAlphaAnimation.from = 0.2f;
		glowAlphaAnimation.to = 1f;
		glowAlphaAnimation.duration = 1f;
		glowAlphaAnimation.style = UITweener.Style.PingPong;	
	}
}
