/*
 * Holds one environment's rendering parameters and pushes them into global shader state and camera
 * settings. Its owner calls DidLoad after loading it to fetch the skybox material, then Apply to
 * set fog, prop lighting, planar reflection, snow values and camera clear settings. The owner
 * calls WillUnload before unloading to release the skybox. Cameras are found by GameObject name
 * and cached once found.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderGlobals : MonoBehaviour 
{
	public Color FogColor 				= new Color( 0.30f, 0.30f, 0.30f, 0.0f );
	public float FogDistStart 			= 5.0f;
	public float FogDistEnd 			= 50.0f;
	public float FogHeightStart 		= -1.0f;
	public float FogHeightEnd 			= 20.0f;

	public Color PropAmbient 			= new Color( 0.0f, 0.0f, 0.0f, 1.0f );
	public Color PropColor 				= new Color( 0.30f, 0.30f, 0.30f, 0.0f );
	public Vector3 PropLightPosition 	= new Vector3( 1.0f, 1.0f, 1.0f );
	
	public Color PlanarReflectionCameraClearColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public float PlanarReflectionRamp = 3.0f; 
	public float PlanarReflectionRoughnessX = 0.0f;
	public float PlanarReflectionRoughnessY = 0.2f;
	public float PlanarReflectionOffsetX = 0.0f;
	public float PlanarReflectionOffset = -0.1f;
	public Color PlanarReflectionColorRGBPuddleA = new Color(0.0f, 0.0f, 0.0f, 0.0f);

	public CameraClearFlags cameraClearFlags = CameraClearFlags.Skybox;
	public Color cameraClearColor = Color.black;
	public string skyboxMaterialName = string.Empty;
	private Material skybox = null;

	public Color SnowLightmapBoost = new Color(0.35f, 0.35f, 0.35f, 1.0f);
	public float SnowAccumulationWorld = 0.8f;
	public float SnowAccumulationCar = 0.8f;
	
	/// <summary>
	/// Each camera is searched for only while its cached field is null or destroyed, using Unity's
	/// overloaded bool test.
	/// </summary>
	void UpdateCameras()
	{
		if(!DCCamera)
		{
			GameObject dc = GameObject.Find("DC");
			if(dc && dc.camera != null)
			{
				DCCamera = dc.camera;
			}
		}
		{
			if(!PlayerCarScreenShotCamHeist)
			{
				GameObject screenshot_heist = GameObject.Find("PlayerCarScreenShotCamHeist");
				if(screenshot_heist && screenshot_heist.camera != null)
				{
					PlayerCarScreenShotCamHeist = screenshot_heist.camera;
				}
			}
		}
		{
			if(!PlayerCarScreenShotCamHeistShare)
			{
				GameObject screenshot_heist_share = GameObject.Find("PlayerCarScreenShotCamHeistShare");
				if(screenshot_heist_share && screenshot_heist_share.camera != null)
				{
					PlayerCarScreenShotCamHeistShare = screenshot_heist_share.camera;
				}
			}
		}
		{
			if(!PlayerCarScreenShotCamShare)
			{
				GameObject screenshot_share = GameObject.Find("PlayerCarScreenShotCamShare");
				if(screenshot_share && screenshot_share.camera != null)
				{
					PlayerCarScreenShotCamShare = screenshot_share.camera;
				}
			}
		}
	}
	
	Camera DCCamera = null;
	Camera PlayerCarScreenShotCamHeist = null;
	Camera PlayerCarScreenShotCamHeistShare = null;
	Camera PlayerCarScreenShotCamShare = null;
	
	/// <summary>
	/// Cameras without a Skybox component are skipped. The material is cleared unless clear flags
	/// are Skybox and a material is loaded.
	/// </summary>
	void UpdateSkybox(Camera cam)
	{
		if(cam == null)
		{
			return;
		}
		
		Skybox sb = cam.GetComponent<Skybox>();
		if(sb == null)
		{
			return;
		}
	
		if(cameraClearFlags == CameraClearFlags.Skybox && skybox != null)
		{
			sb.material = skybox;
		}
		else
		{
			sb.material = null;
		}
	}
	
	void UpdateSkyboxes()
	{
		UpdateSkybox(DCCamera);
		UpdateSkybox(PlayerCarScreenShotCamHeist);
		UpdateSkybox(PlayerCarScreenShotCamHeistShare);
		UpdateSkybox(PlayerCarScreenShotCamShare);
	}
		
	public void Apply()
	{
		Shader.SetGlobalColor( "_FogColor", FogColor );
		Vector4 fogParams;
		fogParams.x = FogDistStart;
		// Fog is packed as start plus the reciprocal range. With the defaults, y = 1/(50-5) ≈
		// 0.0222 and w = 1/(20-(-1)) ≈ 0.0476; an equal start and end gives an infinite
		// reciprocal.
		fogParams.y = 1 / (FogDistEnd - FogDistStart);
		fogParams.z = FogHeightEnd;
		fogParams.w = 1 / (FogHeightEnd - FogHeightStart);
		
		Shader.SetGlobalVector( "_FogParams", fogParams );
		Shader.SetGlobalColor( "_PropAmbient", PropAmbient );
		Shader.SetGlobalColor( "_PropColor", PropColor );
		// Normalize modifies the public field itself, so the stored value stays normalized after
		// Apply.
		PropLightPosition.Normalize();
		Shader.SetGlobalVector( "_PropLightPosition", PropLightPosition );
		
		Vector4 offsets = new Vector4( PlanarReflectionRoughnessX, PlanarReflectionRoughnessY, PlanarReflectionOffsetX, PlanarReflectionOffset );
		Shader.SetGlobalFloat( "_PlanarReflectionRamp", PlanarReflectionRamp );
		Shader.SetGlobalVector( "_PlanarReflectionRoughnessOffset", offsets );
		Shader.SetGlobalColor("_PlanarReflectionColor", PlanarReflectionColorRGBPuddleA);
		
		PlanarReflectionManager.Instance.SetBackgroundColor(PlanarReflectionCameraClearColor);
		
		// Snow values are set only while snowing; otherwise the previous globals remain.
		if( SnowManager.Instance.IsSnowing() ){
			Shader.SetGlobalVector("_SnowLightmapBoost", SnowLightmapBoost );
			Shader.SetGlobalFloat("_SnowAccumlationCar", SnowAccumulationCar );
			Shader.SetGlobalFloat("_SnowAccumlationWorld", SnowAccumulationWorld );
		}

		UpdateCameras();
		if(DCCamera != null)
		{
			DCCamera.clearFlags = cameraClearFlags;
			DCCamera.backgroundColor = cameraClearColor;
		}
		UpdateSkyboxes();
	}
	
	/// <summary>
	/// Loads a skybox only for Skybox clear flags with a non-empty name, under the Bundles skybox
	/// folder.
	/// </summary>
	public void DidLoad()
	{
		if(cameraClearFlags == CameraClearFlags.Skybox && skyboxMaterialName != string.Empty)
		{
			skybox = EB.Assets.Load<Material>("Bundles/environments/Skyboxes/" + skyboxMaterialName);
		}
		else
		{
			skybox = null;
		}
	}
	
	/// <summary>
	/// After unloading, the cameras are refreshed so none keeps the unloaded material.
	/// </summary>
	public void WillUnload()
	{
		if(skybox != null)
		{
			EB.Assets.Unload( skybox );
			skybox = null;
			UpdateSkyboxes();
		}
	}
}
