/*
 * Keeps one persistent instance that stores and restores graphics settings through PlayerPrefs:
 * quality level, frame-rate cap, UI size category, dynamic shadows and shader LOD. It also swaps
 * UI atlases for loaded prefabs. Start registers the instance and applies saved values through
 * LoadQualityLevel, falling back to first-run defaults when none exist. Each public setter applies
 * its change and then calls SaveQualityLevel. InitAtlases, called from outside, points reference
 * atlases at loaded prefabs and then waits until no texture load is pending before setting
 * AtlasesLoaded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class QualitySetter : MonoBehaviour
{
	public enum DeviceScreenSize
	{
		SMALL = 0,
		MEDIUM = 1,
		BIG = 2
	}

	private static QualitySetter s_Instance;

	private int iPhone4;

	//iPhone
private int potato = 1;
	private int iPhone5 = 3;
	
	//iPad
	private int iPadAir = 5;
	
	//iPhone
	private int iPhone4S = 1;
	private int iPhone5C = 3;
	private int iPhone5S = 5;
	
	//iPad
	private int iPad2 = 1;
	private int iPad3 = 2;
	private int iPad4 = 4;

	//all these slots are for filling the atlases.
	
	public UIAtlas MainGUIReferenceAtlas;
	
	public UIAtlas MiscReferenceAtlas;
	
	public UIAtlas BuildingsReferenceAtlas;

	public UIAtlas UnitsReferenceAtlas;
	
	public UIAtlas MarketReferenceAtlas;
	
	public UIAtlas UITexturesAtlas;
	
	public UIAtlas RenderAtlas;
	
	public UIAtlas RenderAtlas2;
	
	public UIAtlas RenderAtlas3;
	
	public UIAtlas RenderAtlas4;
	
	public UIAtlas RenderAtlas5;
	
	public UIAtlas BattleUIAtlas;
	
	public UIAtlas RadialAtlas;
	
	public UIAtlas CardStoreAtlas;
	
	public UIAtlas MainGUIReferenceAtlas_alien;
	
	public UIAtlas BuildingsReferenceAtlas_alien;
	
	public UIAtlas UnitsReferenceAtlas_alien;
	
	public UIAtlas UITexturesAtlas_alien;
	
	public UIAtlas RenderAtlas_alien;
	
	public UIAtlas RenderAtlas_alien2;
	
	public UIAtlas RenderAtlas_alien3;
	
	public UIAtlas RenderAtlas_alien4;
	
	public UIAtlas RenderAtlas_alien5;
	
	public UIAtlas BattleUIAtlas_alien;
	
	public UIAtlas CardStoreAtlas_alien;
	
	/// <summary>
	/// Six labels, indices 0 to 5, matching the range the quality setters clamp to (0 up to
	/// iPadAir, which is 5). NonSerialized keeps Unity from serializing the array, so this
	/// initializer is what is used.
	/// </summary>
	[NonSerialized]
	public string[] SettingsName = new string[] { "LOWEST", "LOW", "NORMAL", "HIGH", "VERYHIGH", "EXTREME" };

	/// <summary>
	/// Makes the atlas-name getters that test it return SD names instead of HD ones.
	/// </summary>
	private bool UseSDAtlas;
	/// <summary>
	/// Persisted as 0 or 1 under the DynamicShadows key.
	/// </summary>
	public bool DynamicShadows;
	
	/// <summary>
	/// Shader LOD bounds: ToggleShaderQuality switches between them, and LoadQualityLevel raises
	/// stored values below ShaderLODLowest up to it.
	/// </summary>
	public static readonly int ShaderLODHighest = 1000;
	public static readonly int ShaderLODLowest = 1000;

	/// <summary>
	/// Current shader LOD cap. It is saved under ShaderQuality and applied to
	/// Shader.globalMaximumLOD by SetShaderMaxLODLevel.
	/// </summary>
	private int maxShaderQuality = ShaderLODHighest;

	/// <summary>
	/// UI size category. It defaults to SMALL (0) and is stored as its integer value under
	/// DeviceSize.
	/// </summary>
	private QualitySetter.DeviceScreenSize m_DeviceScreenSize;

	/// <summary>
	/// Original replacement for each reference atlas, put back in OnDestroy.
	/// </summary>
	private Dictionary<UIAtlas, UIAtlas> referenceBackup = new Dictionary<UIAtlas, UIAtlas>();
	
	/// <summary>
	/// GameObjects destroyed together with the registered instance in OnDestroy.
	/// </summary>
	private List<GameObject> loadedReplacements = new List<GameObject>();

	/// <summary>
	/// False while LoadJPEGAtlases waits for pending loads; set to true once loadCount reaches
	/// zero.
	/// </summary>
	public bool AtlasesLoaded;
	
	/// <summary>
	/// Loaded textures keyed by the name passed to LoadAtlas, compared ordinally. Alpha lookups in
	/// LoadAtlas poll this map each frame.
	/// </summary>
	private Dictionary<string, Texture2D> atlases = new Dictionary<string, Texture2D>(StringComparer.Ordinal);
	
	/// <summary>
	/// Number of LoadAtlas coroutines still running. Each one increments it on entry and decrements
	/// it on every exit path.
	/// </summary>
	private int loadCount;

	/// <summary>
	/// Null until the first instance runs Start, and null again after that instance is destroyed.
	/// </summary>
	public static QualitySetter Instance
	{
		get
		{
			return s_Instance;
		}
	}

	public bool MetalSupported
	{
		get
		{
			return this.DynamicShadows;
		}
	}

	/// <summary>
	/// Reads the Android API level from the static int field Build.VERSION.SDK_INT through JNI.
	/// </summary>
	private static int GetSDKLevel()
	{
		IntPtr intPtr = AndroidJNI.FindClass("android/os/Build$VERSION");
		IntPtr staticFieldID = AndroidJNI.GetStaticFieldID(intPtr, "SDK_INT", "I");
		return AndroidJNI.GetStaticIntField(intPtr, staticFieldID);
	}

	/// <summary>
	/// Steps one quality level down, clamped at 0: level 3 becomes 2, and level 0 stays 0.
	/// </summary>
	public void LowerQuality()
	{
		// SafeMode is saved as 1 before anything changes and reset to 0 only after
		// SaveQualityLevel has finished. If the run stops in between, LoadQualityLevel finds 1 on
		// the next start and boots with its low fallback settings.
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		QualitySettings.SetQualityLevel(Math.Max(QualitySettings.GetQualityLevel() - 1, 0));
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Steps one level up, capped at iPadAir (5): level 4 becomes 5, and level 5 stays 5.
	/// </summary>
	public void IncreaseQuality()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		QualitySettings.SetQualityLevel(Math.Min(QualitySettings.GetQualityLevel() + 1, this.iPadAir));
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Clamps to 0..5 before applying, so SetQuality(9) applies 5 and SetQuality(-2) applies 0.
	/// </summary>
	public void SetQuality(int quality)
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		int level = Mathf.Clamp(quality, 0, this.iPadAir);
		QualitySettings.SetQualityLevel(level);
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void ToggleShaderQuality()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// Picks ShaderLODLowest when the current cap is at or above ShaderLODHighest, otherwise
		// ShaderLODHighest. The result is applied globally before it is saved.
		maxShaderQuality = (maxShaderQuality >= ShaderLODHighest) ? ShaderLODLowest : ShaderLODHighest;
		SetShaderMaxLODLevel(maxShaderQuality);
		SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public int GetShaderQuality()
	{
		return maxShaderQuality;
	}

	/// <summary>
	/// Returns the new shadow state, after it has been saved.
	/// </summary>
	public bool ToggleDynamicShadows()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		this.DynamicShadows = !this.DynamicShadows;
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
		return this.DynamicShadows;
	}

	public void LowerUISize()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// The enum is stepped as an int and clamped at 0, so SMALL stays SMALL and BIG becomes
		// MEDIUM.
		this.m_DeviceScreenSize = (QualitySetter.DeviceScreenSize)Math.Max((int)(this.m_DeviceScreenSize - 1), 0);
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void IncreaseUISize()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// Clamped at 2 (BIG): MEDIUM becomes BIG, and BIG stays BIG.
		this.m_DeviceScreenSize = (QualitySetter.DeviceScreenSize)Math.Min((int)(this.m_DeviceScreenSize + 1), 2);
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void SetUISize(QualitySetter.DeviceScreenSize size)
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// Stored as given, without the clamping the step methods apply.
		this.m_DeviceScreenSize = size;
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Switches between a 30 fps cap and -1, Unity's platform default. It returns true when the cap
	/// is now 30 (a rate of 60 becomes 30 and returns true) and false when a 30 cap is removed.
	/// Both branches save and clear SafeMode before returning.
	/// </summary>
	public bool TogglePowerConsumption()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		if (Application.targetFrameRate == 30)
		{
			Application.targetFrameRate = -1;
			this.SaveQualityLevel(-1, -1, -1);
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return false;
		}
		Application.targetFrameRate = 30;
		this.SaveQualityLevel(-1, -1, -1);
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
		return true;
	}

	/// <summary>
	/// Only the registered instance restores atlas replacements and destroys loaded objects; a
	/// duplicate removed in Start leaves them alone.
	/// </summary>
	private void OnDestroy()
	{
		if (QualitySetter.s_Instance == this)
		{
			foreach (KeyValuePair<UIAtlas, UIAtlas> current in this.referenceBackup)
			{
				// Unity's bool conversion is false for a destroyed object, so atlases destroyed in
				// the meantime are skipped.
				if (current.Key)
				{
					current.Key.replacement = current.Value;
				}
			}
			this.referenceBackup.Clear();
			foreach (GameObject current2 in this.loadedReplacements)
			{
				UnityEngine.Object.Destroy(current2);
			}
			this.loadedReplacements.Clear();
			// Clearing the static lets a later instance register in its own Start.
			QualitySetter.s_Instance = null;
		}
	}

	private void Start()
	{
		// A second instance removes its own GameObject and never initializes, so settings are
		// applied only once.
		if (QualitySetter.s_Instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		QualitySetter.s_Instance = this;
		ToolKit.DontDestroyOnLoad(base.gameObject);
		this.InitAndroid();
	}

	/// <summary>
	/// Returns early when LoadQualityLevel applied stored or safe-mode settings. Otherwise it
	/// applies first-run defaults: quality 5, SMALL UI, highest shader LOD and a 60 fps cap.
	/// </summary>
	private void InitAndroid()
	{
		if (LoadQualityLevel())
			return;
		
		int targetFramerate = 30;
		int sdkLevel = GetSDKLevel();
		
		QualitySettings.SetQualityLevel (iPadAir);
		targetFramerate = 60;
		m_DeviceScreenSize = DeviceScreenSize.SMALL;
		maxShaderQuality = ShaderLODHighest;
		
		SaveQualityLevel (-1, -1, -1);
		Application.targetFrameRate = targetFramerate;
	}



	/// <summary>
	/// Each call points one reference atlas at a loaded prefab atlas; empty slots are skipped
	/// inside ReplaceReferences. The method then starts LoadJPEGAtlases, which sets AtlasesLoaded
	/// once no LoadAtlas call is pending.
	/// </summary>
	public void InitAtlases()
	{
		this.ReplaceReferences(this.GetUITextureAtlasName(), this.UITexturesAtlas, true);
		this.ReplaceReferences(this.GetRenderAtlasName(), this.RenderAtlas, true);
		this.ReplaceReferences(this.GetMainAtlasName(), this.MainGUIReferenceAtlas, true);
		this.ReplaceReferences(this.GetMiscAtlasName(), this.MiscReferenceAtlas, true);
		this.ReplaceReferences(this.GetBuildingAtlasName(), this.BuildingsReferenceAtlas, true);
		this.ReplaceReferences(this.GetMarketAtlasName(), this.MarketReferenceAtlas, true);
		this.ReplaceReferences(this.GetUnitAtlasName(), this.UnitsReferenceAtlas, true);
		this.ReplaceReferences(this.GetBattleUIAtlasName(), this.BattleUIAtlas, true);
		this.ReplaceReferences(this.GetRadialAtlasName(), this.RadialAtlas, true);
		this.ReplaceReferences(this.GetCardStoreAtlasName(), this.CardStoreAtlas, true);
		this.ReplaceReferences(this.GetMainAtlasName_alien(), this.MainGUIReferenceAtlas_alien, true);
		this.ReplaceReferences(this.GetBuildingAtlasName_alien(), this.BuildingsReferenceAtlas_alien, true);
		this.ReplaceReferences(this.GetUnitAtlasName_alien(), this.UnitsReferenceAtlas_alien, true);
		this.ReplaceReferences(this.GetUITextureAtlasName_alien(), this.UITexturesAtlas_alien, true);
		this.ReplaceReferences(this.GetRenderAtlasName_alien(), this.RenderAtlas_alien, true);
		this.ReplaceReferences(this.GetCardStoreAtlasName_alien(), this.CardStoreAtlas_alien, true);
		base.StartCoroutine(this.LoadJPEGAtlases());
	}

	/// <summary>
	/// Bundle loads drop the Atlas/ prefix (Atlas/UnitsHD becomes UnitsHD) and pass the string
	/// atlas as the second argument; Resources loads use the full path. A missing or non-GameObject
	/// result logs an error and leaves the atlas's current replacement unchanged.
	/// </summary>
	private void ReplaceReferences(string atlasName, UIAtlas atlas, bool fromBundle = true)
	{
		if (atlas == null)
		{
			return;
		}
		GameObject gameObject = null;
		if (fromBundle)
		{
			gameObject = (ResourceManager.Load(atlasName.Replace("Atlas/", string.Empty), "atlas") as GameObject);
		}
		else
		{
			gameObject = (Resources.Load(atlasName, typeof(GameObject)) as GameObject);
		}
		if (gameObject == null)
		{
			Debug.LogError("Couldn't load " + atlasName);
			return;
		}
		atlas.replacement = gameObject.GetComponent<UIAtlas>();
	}

	private IEnumerator LoadJPEGAtlases()
	{
		AtlasesLoaded = false;
		var watch = Stopwatch.StartNew();
		Debug.Log("Started loading UI textures");
		yield return null;
		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.Begin("LoadUIAtlases", 1f);
		}
		// The stopwatch restarts here, so the logged time covers only the wait for pending loads
		// and not the first frame.
		watch.Reset();
		watch.Start();
		// Polls once per frame until every LoadAtlas coroutine has decremented loadCount.
		while(loadCount > 0)
		{
			yield return null;	
		}
		// Milliseconds times 0.001 gives seconds, so 1500 ms logs as 1.5.
		Debug.Log("Finished loading UI textures in "+watch.ElapsedMilliseconds*0.001f+" seconds.");
		AtlasesLoaded = true;
		// Reassigning Faction to its current value runs its setter again, now that AtlasesLoaded
		// is true.
		DeltaDNA.Singleton<GameManager>.Instance.Faction = DeltaDNA.Singleton<GameManager>.Instance.Faction;
	}

	/// <summary>
	/// A non-empty alpha must name a file that a separate LoadAtlas call stores in atlases. This
	/// call waits until that name appears, so if it is never loaded the coroutine never ends,
	/// loadCount stays above zero and LoadJPEGAtlases stays in its loop.
	/// </summary>
	IEnumerator LoadAtlas(string name, UIAtlas target = null, string alpha = null)
	{
		loadCount++;
		string file = Path.Combine(Application.streamingAssetsPath, name);
		if (!file.Contains("://")) file = "file://" + file;
		Debug.Log("Loading file "+file+" at frame "+Time.frameCount);
		WWW www = new WWW(file);
		while(!www.isDone){}
		Debug.Log("Loaded file "+file+" at frame "+Time.frameCount);
		if (!string.IsNullOrEmpty(www.error)) 
		{
			Debug.LogError(www.error);
			www.Dispose();
			loadCount--;
			yield break;
		}
		Texture2D tex = www.textureNonReadable;
		if(tex)
		{
			// A repeated name replaces the earlier texture rather than making Add throw.
			if(atlases.ContainsKey(name))
			{
				atlases[name] = tex;
			}else
			{
				atlases.Add(name, tex);
			}
			if(target)
			{
				// Works on a copy, so the texture change lands only on the new material assigned
				// to this atlas. The hide flags keep the runtime copy out of saved scenes and
				// builds.
				Material mat = new Material(target.spriteMaterial);
				mat.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
				mat.SetTexture("_MainTex", tex);
				target.spriteMaterial = mat;
				if(!string.IsNullOrEmpty(alpha))
				{
					// Uses a white mask until the named alpha texture is available.
					mat.SetTexture("_MaskTex", Texture2D.whiteTexture);
					Texture2D alphaTex;
					while(!atlases.TryGetValue(alpha, out alphaTex))
					{
						yield return null;
					}
					// The entry can exist yet hold null; the error is logged and the null is still
					// assigned.
					if(alphaTex == null)
					{
						Debug.LogError("Alpha texture is null "+alpha);
					}
					Debug.Log("Alpha for "+file+" set at frame "+Time.frameCount);
					mat.SetTexture("_MaskTex", alphaTex);
				}else
				{
					Debug.Log("No alpha for "+file+" at frame "+Time.frameCount);
				}
			}
		}else
		{
			Debug.LogError("Texture failed to load "+file);
		}
		// Dispose and the decrement also run after a failed texture, so loadCount stays balanced.
		www.Dispose();
		loadCount--;
		Debug.Log(file+" loaded at frame "+Time.frameCount);
	}

	/// <summary>
	/// The name getters return paths under Atlas/, a prefix ReplaceReferences strips for bundle
	/// loads. Getters that test UseSDAtlas pick SD or HD variants.
	/// </summary>
	private string GetMarketAtlasName()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/MarketSD";
		}
		return "Atlas/MarketHD";
	}

	private string GetUnitAtlasName()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/UnitsSD";
		}
		return "Atlas/UnitsHD";
	}

	private string GetUnitAtlasName_alien()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/UnitsSD_alien";
		}
		return "Atlas/UnitsHD_alien";
	}

	private string GetBattleUIAtlasName()
	{
		return "Atlas/BattleUIAtlas_Human_HD";
	}

	private string GetBattleUIAtlasName_alien()
	{
		return "Atlas/BattleUIAtlas_Alien_HD";
	}

	private string GetCardStoreAtlasName()
	{
		return "Atlas/CardStoreAtlas";
	}

	private string GetCardStoreAtlasName_alien()
	{
		return "Atlas/Alien_CardStoreAtlas";
	}

	private string GetRadialAtlasName()
	{
		return "Atlas/radialAtlas";
	}

	private string GetBuildingAtlasName()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/BuildingIcon";
		}
		return "Atlas/BuildingIcon";
	}

	private string GetBuildingAtlasName_alien()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/BuildingIcon_Alien";
		}
		return "Atlas/BuildingIcon_Alien";
	}

	private string GetMainAtlasName()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/GUIAtlasNewSD";
		}
		return "Atlas/GUIAtlasNewHD";
	}

	private string GetMainAtlasName_alien()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/GUIAtlasNewSD_alien";
		}
		return "Atlas/GUIAtlasNewHD_alien";
	}

	private string GetMiscAtlasName()
	{
		if (this.UseSDAtlas)
		{
			return "Atlas/MiscAtlasSD";
		}
		return "Atlas/MiscAtlasHD";
	}

	private string GetUITextureAtlasName()
	{
		return "Atlas/UITexturesHD";
	}

	private string GetUITextureAtlasName_alien()
	{
		return "Atlas/Alien_UITexturesHD";
	}

	private string GetRenderAtlasName()
	{
		return "Atlas/RenderAtlasHD";
	}

	private string GetRenderAtlas2Name()
	{
		return "Atlas/RenderAtlasHD2";
	}

	private string GetRenderAtlas3Name()
	{
		return "Atlas/RenderAtlasHD3";
	}

	private string GetRenderAtlas4Name()
	{
		return "Atlas/RenderAtlasHD4";
	}

	private string GetRenderAtlas5Name()
	{
		return "Atlas/RenderAtlasHD5";
	}

	private string GetRenderAtlasName_alien()
	{
		return "Atlas/Alien_RenderAtlasHD";
	}

	private string GetRenderAtlas2Name_alien()
	{
		return "Atlas/Alien_RenderAtlasHD2";
	}

	private string GetRenderAtlas3Name_alien()
	{
		return "Atlas/Alien_RenderAtlasHD3";
	}

	private string GetRenderAtlas4Name_alien()
	{
		return "Atlas/Alien_RenderAtlasHD4";
	}

	private string GetRenderAtlas5Name_alien()
	{
		return "Atlas/Alien_RenderAtlasHD5";
	}

	/// <summary>
	/// A value of -1 derives the cap from the current quality level: a level at or above
	/// ShaderLODHighest selects the highest, otherwise the lowest. Shader.globalMaximumLOD then
	/// excludes subshaders whose LOD exceeds the cap.
	/// </summary>
	private void SetShaderMaxLODLevel(int maxLODLevel = -1)
	{
		if(maxLODLevel == -1)
		{
			maxLODLevel = (QualitySettings.GetQualityLevel() >= ShaderLODHighest) ? ShaderLODHighest : ShaderLODLowest;
		}
		Debug.Log("Setting shader LOD level to "+maxLODLevel);
		Shader.globalMaximumLOD = maxLODLevel;
	}

	public int GetQualityLevel()
	{
		return QualitySettings.GetQualityLevel();
	}

	/// <summary>
	/// Returns potato, which is 1.
	/// </summary>
	public int GetQualityForTargetDevice()
	{
		return potato;
	}

	public DeviceScreenSize GetDeviceScreenSize()
	{
		return m_DeviceScreenSize;
	}

	/// <summary>
	/// Always returns -1.
	/// </summary>
	public int GetiOSVersion()
	{
		int version = -1;
		return version;
	}

	/// <summary>
	/// Each -1 argument is replaced by the current value, so SaveQualityLevel(2) stores quality 2
	/// with the current frame rate and UI size. Shadows and shader quality always come from the
	/// fields.
	/// </summary>
	public void SaveQualityLevel(int qLevel = -1, int frameRate = -1, int deviceSize = -1)
	{
		if(qLevel == -1)
		{
			qLevel = QualitySettings.GetQualityLevel();
		}
		if(frameRate == -1)
		{
			frameRate = Application.targetFrameRate;
		}
		if(deviceSize == -1)
		{
			deviceSize = (int)m_DeviceScreenSize;
		}
		PlayerPrefs.SetInt("QualityLevel", qLevel);
		PlayerPrefs.SetInt("TargetFrameRate", frameRate);
		PlayerPrefs.SetInt("DeviceSize", deviceSize);
		PlayerPrefs.SetInt("DynamicShadows", Convert.ToInt32(this.DynamicShadows));
		PlayerPrefs.SetInt("ShaderQuality", maxShaderQuality);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Returns true when settings were applied from safe mode or from stored keys. Returns false
	/// when any of the four required keys is missing, so the caller applies defaults.
	/// </summary>
	public bool LoadQualityLevel()
	{
		//check if we had problems loading the persistent data. If so, use a safe boot.
		if(PlayerPrefs.HasKey("SafeMode") && PlayerPrefs.GetInt("SafeMode") == 1)
		{
			// Safe boot uses lowest quality, 30 fps, MEDIUM UI, no shadows and the lowest shader
			// LOD. These values are not written to the stored keys here, so they outlast this run
			// only if SaveQualityLevel is called later.
			QualitySettings.SetQualityLevel(0);
			Application.targetFrameRate = 30;
			m_DeviceScreenSize = DeviceScreenSize.MEDIUM;
			this.DynamicShadows = false;
			maxShaderQuality = ShaderLODLowest;
			SetShaderMaxLODLevel(maxShaderQuality);
			// Clearing the flag makes the following start try the stored settings again.
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return true;
		}else if(PlayerPrefs.HasKey("QualityLevel") &&
		   PlayerPrefs.HasKey("TargetFrameRate") &&
		   PlayerPrefs.HasKey("DeviceSize") &&
		   PlayerPrefs.HasKey("DynamicShadows"))
		{
			// The flag stays raised while stored values are applied; if applying them stops the
			// run, the next start takes the safe branch.
			PlayerPrefs.SetInt("SafeMode", 1);
			PlayerPrefs.Save();

			QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("QualityLevel"));
			Application.targetFrameRate = PlayerPrefs.GetInt("TargetFrameRate");
			m_DeviceScreenSize = (DeviceScreenSize)PlayerPrefs.GetInt("DeviceSize");
			this.DynamicShadows = Convert.ToBoolean(PlayerPrefs.GetInt("DynamicShadows"));
			// ShaderQuality is optional; without it the field keeps its current value. Stored
			// values below ShaderLODLowest are raised to it.
			if(PlayerPrefs.HasKey("ShaderQuality"))
			{
				maxShaderQuality = PlayerPrefs.GetInt("ShaderQuality");
				if(maxShaderQuality < ShaderLODLowest)
				{
					maxShaderQuality = ShaderLODLowest;
				}
			}
			SetShaderMaxLODLevel(maxShaderQuality);
			Debug.Log("Loaded quality levels:"+
				"\n  QualityLevel: "+QualitySettings.GetQualityLevel()+
				"\n  Target Frame Rate: "+Application.targetFrameRate+
				"\n  Device Screen Size: "+m_DeviceScreenSize.ToString()+
				"\n  Dynamic Shadows: "+(this.DynamicShadows ? "enabled" : "disabled")+
				"\n Shader Quality: "+maxShaderQuality);
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return true;
		}
		return false;
	}
}
