/*
 * Picks a render quality tier for the running device and applies it to whichever environment is
 * current. LoadDeviceRenderSettings chooses a tier name, either from the inspector override or
 * from a device and GPU lookup, and takes that tier's block from the render settings JSON.
 * SetupEnvironment reads the current environment's LOD, hidden and reflected layers, reflection
 * quality, slow flag and MSAA from that block. It then applies the named Unity quality level,
 * configures the planar reflection manager, adjusts the "DC" camera culling mask and loads the
 * environment's ShaderGlobals asset. The singleton is created on demand by Instance, and
 * LoadEnvironmentSettings is the call for switching environments.
 */
using UnityEngine;
using System.Collections;



public class RenderQualitySettings : MonoBehaviour
{	
	/// <summary>
	/// Values start at 10004 and run in the same order as EBG_ANDROID, so the cast in
	/// LoadDeviceRenderSettings maps each override to the same-named tier; both enums must stay
	/// aligned.
	/// </summary>
	public enum EBG_PLATFORM_OVERRIDE
	{
		//Android
		base1x = 10004,
		base2x,
		
		low1x,
		low2x,
		low4x,
		
		med1x,
		med2x,
		med4x,
		
		medhigh1x,
		medhigh2x,
		medhigh4x,
		
		high1x,
		high2x,
		high4x,
		
		higher1x,
		higher2x,
		higher4x,
		
		max1x,
		max2x,
		max4x,

		NoOverride
	}
	
	public RenderQualitySettings.EBG_PLATFORM_OVERRIDE PlatformOverride = EBG_PLATFORM_OVERRIDE.NoOverride;
	
	/// <summary>
	/// ToString of a member builds JSON keys such as "lod.CITY", and its lowercase form builds
	/// ShaderGlobals asset paths such as "RenderSettings/city_render_settings".
	/// </summary>
	public enum EBG_ENV
	{
		GARAGE,
		CITY,
		TUNNEL,
		WAREHOUSE,
        RUNWAY,

		COUNT
	}
	
	/// <summary>
	/// Member names are used as top-level keys in the RenderSettingsAndroid JSON and are parsed
	/// from mapping strings with Enum.Parse, so renaming one breaks both lookups.
	/// </summary>
	public enum EBG_ANDROID
	{
		base1x = 10004,
		base2x,
		
		low1x,
		low2x,
		low4x,
		
		med1x,
		med2x,
		med4x,
		
		medhigh1x,
		medhigh2x,
		medhigh4x,
		
		high1x,
		high2x,
		high4x,
		
		higher1x,
		higher2x,
		higher4x,
		
		max1x,
		max2x,
		max4x
	}
	
	public enum EBG_IOS
	{
		Unknown = 0,
		iPodTouch1Gen = 4,
		iPodTouch2Gen = 5,
		iPodTouch3Gen = 6,
		iPodTouch4Gen = 9,
		iPodTouch5Gen = 14,
		iPad1Gen = 7,
		iPad2Gen = 10,
		iPad3Gen = 12,
		iPad4Gen = 16,
		iPadAir = 19,
		iPadMini1Gen = 15,
		iPadMini2Gen = 20,
		iPhone = 1,
		iPhone3G = 2,
		iPhone3GS = 3,
		iPhone4 = 8,
		iPhone4S = 11,
		iPhone5 = 13,
		iPhone5C = 17,
		iPhone5S = 18,
		
		iPhoneUnknown = 10001,
		iPadUnknown = 10002,
		iPodTouchUnknown = 10003,
	}
	
	public enum EBG_WEB
	{
		WebLow = 10024,
		WebHigh
	}

	/// <summary>
	/// Values pass through SnowManager.RemapLOD and end up in Shader.globalMaximumLOD.
	/// </summary>
	public enum EBG_LOD
	{
		_100 = 100,
		_200 = 200,
		_300 = 300,
		_400 = 400,
		_500 = 500,
		_600 = 600,
		_700 = 700
	}

	public enum EBG_MSAA
	{
		x1 = 1,
		x2 = 2,
		x4 = 4
	}
	
	private PlanarReflectionManager.REFLECTION_QUALITY m_platformReflectionQuality;
	private EBG_LOD    m_LOD;
	private EBG_MSAA    m_MSAA 					= EBG_MSAA.x1;
	private EBG_ENV    m_environmentSetting 	= EBG_ENV.GARAGE;
	
	private bool       m_packUVs				= false;
	
