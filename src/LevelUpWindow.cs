/*
 * Runs a level-up popup. Start finds its child widgets by name and hides the feathers, wings,
 * logos, reward icons and close button with zero fill or zero alpha. It also points two blur
 * cameras at new 1024x1024 render textures, with Show3 showing the second one live. One second
 * later the run coroutine plays Level_Up_Grow. Level_Up_Even0 shows the first render texture live
 * on Show1, and Level_Up_Even1 freezes a copy of it there while Show2 keeps the live one. On
 * destruction, m_onPanelCloseCb receives the stored level and the render textures are released.
 */
using System;
using DeltaDNA;
using UnityEngine;
using UnitySampleAssets.ImageEffects;

public class LevelUpWindow : MonoBehaviour
{
    public UILabel m_TitleLabel;
    public UILabel m_LevelLabel;
    public UILabel m_GoldLabel;
    public UILabel m_SkullLabel;
    public UILabel m_RumLabel;
    public GameObject m_GoldImage;
    public GameObject m_SkullImage;
    public GameObject m_RumImage;
    public GameObject m_gradientBG;

    /// <summary>
    /// Invoked from OnDestroy with the value given to SetLevel, or 0 if SetLevel was never called.
    /// </summary>
    public Action<int> m_onPanelCloseCb;
    
    private GameObject _close;
    private GameObject _rewards;
    private Animation _anim;
    private AwesomeGUIAnimations m_GUIAnimator;

    private GameObject m_goFeatherR;
    private GameObject m_goFeatherL;
    private GameObject m_goFeatherC;
    private GameObject m_goBigLogo;
    private GameObject m_goLogo;
    private GameObject m_goWingRight;
    private GameObject m_goWingLeft;

    private UISprite m_featherR;
    private UISprite m_featherL;
    private UISprite m_featherC;
    private UISprite m_bigLogo;
    private UISprite m_logo;
    private UISprite m_WingRight;
    private UISprite m_WingLeft;

    private Camera m_CameraBlur1;
    private Camera m_CameraBlur2;

    private RenderTexture m_RenderTexture1;
    private RenderTexture m_RenderTexture2;

    private GameObject m_Show1;
    private GameObject m_Show2;
    private GameObject m_Show3;

    private BlurOptimized m_BlurOptimized;

    public GameObject VFX;

    private Texture2D m_Texture1;
    private Texture2D m_Texture2;

    /// <summary>
    /// Only stored here; it is handed back through m_onPanelCloseCb when the window is destroyed.
    /// </summary>
    private int m_Level;
	
	private void OnDestroy()
	{
		if(m_onPanelCloseCb != null)
		{
			m_onPanelCloseCb(m_Level);
		}

		// Level_Up_Even1 leaves RenderTexture.active pointing at m_RenderTexture1, so it is
		// cleared before the textures are destroyed.
		if (RenderTexture.active == m_RenderTexture1 || RenderTexture.active == m_RenderTexture2)
		{
			RenderTexture.active = null;
		}
		if (m_RenderTexture1 != null)
		{
			Destroy(m_RenderTexture1);
		}
		if (m_RenderTexture2 != null)
		{
			Destroy(m_RenderTexture2);
		}
	}