	private string     m_QualitySettingsName = null;
	private ShaderGlobals m_ShaderGlobal = null;
	private Hashtable   m_RenderSettings = null;
	private bool m_isInitialized = false;
	public bool m_showOnStart = false;
	
	/// <summary>
	/// Holds the environment-plus-snow key of the loaded ShaderGlobals, so SetupShaderGlobals
	/// reloads only when that key changes.
	/// </summary>
	private string last_env_key = string.Empty;
	
	static string m_platformInfoDEBUG;
	private static RenderQualitySettings _this = null;
	/// <summary>
	/// AddComponent runs Awake immediately, and Awake assigns _this, so the getter returns the
	/// component it just created.
	/// </summary>
	public static RenderQualitySettings Instance
	{
		get
		{
			if (_this == null)
			{
				GameObject prefabInstance = new GameObject("RenderQualitySettings");
				prefabInstance.AddComponent<RenderQualitySettings>();
				DontDestroyOnLoad(prefabInstance);
			}			
		return _this;
		}	
	}

    private static bool s_isSlowDevice = false;
    public static bool IsSlowDevice() { return s_isSlowDevice; }

	public static LayerMask m_platformHiddenLayerMask = 0;
	/// <summary>
	/// Keeps the previous hidden mask so SetCullingMasks can turn those layers back on before
	/// hiding the new set.
	/// </summary>
	private static LayerMask m_lastPlatformHiddenLayerMask = 0;

	private EBG_ANDROID m_qualitySetting;
	private static LayerMask m_platformReflectionLayerMask = 0;
	public EBG_ANDROID QualitySetting(){ return m_qualitySetting; }
	public bool IsInitialized() { return m_isInitialized; }
		
	/// <summary>
	/// A second instance is logged but still replaces _this.
	/// </summary>
	void Awake()
	{
		if(_this != null)
			EB.Debug.LogError("More than one RenderQualitySettings");
		
		_this = this;
	}
	
	/// <summary>
	/// m_isInitialized becomes true only when a Unity quality level name matches. Until then, every
	/// frame resets to GARAGE and reruns the full setup before reflections render.
	/// </summary>
	void LateUpdate()
	{
		if (!m_isInitialized)
		{
			m_environmentSetting = EBG_ENV.GARAGE;
			SetupEnvironment();
		}
		
		PlanarReflectionManager.Instance.Render(m_environmentSetting);
	}
		
	/// <summary>
	/// Runs setup once, and DontDestroyOnLoad keeps this object alive across scene loads.
	/// </summary>
	private IEnumerator Start()
	{ 
		//platform override done in SetupEnvironment
        SetupEnvironment();
		
		DontDestroyOnLoad( gameObject );
		yield break;
	}
	
	/// <summary>
	/// The settings are cached and reread only on forceReload. Mapping keys are tried in order:
	/// device plus GPU, then device alone, then GPU alone, then base1x. For example, a mapping
	/// value "med2x" parses to med2x, while an unparsable value falls back to base1x in the catch
	/// block.
	/// </summary>
	void LoadDeviceRenderSettings(bool forceReload)
	{
		if(m_RenderSettings == null || forceReload)
		{
			
			m_qualitySetting = EBG_ANDROID.max1x;
            if (PlatformOverride != EBG_PLATFORM_OVERRIDE.NoOverride)
			{
				m_qualitySetting = (EBG_ANDROID)PlatformOverride;
			}
			else
			{
				TextAsset mappingJson = EB.Assets.Load ("DeviceMappingAndroid", typeof(TextAsset)) as TextAsset;
				Hashtable mapping = EB.JSON.Parse (mappingJson.text) as Hashtable;
				// The bundled mapping is the fallback when login data has no "device_mapping"
				// object.
				mapping = EB.Dot.Object("device_mapping",EB.Sparx.Hub.Instance.LoginManager.LoginData,mapping);
				string name = SystemInfo.deviceModel.ToLower ();
				string gpu = SystemInfo.graphicsDeviceName.ToLower ();
				string qs = EB.Dot.String ("device." + name + ".gpu." + gpu, mapping, "MISSING");
				if (qs == "MISSING"){
					qs = EB.Dot.String ("device." + name + ".qs", mapping, "MISSING");
					if (qs == "MISSING")
					{
						qs = EB.Dot.String ("gpu." + gpu + ".qs", mapping, "MISSING");
						if (qs == "MISSING")
						{
							qs = EBG_ANDROID.base1x.ToString(); // by default
							EB.Debug.Log("No device or GPU mapping, using Base1x");
						}
						else
						{
							EB.Debug.Log("Found GPU mapping " + qs);
						}
					}
					else
					{
						EB.Debug.Log("Found device mapping " + qs);
					}
				}
				else
				{
					EB.Debug.Log("Found device and gpu mapping " + qs);
				}
				
				try
				{
					m_qualitySetting = (EBG_ANDROID)System.Enum.Parse(typeof(EBG_ANDROID), qs);
				}
				catch(System.Exception){
					m_qualitySetting = EBG_ANDROID.base1x;
				}
			}

			TextAsset renderSettingsJson = EB.Assets.Load ("RenderSettingsAndroid",typeof(TextAsset)) as TextAsset;
			Hashtable renderSettings = EB.JSON.Parse (renderSettingsJson.text) as Hashtable;
			// This is null when the tier has no block, which sends SetupEnvironment into its
			// hardcoded low profile.
			m_RenderSettings = EB.Dot.Object(m_qualitySetting.ToString(), renderSettings, null);
		}
	}