	private void Start()
    {
        _anim = GetComponent<Animation>();
        // CloseButton and Container may be absent and are then stored as null. The other children
        // used below, including the close button's image and label, must exist, since their
        // objects or components are read directly.
        Transform child = transform.FindChild("CloseButton");
        _close = child != null ? child.gameObject : null;
        child = transform.FindChild("Container");
        _rewards = child != null ? child.gameObject : null;
        
        // Zero fill amount and zero alpha keep these parts invisible until the animation reveals
        // them.
        m_goFeatherR = transform.FindChild("feather_right").gameObject;
		m_featherR = m_goFeatherR.GetComponent<UISprite>();
		m_featherR.fillAmount = 0f;
        
        m_goFeatherL = transform.FindChild("feather_left").gameObject;
		m_featherL = m_goFeatherL.GetComponent<UISprite>();
        m_featherL.fillAmount = 0f;
        
        m_goFeatherC = transform.FindChild("feather_center").gameObject;
		m_featherC = m_goFeatherC.GetComponent<UISprite>();
        m_featherC.fillAmount = 0f;
        
        m_goBigLogo = transform.FindChild("BigLogo").gameObject;
		m_bigLogo = m_goBigLogo.GetComponent<UISprite>();
		m_bigLogo.color = new Color(1f, 1f, 1f, 0f);
        
        m_goLogo = transform.FindChild("Logo").gameObject;
		m_logo = m_goLogo.GetComponent<UISprite>();
		m_logo.color = new Color(1f, 1f, 1f, 0f);
        
        m_goWingRight = transform.FindChild("Wing_right").gameObject;
		m_WingRight = m_goWingRight.GetComponent<UISprite>();
		m_WingRight.fillAmount = 0f;
        
        m_goWingLeft = transform.FindChild("Wing_left").gameObject;
		m_WingLeft = m_goWingLeft.GetComponent<UISprite>();
		m_WingLeft.fillAmount = 0f;
        
        m_GoldImage.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0f);
        m_SkullImage.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0f);
        m_RumImage.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0f);

        transform.FindChild("CloseButton/Button_Group/button_image").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0f);
        transform.FindChild("CloseButton/Button_Group/Label").GetComponent<UILabel>().color = new Color(1f, 1f, 1f, 0f);

        m_CameraBlur1 = transform.FindChild("Camera_Blur_1").GetComponent<Camera>();
        m_CameraBlur2 = transform.FindChild("Camera_Blur_2").GetComponent<Camera>();

		m_Show1 = transform.FindChild("Show1").gameObject;
		m_Show2 = transform.FindChild("Show2").gameObject;
		m_Show3 = transform.FindChild("Show3").gameObject;

		// Each camera renders into its own 1024x1024 ARGB32 texture with a 16-bit depth buffer;
		// both are destroyed in OnDestroy.
		m_RenderTexture1 = new RenderTexture(1024, 1024, 16, RenderTextureFormat.ARGB32);
		m_RenderTexture2 = new RenderTexture(1024, 1024, 16, RenderTextureFormat.ARGB32);

		m_CameraBlur1.targetTexture = m_RenderTexture1;
		m_CameraBlur2.targetTexture = m_RenderTexture2;

		// Show3 displays the second camera's output live from the start; Show1 and Show2 get
		// textures only through the Level_Up_Even methods.
		m_Show3.GetComponent<UITexture>().mainTexture = m_RenderTexture2;

        // The Aliens faction gets the gradient background here and no VFX in LevelUPAnimOK.
        if( GameManager.Instance.Faction == Faction.ALIENS )
        {           
            m_gradientBG.SetActive( true );
        }

		// Started by name, so Level_Up_Grow begins one second after Start.
		StartCoroutine("run");
    }

    public void SetTitleText(string text)
    {
        if (m_TitleLabel != null)
        {
            m_TitleLabel.text = text;
        }
    }

    public void SetLevel(int level)
    {
        m_Level = level;
    }

    public void SetLevelText(string text)
    {
        if (m_LevelLabel != null)
        {
            m_LevelLabel.text = text;
        }
    }

    internal void SetRewards(int gold, int rum, int skulls)
    {
        if (m_GoldLabel)
        {
            m_GoldLabel.text = gold.ToString();
        }
        if (m_SkullLabel)
        {
            // A zero or negative skull reward hides both the skull label and its icon instead of
            // showing 0; gold and rum are shown as given.
            if (skulls > 0 )
            {
                m_SkullLabel.text = skulls.ToString();
            }
            else
            {
                NGUITools.SetActive(m_SkullLabel.gameObject, false);
                if 	( m_SkullImage)
                {
                    NGUITools.SetActive(m_SkullImage, false);
                }
            }
        }

        if (m_RumLabel)
        {
            m_RumLabel.text = rum.ToString();
        }
    }

	private System.Collections.IEnumerator run()
	{
        yield return new WaitForSeconds(1f);

		if (_anim != null)
        {
            _anim.Play("Level_Up_Grow");
        }
	}

	public void Level_Up_Even0()
	{
		m_Show1.GetComponent<UITexture>().mainTexture = m_RenderTexture1;
    }

	/// <summary>
	/// Copies the current frame of m_RenderTexture1. ReadPixels reads from RenderTexture.active, so
	/// that texture is made active first, and Apply uploads the pixels. Show1 then keeps this
	/// frozen frame while Show2 shows the live texture.
	/// </summary>
	public void Level_Up_Even1()
	{
        m_goLogo.SetActive(true);

		RenderTexture.active = m_RenderTexture1;
		// Each call allocates a new Texture2D sized like the render texture, 1024x1024.
		m_Texture1 = new Texture2D(m_RenderTexture1.width, m_RenderTexture1.height);
        m_Texture1.ReadPixels(new Rect(0, 0, m_RenderTexture1.width, m_RenderTexture1.height), 0, 0);
		m_Texture1.Apply();

		m_Show1.GetComponent<UITexture>().mainTexture = m_Texture1;
		m_Show2.GetComponent<UITexture>().mainTexture = m_RenderTexture1;
	}

	/// <summary>
	/// Turns on VFX when it is set, except for the Aliens faction; a missing GameManager instance
	/// does not block it.
	/// </summary>
	public void LevelUPAnimOK()
	{
        // No VFX for Aliens
        if( GameManager.Instance != null &&
            GameManager.Instance.Faction == Faction.ALIENS )
        {
            return;
        }

        if( VFX != null )
		    VFX.SetActive( true );
	}
}