	void SetupEnvironment(bool forceReload = false)
	{
		LoadDeviceRenderSettings(forceReload);
		
		if (m_RenderSettings != null)
		{
			const string extra = "High";
		
			m_QualitySettingsName = EB.Dot.String ("qs", m_RenderSettings, extra);
			// A missing lod key gives 500 before the remap.
			m_LOD = (EBG_LOD)SnowManager.Instance.RemapLOD((EBG_LOD)EB.Dot.Integer ("lod."+m_environmentSetting.ToString(), m_RenderSettings, 500));

			ArrayList hiddenTypes = EB.Dot.Array ("hide."+m_environmentSetting.ToString(), m_RenderSettings, null);
			// Each layer name sets its bit; a layer at index 9 adds 1<<9 = 512.
			m_lastPlatformHiddenLayerMask = m_platformHiddenLayerMask;
			m_platformHiddenLayerMask = 0;
            foreach (string layerName in hiddenTypes){
                m_platformHiddenLayerMask |= (1<<LayerMask.NameToLayer(layerName));
            }
			
			ArrayList reflectionTypes = EB.Dot.Array ("reflect."+m_environmentSetting.ToString(), m_RenderSettings, null );
			m_platformReflectionLayerMask = 0; 
			foreach ( string layerName in reflectionTypes ) {
				m_platformReflectionLayerMask |= (1<<LayerMask.NameToLayer(layerName));
			}
			
			m_platformReflectionQuality = (PlanarReflectionManager.REFLECTION_QUALITY) EB.Dot.Integer("reflectionq", m_RenderSettings, 0);
			
			s_isSlowDevice = EB.Dot.Bool("slow", m_RenderSettings, false);

			// A missing msaa key gives 0, which SetQualitySetting writes straight into
			// QualitySettings.antiAliasing.
			m_MSAA = (EBG_MSAA)EB.Dot.Integer ("msaa", m_RenderSettings, 0);
		}
		else
		{//any platform not in the JSON
			// Fixed low profile: "Low" quality level, LOD 100 after remapping, no reflected
			// layers, six layers hidden and the slow-device flag set.
			EB.Debug.Log (m_qualitySetting + " could not be found in render settings");
			m_QualitySettingsName = "Low";
			m_LOD = (EBG_LOD)SnowManager.Instance.RemapLOD(EBG_LOD._100);
			QualitySettings.antiAliasing = 1;
			m_platformHiddenLayerMask = 0;
            string[] hideLow = "blur,road_decal,props,fx,light_blooms,crowd".Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			m_platformReflectionLayerMask = 0;
            foreach (string layerName in hideLow){
                m_platformHiddenLayerMask |= (1<<LayerMask.NameToLayer(layerName));
			}
			s_isSlowDevice = true;
		}
		
        // If the quality name is not found, the "High" defaults are applied instead of the
        // computed LOD.
        if (SetQualitySetting())
		{
		    Shader.globalMaximumLOD = (int)m_LOD;
		}
        else
		{
            EB.Debug.LogError("Unknow Quality Settings " + m_QualitySettingsName);
			SetDefaultQualitySettings();
		}
		
		// Init runs only when some layer reflects, but SetLayerMask always runs, so a zero mask
		// clears reflected layers.
		if(m_platformReflectionLayerMask != 0){
			PlanarReflectionManager.Instance.Init(m_platformReflectionQuality);
		}
		PlanarReflectionManager.Instance.SetLayerMask(m_platformReflectionLayerMask);
		
		SetCullingMasks();
		
		SetupShaderGlobals();
	}
	
	/// <summary>
	/// antiAliasing is forced to 1 after SetQualitySetting has applied m_MSAA.
	/// </summary>
	void SetDefaultQualitySettings()
	{
		m_QualitySettingsName = "High";
        if (!SetQualitySetting())
		{
            EB.Debug.LogError("Unknow High Quality Settings!");
		}
		
	    Shader.globalMaximumLOD = (int)SnowManager.Instance.RemapLOD(EBG_LOD._500);
		QualitySettings.antiAliasing = 1;
	}
	
	/// <summary>
	/// Matches names exactly and case-sensitively against Unity's quality levels. On a match it
	/// applies the level with expensive changes, sets MSAA and marks the class initialized.
	/// </summary>
	bool SetQualitySetting()
	{
	    string[] qualitySettingNames = QualitySettings.names;
        for (int q = 0; q < qualitySettingNames.Length; ++q)
		{
            if (m_QualitySettingsName.Equals(qualitySettingNames[ q ]))
			{
                QualitySettings.SetQualityLevel(q, true);
				QualitySettings.antiAliasing = (int)m_MSAA;
				m_isInitialized = true;
                return true;
			}
		}
        return false;
	}
	
	/// <summary>
	/// OR restores the previously hidden layers, then AND NOT hides the current ones. Example: last
	/// 0110, new 0011, culling 1001 → 1111 → 1100.
	/// </summary>
	void SetCullingMasks ()
	{
		GameObject DC = GameObject.Find("DC");
		if (DC != null && DC.camera != null )
		{
			DC.camera.cullingMask |= (int)m_lastPlatformHiddenLayerMask;
			DC.camera.cullingMask &= ~((int)m_platformHiddenLayerMask);
			SnowManager.Instance.SetDCCamera (DC);
		}
	}
		
	void SetupShaderGlobals()
	{
		// Exactly one of the two keywords is enabled at a time.
		Shader.EnableKeyword ( m_packUVs ? "PACK_UVS":"DONT_PACK_UVS");
		Shader.DisableKeyword ( m_packUVs ? "DONT_PACK_UVS":"PACK_UVS");
		
		string env_name = m_environmentSetting.ToString ().ToLower ();
		string env_key = env_name + (SnowManager.Instance.IsSnowing()? "_snow":"");
		// The asset is only reloaded when the environment or the snow state changes.
		if(last_env_key != env_key)
		{
			if(m_ShaderGlobal != null)
			{
				// WillUnload runs before the asset is unloaded so the asset can release its skybox
				// material.
				m_ShaderGlobal.WillUnload();
				EB.Assets.Unload( m_ShaderGlobal );
			}
			
			//load native shader globals
			m_ShaderGlobal = EB.Assets.Load<ShaderGlobals>("RenderSettings/" + env_name + (SnowManager.Instance.IsSnowing()? "_snow_render_settings":"_render_settings"));
			if(m_ShaderGlobal != null)
			{
				m_ShaderGlobal.DidLoad();
			}
			else
			{
				EB.Debug.LogError("Couldn't load any render settings");
			}
			
			// The key is stored even when loading failed, so a failed load is not retried until
			// the environment or snow state changes.
			last_env_key = env_key;
		}
	
		if(m_ShaderGlobal != null)
		{
			m_ShaderGlobal.Apply();
		}
	}
	
	public void LoadEnvironmentSettings(EBG_ENV env, bool forceReload = false)
	{
		// The environment is set before setup so its keys are read, and SnowManager is told only
		// after setup completes.
		m_environmentSetting = env;
		SetupEnvironment(forceReload);
		SnowManager.Instance.SwitchEnvironment();
	}
	
	public void ReloadEnvironmentSettings()
	{
		LoadEnvironmentSettings(m_environmentSetting, true);
	}
	
	public EBG_ENV CurrentEnvironment()
	{
		return m_environmentSetting;
	}
	
	public EBG_LOD CurrentLOD()
	{
		return m_LOD;
	}
	
	public bool PackUVs()
	{
		return m_packUVs;
	}
	
	public void SetPackUVs( bool packUVs )
	{
		m_packUVs = packUVs;
		// Keywords switch immediately; the ShaderGlobals asset is reapplied but not reloaded.
		SetupShaderGlobals();
	}	
}
