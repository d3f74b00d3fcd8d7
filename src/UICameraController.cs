/*
 * Drives one UI camera for the garage screens, the race map and a free-orbit camera mode. It works
 * as a per-frame state machine keyed on CurrentScreen and a transition value _progress that runs
 * from 0 to 1. SelectionMade, BackSelected, SetMapFocus, MoveCameraToVisualUpgradeLocator,
 * SetNewCameraPosition and RaceHit set target position, focus and FOV, then reset _progress to 0.
 * Update eases the camera toward those targets until ProgressComplete sets _progress to 1, and
 * from then on ProcessInput handles taps, drags, pinches and map scrolling. The camera is parented
 * to a "CameraContainer" transform, which serves as look-at point, orbit pivot and map pan anchor.
 * Nothing runs until Setup has found the scene objects, and map features also need Setup2 to have
 * filled _classMapIcons.
 */
using EB;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Time = UnityEngine.Time;

/// <summary>
/// Awake stores each new instance in the static _instance, so Instance returns the most recently
/// awakened controller.
/// </summary>
public class UICameraController : MonoBehaviour
{
	/// <summary>
	/// Per-screen settings. TriggerName must equal the name of the clickable collider that
	/// MakeSelection matches, and it is also the prefix of the "_LOCATOR" and "_FOCUS" scene
	/// objects used as camera targets. Screens[0] is treated as the home screen by Setup.
	/// </summary>
	[System.Serializable]
	public class ScreenInfo
	{
		/// <summary>
		/// Multiplies the clamped drag fraction in ProcessInput, so it is the largest drift in
		/// world units that a drag can give the camera on garage screens.
		/// </summary>
		public float DegreesOfFreedom;

		/// <summary>
		/// A value of 0 makes SelectionMade and BackSelected fall back to a 40 degree FOV.
		/// </summary>
		public float TargetFOV;

		public string Title = string.Empty;

		public string TriggerName = string.Empty;
	}

	/// <summary>
	/// Update and ProcessInput branch on this value. SelectionMade and BackSelected set it from the
	/// selection strings "HOME", "MY_CARS", "CUSTOMIZE", "VISUAL", "PERFORMANCE", "MY_CREW", "MAP"
	/// and "CAMERA".
	/// </summary>
	public enum ScreenType
	{
		GarageMain = 0,
		MyCars = 1,
		Customize = 2,
		Visual = 3,
		Performance = 4,
		MyCrew = 5,
		Map = 6,
		CameraMode = 7
	}

	private static UICameraController _instance;

	/// <summary>
	/// Set only when "CAMERA" is selected, from the player collider length. UpdateFOV clamps the
	/// pinch FOV to this range, and the camera-mode distance formula uses it.
	/// </summary>
	private float _camera_max_used_fov;

	private float _camera_min_used_fov;

	/// <summary>
	/// Scales how fast map pan velocity and camera-mode rotation and height decay once the finger
	/// is lifted.
	/// </summary>
	public float Damping = 1f;

	/// <summary>
	/// Together with MAP_MIN_CAMERA_HEIGHT, bounds the world y the camera may take while panning
	/// the map, and sets the end heights of DoZoom.
	/// </summary>
	public float MAP_MAX_CAMERA_HEIGHT = 615f;

	public float MAP_MIN_CAMERA_HEIGHT = 175f;

	public float MAP_CAMERA_ANGLE = 16f;

	public float CAMERA_MODE_MIN_HEIGHT = 0.5f;

	public float CAMERA_MODE_MAX_HEIGHT = 6f;

	/// <summary>
	/// Camera-mode local z is -(PULLED_OUT + PULL_IN * (1 - t)), where t is the FOV position within
	/// the used range. With the defaults, t=0 gives z=-6.5 and t=1 gives z=-3.5, so a narrower FOV
	/// places the camera farther away.
	/// </summary>
	public float CAMERA_MODE_PULLED_OUT_DISTANCE = 3.5f;

	public float CAMERA_MODE_AMOUNT_TO_PULL_IN = 3f;

	public float CAMERA_MAX_FOV = 70f;

	public float CAMERA_MIN_FOV = 45f;

	/// <summary>
	/// Largest distance along the player's forward axis by which the orbit focus is shifted. The
	/// shift peaks when the relative yaw is 90 - CAMERA_ANGLE_FOR_MAX_BIAS degrees away from the
	/// 0/180 axis, which is 30 degrees with the defaults.
	/// </summary>
	public float CAMERA_ROTATE_BIAS_AMOUNT = 3f;

	public float CAMERA_ANGLE_FOR_MAX_BIAS = 60f;

	/// <summary>
	/// When the horizontal map drag summed since the last reset passes +300 or -300, ProcessInput
	/// asks the top bar to select the next or previous class.
	/// </summary>
	public float _maxScrollDisplacement = 300f;

	/// <summary>
	/// After release, a summed displacement above this value springs the map back through
	/// ScrollToClass. ScrollToClass also waits until the camera x is within this distance of the
	/// class icon.
	/// </summary>
	public float _minSpringDisplacement = 50f;

	/// <summary>
	/// Filled by Setup2 with one map element per class, keyed by the class of that element's map
	/// id. The Dictionary indexer throws for a class that was never added.
	/// </summary>
	private Dictionary<MapManager.Class, MapElement> _classMapIcons = new Dictionary<MapManager.Class, MapElement>();

	/// <summary>
	/// Sum of the map pan x-translation since ScrollToClass last reset it to 0.
	/// </summary>
	private float _currentScrollDisplacement;

	private MapManager.Class _selectedClass = MapManager.Class.ONE;

	/// <summary>
	/// True while ScrollToClass runs. It stops a second concurrent scroll and suppresses map
	/// dragging.
	/// </summary>
	private bool _scrolling;

	/// <summary>
	/// Last icon hit or focused. A tap on empty space collapses it again if it is collapsible.
	/// </summary>
	private MapIcon _lastMapIconClicked;

	private Vector3 _homePosition = Vector3.zero;

	/// <summary>
	/// Usually a world position, but in camera mode Update lerps the camera's localPosition toward
	/// it, because SetupTargetsForCameraMode fills it in container space.
	/// </summary>
	private Vector3 _targetPosition = Vector3.zero;

	private Vector3 _targetFocus = Vector3.zero;

	/// <summary>
	/// Euler angles of the last map focus. RaceHit copies them onto LOCATOR_START.
	/// </summary>
	private Vector3 _trackRotation = Vector3.zero;

	/// <summary>
	/// Camera local offset under the container, captured by SetDefaultPositions. The garage drift
	/// is added on top of it.
	/// </summary>
	private Vector3 _defaultCamPosition = Vector3.zero;

	/// <summary>
	/// Runs from 0 to 1 during DoZoom and stays at 1 otherwise.
	/// </summary>
	private float _zoomProgress = 1f;

	public ScreenInfo[] Screens;

	/// <summary>
	/// Selection strings are compared literally throughout, so they must match the ScreenInfo
	/// TriggerNames and the strings used in BackSelected.
	/// </summary>
	public string _currentSelection = string.Empty;

	public string _previousSelection = string.Empty;

	private float _targetFOV = 40f;

	private Vector2 _touchDownPosition = Vector3.zero;

	/// <summary>
	/// Each drag frame sets it to the current touch or cursor position, and it is set to zero when
	/// there is no input. Garage drift treats zero as "not dragging".
	/// </summary>
	private Vector2 _lastPosition = Vector3.zero;

	private Vector2 _currentPosition = Vector3.zero;

	/// <summary>
	/// Per-frame drag as a fraction of screen height, so drag speed does not depend on resolution.
	/// </summary>
	private Vector2 _deltaPosition = Vector3.zero;

	/// <summary>
	/// Map pan velocity in world units per frame. A drag sets it, and it then decays toward zero.
	/// </summary>
	private Vector3 _translationAmount = Vector3.zero;

	/// <summary>
	/// Start point of each phase of the garage-to-map flight.
	/// </summary>
	private Vector3 _startingCameraPosition = Vector3.zero;

	private Vector3 _cameraModeFocus = Vector3.zero;

	/// <summary>
	/// When false, ProcessInput returns at once. ToggleEnableInput and the race load both change
	/// it.
	/// </summary>
	private bool _inputEnabled = true;

	private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, GameObject> _visualUpgradeLocatorList = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, GameObject>();

	/// <summary>
	/// FOV at the start of a pinch. UpdateFOV adds the pinch change to it.
	/// </summary>
	private float _startingFOV = 40f;

	private GameObject _collider;

	private float _currentDegreesOfFreedom;

	public AudioEvent _cameraMapTransit;

	/// <summary>
	/// Found by name in Setup. Update does nothing while it is null.
	/// </summary>
	private GameObject _mainCamera;

	/// <summary>
	/// The "CameraContainer" transform. It is the camera's parent, its look-at target, the
	/// camera-mode orbit pivot and the point that map panning moves.
	/// </summary>
	private Transform _currentFocus;

	private Transform _homeFocus;

	/// <summary>
	/// Cleared by every selection. The first idle frame after a transition calls
	/// SetDefaultPositions, and ProcessInput moves the camera only after that.
	/// </summary>
	private bool _positionSet;

	private bool _initialized;

	/// <summary>
	/// Below 1, Update animates a transition, and BackSelected refuses to act. At 1 or above, the
	/// camera is idle and takes input.
	/// </summary>
	private float _progress;

	/// <summary>
	/// Raised for each non-HOME selection and lowered on back. BackSelected sets it to 0 when
	/// returning from MY_CARS to home after the map.
	/// </summary>
	public int _selectionLevel;

	/// <summary>
	/// Set by SetMapFocus. On the map it chooses the focus-glide branch of Update instead of the
	/// garage-to-map flight, and it blocks drag capture while the glide runs.
	/// </summary>
	private bool _newMapFocus;

	/// <summary>
	/// Once set by RaceHit, the map branch of Update fades the map and loads the race.
	/// </summary>
	private bool _raceHit;

	private Renderer[] _mapMaterials;

	private GameObject _locatorStart;

	/// <summary>
	/// Cleared by SetNewCameraPosition and exposed through IsReadyForNewTrackPiece.
	/// </summary>
	private bool _isReadyForNewTrackPiece;

	private bool _movingToNewTrackPiece;

	private GameObject _locator_garage;

	private GameObject _locator_player;

	/// <summary>
	/// Smoothed garage drift values. Each frame they are lerped toward the drag-derived target, or
	/// back toward 0 after release.
	/// </summary>
	private float _heightToAdd;

	private float _sideAmountToMove;

	/// <summary>
	/// Per-frame yaw in degrees and height offset for camera mode, taken from horizontal and
	/// vertical drag.
	/// </summary>
	private float _rotationAmount;

	private float _currentTouchApartDistance;

	private float _lastTouchApartDistance;

	private float _deltaTouchApartDistance;

	private float _cameraHeightToAdd;

	private float _biasedFocus;

	/// <summary>
	/// Set when the race load starts. From then on Update returns at its first line.
	/// </summary>
	private bool _raceLoading;

	public ScreenType CurrentScreen;

	private bool _clickingIcon;

	/// <summary>
	/// Optional Hashtable from BackSelectedParam. It is cleared only at the end of a full
	/// BackSelected run, so an early return keeps it for the next call.
	/// </summary>
	private object _backSelectedOptions;

	private float _zoomAmount;

	private AudioEmitter _audioEmitter;

	/// <summary>
	/// Direction flags read by DoZoom. While either flag is set, ProcessInput captures no drag
	/// delta and skips map panning.
	/// </summary>
	private bool _zoomingOut;

	private bool _zoomingIn;

	private float _zoomTime;

	private float _fovChange;

	private float _startTouchDistance;

	/// <summary>
	/// Screen-x limits of the map's previous and next buttons, set from outside this class.
	/// ProcessInput uses them to decide whether a tap in that strip is raycast.
	/// </summary>
	internal float _mapNextButtonPositionX;

	internal float _mapPrevButtonPositionX;

	private float _maxFOVChange;

	internal bool _isRaceSelectorUp;

	public GameObject _mapBG;

	public static UICameraController Instance
	{
		get
		{
			return _instance;
		}
	}

	public MapManager.Class SelectedClass
	{
		get
		{
			return _selectedClass;
		}
	}

	/// <summary>
	/// Exposes _progress, which is 1 when no camera transition is running.
	/// </summary>
	public float CameraTransitionProgress
	{
		get
		{
			return _progress;
		}
	}

	public float ZoomProgress
	{
		get
		{
			return _zoomProgress;
		}
	}

	public bool IsReadyForNewTrackPiece
	{
		get
		{
			return _isReadyForNewTrackPiece;
		}
	}

	public bool IsRaceHit
	{
		get
		{
			return _raceHit;
		}
	}

	private void Awake()
	{
		_instance = this;
		_audioEmitter = base.gameObject.AddComponent<AudioEmitter>();
		// Caches the "Locator_<category>" child for every visual-upgrade category except the three
		// material categories, which MoveCameraToVisualUpgradeLocator also ignores.
		foreach (CarDB.VISUAL_UPGRADE_CATEGORY category in Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)))
		{
			if (category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL && category != CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL && category != CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR)
			{
				_visualUpgradeLocatorList[category] = Util.GetObjectExactMatch(base.gameObject, "Locator_" + category);
			}
		}
		DirectorInformation.Paused = false;
	}

	/// <summary>
	/// Waits until Assets no longer reports a scene load, because Setup looks up scene objects by
	/// name. Setup2 then waits separately for MapManager.
	/// </summary>
	private IEnumerator Start()
	{
		while (Assets.IsLoadingScene)
		{
			yield return 1;
		}
		Setup();
		StartCoroutine(Setup2());
	}

	private IEnumerator Setup2()
	{
		while (MapManager.Instance == null)
		{
			yield return 1;
		}
		MapManager.Instance.ShowMap(false);
		// Each map id is keyed by its own class. Dictionary.Add throws if two of these ids resolve
		// to the same class.
		_classMapIcons.Add(MapManager.GetClass("e_story_01"), MapManager.Instance.FindChild("e_story_01"));
		_classMapIcons.Add(MapManager.GetClass("d_story_01"), MapManager.Instance.FindChild("d_story_01"));
		_classMapIcons.Add(MapManager.GetClass("c_story_01"), MapManager.Instance.FindChild("c_story_01"));
		_classMapIcons.Add(MapManager.GetClass("b_story_01"), MapManager.Instance.FindChild("b_story_01"));
		_classMapIcons.Add(MapManager.GetClass("a_story_01"), MapManager.Instance.FindChild("a_story_01"));
		_classMapIcons.Add(MapManager.GetClass("z_ladder_racewars_01"), MapManager.Instance.FindChild("z_ladder_racewars_01"));
		// The initially selected map class follows the class of the player's current car.
		_selectedClass = MapManager.GetRaceClassFromCarClass(Profile.Instance.Recipe.CarClass);
		Sequence.Component.Activate(null, "OnUICameraControllerSetupComplete", typeof(SequenceEvent_GameEvent));
	}

	private void Setup()
	{
		// Every lookup here uses GameObject.Find, so a missing scene object makes the member
		// access throw, and _initialized then stays false.
		_homePosition = GameObject.Find(Screens[0].TriggerName + "_LOCATOR").transform.position;
		_homeFocus = GameObject.Find(Screens[0].TriggerName + "_FOCUS").transform;
		_currentDegreesOfFreedom = Screens[0].DegreesOfFreedom;
		_currentFocus = GameObject.Find("CameraContainer").transform;
		_currentFocus.position = _homeFocus.position;
		_targetFocus = _homeFocus.position;
		_targetPosition = _homePosition;
		_mainCamera = GameObject.Find("Main Camera");
		// The camera becomes a child of the container before it is placed and aimed, so later
		// rotating or moving the container carries the camera with it.
		_mainCamera.transform.parent = _currentFocus;
		_mainCamera.transform.position = _targetPosition;
		_mainCamera.transform.LookAt(_currentFocus);
		_mainCamera.GetComponentInChildren<CameraRotation>().UI = this;
		_currentSelection = Screens[0].TriggerName;
		// Starting at 1 makes the first Update idle, which then calls SetDefaultPositions to
		// record the home offset.
		_progress = 1f;
		_mapMaterials = GameObject.Find("LOCATOR_MAP").GetComponentsInChildren<Renderer>();
		_locator_player = GameObject.Find("LOCATOR_PLAYER");
		_locatorStart = GameObject.Find("LOCATOR_START");
		CurrentScreen = ScreenType.GarageMain;
		_mainCamera.camera.fov = 40f;
		// First child of LOCATOR_GARAGE. It is hidden while the map is shown and restored on
		// return to the garage.
		_locator_garage = GameObject.Find("LOCATOR_GARAGE").transform.GetChild(0).gameObject;
		_initialized = true;
	}

	private void Update()
	{
		// After a race load has started, the camera is frozen for the rest of this component's
		// life.
		if (_raceLoading)
		{
			return;
		}
		if (_mainCamera != null && _initialized)
		{
			// While a transition runs, the branch order decides the animation: visual upgrade
			// close-up, race launch, garage-to-map flight, map focus glide, return to garage,
			// camera mode, then every other screen.
			if (_progress < 1f)
			{
				if (CurrentScreen == ScreenType.Visual)
				{
					// At a rate of 5 per second the move lasts about 0.2 s. Lerping from the
					// current value with a growing t eases out and lands exactly on the target
					// when t reaches 1.
					_progress += Time.deltaTime * 5f;
					_mainCamera.camera.fov = Mathf.Lerp(_mainCamera.camera.fov, _targetFOV, _progress);
					_mainCamera.transform.position = Vector3.Lerp(_mainCamera.transform.position, _targetPosition, _progress);
					_mainCamera.transform.LookAt(_currentFocus);
					if (_progress >= 1f)
					{
						ProgressComplete();
					}
				}
				else if (CurrentScreen == ScreenType.Map && _raceHit)
				{
					// At a rate of 1.5 per second, the alpha of every map material's _TintColor
					// fades to 1 - _progress over about 0.67 s. When the fade ends, the race loads
					// and input is disabled.
					_progress += Time.deltaTime * 1.5f;
					Renderer[] mapMaterials = _mapMaterials;
					foreach (Renderer renderer in mapMaterials)
					{
						Material[] materials = renderer.materials;
						foreach (Material material in materials)
						{
							if (material.HasProperty("_TintColor"))
							{
								material.SetColor("_TintColor", new Color(material.GetColor("_TintColor").r, material.GetColor("_TintColor").g, material.GetColor("_TintColor").b, 1f - _progress));
							}
						}
					}
					if (_progress >= 1f)
					{
						EB.Debug.Log("UICameraController Update: MapUI.Instance.LoadRace");
						if (MapUI.Instance != null)
						{
							MapUI.Instance.LoadRace();
							_raceLoading = true;
							_inputEnabled = false;
						}
					}
				}
				else if (CurrentScreen == ScreenType.Map && !_newMapFocus)
				{
					// _progress is exactly 0 only on the first frame after ResetProgress, so the
					// start position is captured once and the back button is disabled for the
					// flight.
					if (_progress == 0f)
					{
						_startingCameraPosition = _mainCamera.transform.position;
						GameObject.Find("TopBarUI").GetComponent<TopBarUI>().ToggleEnableBackButton(false);
					}
					// Returning from MY_CARS or PERFORMANCE skips the flight and shows the map at
					// once. PERFORMANCE is rewritten to HOME, so this shortcut is taken only once.
					if (_previousSelection == "MY_CARS" || _previousSelection == "PERFORMANCE")
					{
						StopCameraMovement();
						if (MapManager.Instance.gameObject != null)
						{
							MapManager.Instance.ShowMap(true);
						}
						ProgressComplete();
						_newMapFocus = false;
						if (_previousSelection == "PERFORMANCE")
						{
							_previousSelection = "HOME";
						}
					}
					else if (_progress < 0.25f)
					{
						// Phase one covers _progress 0 to 0.25, which takes 0.5 s at a rate of
						// 0.5. The factor _progress*4 maps that span onto 0..1 and lifts the
						// camera to (0, 6, -1). At 0.25 the map is shown and the garage models are
						// hidden.
						_progress += Time.deltaTime * 0.5f;
						_mainCamera.transform.position = Vector3.Lerp(_startingCameraPosition, new Vector3(0f, 6f, -1f), _progress * 4f);
						_mainCamera.transform.LookAt(_currentFocus);
						if (_progress >= 0.25f)
						{
							_startingCameraPosition = _mainCamera.transform.position;
							EB.Debug.Log("UICameraController Update: GO TO MAP");
							if (MapManager.Instance.gameObject != null)
							{
								MapManager.Instance.ShowMap(true);
							}
							GameObject playerModel = Util.GetObjectExactMatch(GameObject.Find("LOCATOR_PLAYER"), "Model");
							if (playerModel != null)
							{
								playerModel.SetActive(false);
							}
							if (_locator_garage != null)
							{
								_locator_garage.SetActive(false);
							}
						}
					}
					else
					{
						// Phase two remaps _progress 0.25..1 onto 0..1 as (p - 0.25) / 0.75, so
						// p=0.625 gives 0.5. The destination slides from (0, 2*MAP_MIN, -1) to a
						// point 750 units behind the focus at MAP_MIN height, with the camera
						// pitched at 45 degrees.
						_progress += Time.deltaTime * 0.5f;
						Vector3 mapCameraTarget = Vector3.Lerp(new Vector3(0f, MAP_MIN_CAMERA_HEIGHT * 2f, -1f), new Vector3(_currentFocus.position.x, MAP_MIN_CAMERA_HEIGHT, _currentFocus.position.z - 750f), (_progress - 0.25f) / 0.75f);
						_mainCamera.transform.position = Vector3.Lerp(_startingCameraPosition, mapCameraTarget, (_progress - 0.25f) / 0.75f);
						_mainCamera.transform.eulerAngles = new Vector3(45f, 0f, 0f);
						_mainCamera.camera.fov = Mathf.Lerp(_mainCamera.camera.fov, _targetFOV, (_progress - 0.25f) / 0.75f);
						// ProgressComplete runs first, and then SetMapFocus sets _progress back to
						// 0 with _newMapFocus set, so the following frames run the focus-glide
						// branch toward the current map's class icon.
						if (_progress >= 1f)
						{
							ProgressComplete();
							EB.Debug.Log("UICameraController Update: UpdateMapUI");
							SetDefaultPositions();
							if (Profile.Instance.Recipe != null)
							{
								// CarClass is offset by one so that it can be compared with the
								// numeric class of CurrentMapId. A mismatch, or a race-wars map,
								// replaces the current map id.
								int carTier = (int)(Profile.Instance.Recipe.CarClass + 1);
								int mapTier = (int)MapManager.GetClass(Profile.Instance.CurrentMapId);
								bool isRaceWars = RaceDB.RACE_MODE.RACE_WARS == RaceDB.GetRaceMode(Profile.Instance.CurrentMapId);
								if (carTier != mapTier || isRaceWars)
								{
									if (Profile.Instance != null && Profile.Instance.CurrentMapId != null)
									{
										string newMapId = string.Empty;
										// An active race-wars challenge chooses the challenge
										// class's "_racewars_01" map. Otherwise, with at least one
										// owned car, classes above 4 take the class SIX icon's
										// map, and the others take the tier's "_story_01" map.
										// With no owned cars the id is kept.
										if (RaceWarsManager.Instance.RWChallengeInfo.challengeActive)
										{
											MapManager.Class challengeClass = MapManager.GetRaceClassFromCarClass(RaceWarsManager.Instance.RWChallengeInfo.carClass);
											newMapId = MapManager.GetClassPrefix(challengeClass) + "_racewars_01";
										}
										else if (CarManager.Instance.OwnedCars.Count > 0)
										{
											if ((int)Profile.Instance.Recipe.CarClass > 4)
											{
												newMapId = _classMapIcons[MapManager.Class.SIX]._mapId;
											}
											else
											{
												newMapId = MapManager.GetClassPrefix((MapManager.Class)carTier) + "_story_01";
											}
											EB.Debug.Log("UICameraController Update: carTier = " + carTier + ", currentMissionTier = " + mapTier + ", Changing CurrentMapId from " + Profile.Instance.CurrentMapId + " to " + newMapId);
											Profile.Instance.CurrentMapId = newMapId;
										}
									}
								}
								if (MapManager.Instance.gameObject != null)
								{
									MapManager.Class currentClass = MapManager.GetClass(Profile.Instance.CurrentMapId);
									SetMapFocus(_classMapIcons[currentClass].transform, true);
									MapDBObject.MapInfo mapInfo = MapManager.Instance.MapDB.GetMapInfo(Profile.Instance.CurrentMapId);
									MapElement mapElement = null;
									// When MapDB has no entry for the current id, the class icon
									// and its map id are used instead. UpdateMapUI is called
									// without a camera move because SetMapFocus has already
									// started one.
									if (mapInfo == null)
									{
										mapElement = _classMapIcons[currentClass];
										Profile.Instance.CurrentMapId = _classMapIcons[currentClass]._mapId;
									}
									else
									{
										mapElement = mapInfo.mapElement.GetComponent<MapElement>();
									}
									if (mapElement != null)
									{
										UpdateMapUI(mapElement, false);
									}
								}
							}
						}
					}
				}
				else if (CurrentScreen == ScreenType.Map && _newMapFocus)
				{
					// Squaring _progress gives an ease-in: at _progress 0.5 the lerp factor is
					// 0.25. ProcessInput still runs, so taps work during the glide, while drag
					// capture stays blocked by _newMapFocus.
					_progress += Time.deltaTime * 1.5f;
					_currentFocus.position = Vector3.Lerp(_currentFocus.position, _targetFocus, _progress * _progress);
					ProcessInput();
					if (_progress >= 1f)
					{
						ProgressComplete();
						EB.Debug.Log("UICameraController Update: MAP SELECTION MADE");
						_newMapFocus = false;
					}
				}
				else
				{
					// Coming back to the garage from the map, MY_CARS or PERFORMANCE snaps
					// straight to the targets instead of animating, and shows the player model and
					// garage locator again.
					if ((_previousSelection == "MAP" || _previousSelection == "MY_CARS" || _previousSelection == "PERFORMANCE") && CurrentScreen == ScreenType.GarageMain)
					{
						EB.Debug.Log("UICameraController Update: RETURN TO GARAGE FROM MAP");
						StopCameraMovement();
						if (MapManager.Instance.gameObject != null)
						{
							MapManager.Instance.ShowMap(false);
						}
						GameObject playerModel = Util.GetObjectExactMatch(GameObject.Find("LOCATOR_PLAYER"), "Model");
						if (playerModel != null)
						{
							playerModel.SetActive(true);
						}
						if (_locator_garage != null)
						{
							_locator_garage.SetActive(true);
						}
						_mainCamera.camera.fov = _targetFOV;
						_mainCamera.transform.position = _targetPosition;
						_currentFocus.position = _targetFocus;
						_mainCamera.transform.LookAt(_currentFocus);
						_newMapFocus = false;
						_progress = 1f;
					}
					else if (CurrentScreen == ScreenType.CameraMode)
					{
						// The targets are recomputed every frame because the orbit focus depends
						// on the player's yaw relative to the container. _targetPosition is in
						// container space here, so localPosition is lerped.
						_progress += Time.deltaTime * 2f;
						_deltaPosition = Vector2.zero;
						SetupTargetsForCameraMode();
						_mainCamera.camera.fov = Mathf.Lerp(_mainCamera.camera.fov, _targetFOV, _progress);
						_mainCamera.transform.localPosition = Vector3.Lerp(_mainCamera.transform.localPosition, _targetPosition, _progress);
						_currentFocus.transform.position = Vector3.Lerp(_currentFocus.transform.position, _targetFocus, _progress);
						// Below a local height of 1.5 the look-at point is raised by clamp01((1 -
						// y/1.5)^2) * 0.5. For example, y=0.75 gives 0.125 and y=0 gives 0.5,
						// which keeps a low camera from looking at the floor.
						_mainCamera.transform.LookAt(_currentFocus.position + new Vector3(0f, (!(_mainCamera.transform.localPosition.y < 1.5f)) ? 0f : (Mathf.Clamp01(Mathf.Pow(1f - _mainCamera.transform.localPosition.y / 1.5f, 2f)) * 0.5f)));
						if (_progress >= 1f)
						{
							ProgressComplete();
							EB.Debug.Log("UICameraController Update: CAMERA MODE SELECTION");
						}
					}
					else if (CurrentScreen == ScreenType.Map)
					{
						_progress += Time.deltaTime * 0.75f;
						_currentFocus.position = Vector3.Lerp(_currentFocus.position, _targetFocus, _progress);
						_mainCamera.camera.fov = Mathf.Lerp(_mainCamera.camera.fov, _targetFOV, _progress);
						_mainCamera.transform.position = Vector3.Lerp(_mainCamera.transform.position, _targetPosition, _progress);
						_mainCamera.transform.eulerAngles = new Vector3(45f, 0f, 0f);
						if (_progress >= 1f)
						{
							ProgressComplete();
							EB.Debug.Log("UICameraController Update: MAP SELECTION");
						}
					}
					else
					{
						// Screens without their own branch ease toward the targets in about 1 s.
						// The container rotation is zeroed because camera mode may have yawed it.
						_progress += Time.deltaTime;
						_currentFocus.position = Vector3.Lerp(_currentFocus.position, _targetFocus, _progress);
						_currentFocus.transform.rotation = Quaternion.Euler(Vector3.zero);
						_mainCamera.camera.fov = Mathf.Lerp(_mainCamera.camera.fov, _targetFOV, _progress);
						_mainCamera.transform.position = Vector3.Lerp(_mainCamera.transform.position, _targetPosition, _progress);
						_mainCamera.transform.LookAt(_currentFocus);
						if (_progress >= 1f)
						{
							// GarageMain ends without ProgressComplete, so the back button state
							// is left as it is on the home screen.
							if (CurrentScreen != ScreenType.GarageMain)
							{
								ProgressComplete();
							}
							else
							{
								_progress = 1f;
							}
							EB.Debug.Log("UICameraController Update: OTHER SELECTION");
						}
					}
				}
			}
			else
			{
				// First idle frame after a selection: records the drift base before any input
				// moves the camera.
				if (!_positionSet)
				{
					SetDefaultPositions();
				}
				ProcessInput();
			}
		}
	}

	/// <summary>
	/// The three material categories have no cached locator and are ignored. DECAL_BODY gets a
	/// tighter 30 degree FOV and the others 40. Update animates the move through its Visual branch
	/// when CurrentScreen is Visual.
	/// </summary>
	public void MoveCameraToVisualUpgradeLocator(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
	{
		if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL || visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL || visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR)
		{
			return;
		}
		_targetPosition = _visualUpgradeLocatorList[visualUpgradeCategory].transform.position;
		_mainCamera.transform.LookAt(_currentFocus);
		if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY)
		{
			_targetFOV = 30f;
		}
		else
		{
			_targetFOV = 40f;
		}
		ResetProgress();
	}

	/// <summary>
	/// Skipped only when moving to PERFORMANCE from MAP; in that case _progress is forced to 1.
	/// Otherwise the container yaw is zeroed, the camera is reparented and its local offset becomes
	/// the drift base. Both paths mark the position as set.
	/// </summary>
	private void SetDefaultPositions()
	{
		if (!(_currentSelection == "PERFORMANCE") || !(_previousSelection == "MAP"))
		{
			EB.Debug.LogWarning("Setting default position");
			_currentFocus.transform.eulerAngles = Vector3.zero;
			_mainCamera.transform.parent = _currentFocus;
			_defaultCamPosition = _mainCamera.transform.localPosition;
		}
		else
		{
			_progress = 1f;
		}
		_positionSet = true;
	}

	/// <summary>
	/// Works in three steps: detect a tap (touch began, mouse down or gamepad activate) and raycast
	/// it; turn a held drag into _deltaPosition; then apply the drag according to CurrentScreen.
	/// </summary>
	private void ProcessInput()
	{
		if (!_inputEnabled || UnityEngine.Camera.main == null)
		{
			return;
		}
		bool pressed = false;
		bool held = false;
		Vector3 mousePosition = Vector3.zero;
		if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began)
		{
			mousePosition = Input.GetTouch(0).position;
			pressed = true;
		}
		else if (Input.GetMouseButtonDown(0))
		{
			mousePosition = Input.mousePosition;
			pressed = true;
		}
		else if (FastGamepad.ActivateButtonPressed())
		{
			mousePosition = ControllerCursor.CursorPosition;
			pressed = true;
		}
		// "Held" means the mouse button is down or at least one touch exists. The map spring-back
		// waits for release.
		if (Input.GetMouseButton(0) || Input.touchCount >= 1)
		{
			held = true;
		}
		if (pressed)
		{
			if (CurrentScreen != ScreenType.Map)
			{
				Ray ray = UnityEngine.Camera.main.ScreenPointToRay(mousePosition);
				MakeSelection(ray);
			}
			else if (mousePosition.y > Util.ScreenSize.y * 0.3f && mousePosition.y < Util.ScreenSize.y * 0.9f)
			{
				// On the map, only taps between 30% and 90% of screen height count. Inside that
				// band a tap is raycast unless the race selector is up, the tap lies between the
				// previous and next buttons, and it is at or below 36% height.
				if (mousePosition.x < _mapPrevButtonPositionX || mousePosition.x > _mapNextButtonPositionX || (mousePosition.y > Util.ScreenSize.y * 0.36f && _isRaceSelectorUp))
				{
					Ray ray = UnityEngine.Camera.main.ScreenPointToRay(mousePosition);
					MakeSelection(ray);
				}
				else if (!_isRaceSelectorUp)
				{
					Ray ray = UnityEngine.Camera.main.ScreenPointToRay(mousePosition);
					MakeSelection(ray);
				}
			}
		}
		if (_positionSet)
		{
			if (Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Began)
				{
					_touchDownPosition = Input.GetTouch(0).position;
					_lastPosition = Input.GetTouch(0).position;
				}
				if (!_zoomingIn && !_zoomingOut && !_newMapFocus)
				{
					// The touch delta is divided by screen height and rescaled from touch time to
					// frame time. A 20 px move on a 1080 px screen, over 0.033 s of touch time and
					// a 0.016 s frame, gives about 0.0185 * 0.485 ≈ 0.009.
					_deltaPosition = Input.GetTouch(0).deltaPosition / UnityEngine.Screen.height;
					if (Input.GetTouch(0).deltaTime > 0f)
					{
						_deltaPosition *= Time.deltaTime / Input.GetTouch(0).deltaTime;
					}
					_currentPosition = Input.GetTouch(0).position;
					_lastPosition = Input.GetTouch(0).position;
				}
			}
			else if (FastGamepad.ActivateButtonDown())
			{
				// On the first frame of an activate press, the drag anchor is reset to the cursor,
				// so the first delta is zero.
				if (FastGamepad.ActivateButtonPressed())
				{
					_touchDownPosition = mousePosition;
					_lastPosition = mousePosition;
				}
				if (!_zoomingIn && !_zoomingOut && !_newMapFocus)
				{
					_deltaPosition = (ControllerCursor.CursorPosition - _lastPosition) / UnityEngine.Screen.height;
					EB.Debug.Log("Delta " + _deltaPosition);
					_currentPosition = ControllerCursor.CursorPosition;
					_lastPosition = ControllerCursor.CursorPosition;
				}
			}
			else
			{
				// Without input all drag values are zeroed, which the garage drift reads as "not
				// dragging".
				_lastPosition = Vector3.zero;
				_deltaPosition = Vector3.zero;
				_currentPosition = Vector3.zero;
			}
			switch (CurrentScreen)
			{
			// Garage screens: if the previous selection was MAP the camera is left where the
			// transition put it. Otherwise a drag offsets the camera from its default position.
			case ScreenType.GarageMain:
			case ScreenType.MyCars:
			case ScreenType.Customize:
			case ScreenType.Performance:
			case ScreenType.MyCrew:
			{
				if (!(_previousSelection != "MAP"))
				{
					break;
				}
				// Height target = DoF * clamp(-(dy)/H * 0.5, -0.25, 1). Dragging 540 px down on a
				// 1080 px screen gives 0.25, which is 0.5 units with DoF 2. Sideways drag uses
				// width and a ±1 clamp. Lerping by deltaTime smooths the motion.
				if (_lastPosition != Vector2.zero && _touchDownPosition != Vector2.zero)
				{
					_heightToAdd = Mathf.Lerp(_heightToAdd, _currentDegreesOfFreedom * Mathf.Clamp((0f - (_lastPosition.y - _touchDownPosition.y)) / UnityEngine.Screen.height * 0.5f, -0.25f, 1f), Time.deltaTime);
					_sideAmountToMove = Mathf.Lerp(_sideAmountToMove, _currentDegreesOfFreedom * Mathf.Clamp((0f - (_lastPosition.x - _touchDownPosition.x)) / UnityEngine.Screen.width * 0.5f, -1f, 1f), Time.deltaTime);
				}
				else
				{
					_heightToAdd = Mathf.Lerp(_heightToAdd, 0f, Time.deltaTime);
					_sideAmountToMove = Mathf.Lerp(_sideAmountToMove, 0f, Time.deltaTime);
				}
				// The side offset follows the camera's own right axis, and the height is added in
				// container space. World y is then clamped to 0.1..10.
				_mainCamera.transform.localPosition = _defaultCamPosition + _mainCamera.transform.right * _sideAmountToMove;
				_mainCamera.transform.localPosition += new Vector3(0f, _heightToAdd, 0f);
				_mainCamera.transform.position = new Vector3(_mainCamera.transform.position.x, Mathf.Clamp(_mainCamera.transform.position.y, 0.1f, 10f), _mainCamera.transform.position.z);
				_mainCamera.transform.LookAt(_currentFocus);
				break;
			}
			// Camera mode: horizontal drag yaws the container by 50 degrees per unit of delta, and
			// vertical drag moves the camera height. Without drag both decay at 3 * Damping per
			// second.
			case ScreenType.CameraMode:
				if (_deltaPosition.x != 0f)
				{
					_rotationAmount = _deltaPosition.x * 50f;
				}
				else
				{
					_rotationAmount = Mathf.Lerp(_rotationAmount, 0f, Time.deltaTime * Damping * 3f);
				}
				if (_deltaPosition.y != 0f)
				{
					_cameraHeightToAdd = (0f - _deltaPosition.y) * 5f;
				}
				else
				{
					_cameraHeightToAdd = Mathf.Lerp(_cameraHeightToAdd, 0f, Time.deltaTime * Damping * 3f);
				}
				// A pinch in progress cancels rotation and height for that frame, so zoom and
				// orbit do not mix.
				if (UpdateFOV())
				{
					_rotationAmount = 0f;
					_cameraHeightToAdd = 0f;
				}
				_mainCamera.transform.position += new Vector3(0f, _cameraHeightToAdd, 0f);
				// x is pinned to 0 and z follows the FOV through the pull-in formula. World height
				// is then clamped to the camera-mode range.
				_mainCamera.transform.localPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, 0f - CAMERA_MODE_PULLED_OUT_DISTANCE - CAMERA_MODE_AMOUNT_TO_PULL_IN * (1f - (_mainCamera.camera.fov - _camera_min_used_fov) / (_camera_max_used_fov - _camera_min_used_fov)));
				_mainCamera.transform.position = new Vector3(_mainCamera.transform.position.x, Mathf.Clamp(_mainCamera.transform.position.y, CAMERA_MODE_MIN_HEIGHT, CAMERA_MODE_MAX_HEIGHT), _mainCamera.transform.position.z);
				_currentFocus.Rotate(new Vector3(0f, _rotationAmount, 0f));
				if (_locator_player == null)
				{
					_locator_player = GameObject.Find("LOCATOR_PLAYER");
				}
				float bias = 0f;
				float relativeAngle = 0f;
				if (_locator_player != null)
				{
					// Adding 360 before the modulo keeps the relative yaw within 0..360. In each
					// quadrant a 0..1 ramp peaks 90 - CAMERA_ANGLE_FOR_MAX_BIAS degrees from the
					// 0/180 axis. The bias is negative in the first and fourth quadrants and
					// positive in the others.
					relativeAngle = _locator_player.transform.eulerAngles.y + 360f - _currentFocus.transform.eulerAngles.y;
					relativeAngle %= 360f;
					float biasFactor = 0f;
					if (relativeAngle < 90f)
					{
						if (relativeAngle < 90f - CAMERA_ANGLE_FOR_MAX_BIAS)
						{
							biasFactor = relativeAngle / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
						}
						else
						{
							biasFactor = (90f - relativeAngle) / CAMERA_ANGLE_FOR_MAX_BIAS;
						}
						// (sin(3π/2 + π f) + 1) / 2 eases the ramp: f=0 gives 0, 0.5 gives 0.5 and
						// 1 gives 1. At a relative yaw of 30 degrees, f=1 and bias=-3; at 60
						// degrees, f=0.5 and bias=-1.5.
						biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
						bias = (0f - CAMERA_ROTATE_BIAS_AMOUNT) * biasFactor;
					}
					else if (relativeAngle < 180f)
					{
						if (relativeAngle < 90f + CAMERA_ANGLE_FOR_MAX_BIAS)
						{
							biasFactor = (relativeAngle - 90f) / CAMERA_ANGLE_FOR_MAX_BIAS;
						}
						else
						{
							biasFactor = (180f - relativeAngle) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
						}
						biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
						bias = CAMERA_ROTATE_BIAS_AMOUNT * biasFactor;
					}
					else if (relativeAngle < 270f)
					{
						if (relativeAngle < 270f - CAMERA_ANGLE_FOR_MAX_BIAS)
						{
							biasFactor = (relativeAngle - 180f) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
						}
						else
						{
							biasFactor = (270f - relativeAngle) / CAMERA_ANGLE_FOR_MAX_BIAS;
						}
						biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
						bias = CAMERA_ROTATE_BIAS_AMOUNT * biasFactor;
					}
					else if (relativeAngle < 360f)
					{
						if (relativeAngle < 270f + CAMERA_ANGLE_FOR_MAX_BIAS)
						{
							biasFactor = (relativeAngle - 270f) / CAMERA_ANGLE_FOR_MAX_BIAS;
						}
						else
						{
							biasFactor = (360f - relativeAngle) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
						}
						biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
						bias = (0f - CAMERA_ROTATE_BIAS_AMOUNT) * biasFactor;
					}
				}
				// Scaling by a uniform vector is bias * forward, so the focus slides along the
				// player's forward axis and is then held at height 0.5.
				_currentFocus.transform.position = _locator_player.transform.position + Vector3.Scale(new Vector3(bias, bias, bias), _locator_player.transform.forward);
				_currentFocus.transform.position = new Vector3(_currentFocus.transform.position.x, 0.5f, _currentFocus.transform.position.z);
				_mainCamera.transform.LookAt(_currentFocus.position + new Vector3(0f, (!(_mainCamera.transform.localPosition.y < 1.5f)) ? 0f : (Mathf.Clamp01(Mathf.Pow(1f - _mainCamera.transform.localPosition.y / 1.5f, 2f)) * 0.5f)));
				_mainCamera.transform.position = new Vector3(_mainCamera.transform.position.x, Mathf.Clamp(_mainCamera.transform.position.y, 0.1f, 10f), _mainCamera.transform.position.z);
				break;
			// Map panning is skipped while zooming, scrolling or handling a tap. Only drags above
			// 43% of screen height, with the camera below its maximum height, set a new velocity
			// of -delta * 1000.
			case ScreenType.Map:
			{
				if (!_inputEnabled)
				{
					return;
				}
				if (_zoomingIn || _zoomingOut || _scrolling || _clickingIcon)
				{
					break;
				}
				if (_lastPosition.y > Util.ScreenSize.y * 0.43f && _mainCamera.transform.position.y < MAP_MAX_CAMERA_HEIGHT && _deltaPosition != Vector2.zero)
				{
					_translationAmount = new Vector3((0f - _deltaPosition.x) * 1000f, 0f, (0f - _deltaPosition.y) * 1000f);
				}
				// The velocity decays every frame, so the pan keeps some momentum after release.
				_translationAmount = Vector3.Lerp(_translationAmount, Vector3.zero, Time.deltaTime * Damping);
				_currentScrollDisplacement += _translationAmount.x;
				// Crossing ±_maxScrollDisplacement hands class switching to MapTopBarUI, but only
				// for an unlocked class. The break then skips movement for this frame.
				if (Mathf.Abs(_currentScrollDisplacement) > _maxScrollDisplacement)
				{
					MapManager.Class classToSelect = _selectedClass;
					if (_currentScrollDisplacement > _maxScrollDisplacement)
					{
						classToSelect = classToSelect + 1;
					}
					else if (_currentScrollDisplacement < 0f - _maxScrollDisplacement)
					{
						classToSelect--;
					}
					if (MapManager.Instance.IsUnlocked(classToSelect))
					{
						GameObject mapScreen = ScreenManager.Instance.GetScreen("MapUI");
						if (mapScreen != null)
						{
							MapTopBarUI mapTopBar = mapScreen.GetComponentInChildren<MapTopBarUI>();
							if (mapTopBar != null)
							{
								mapTopBar.OnClassSelected(classToSelect, true, true);
								break;
							}
						}
					}
				}
				// A velocity component that would take the focus outside the map bounds is zeroed
				// in that direction only, so movement back inside is still allowed.
				Vector3 newFocusPosition = _currentFocus.position + _translationAmount;
				Bounds mapBounds = MapManager.Instance.GetMapBounds();
				if (newFocusPosition.x < mapBounds.min.x)
				{
					_translationAmount.x = Mathf.Max(0f, _translationAmount.x);
				}
				else if (newFocusPosition.x > mapBounds.max.x)
				{
					_translationAmount.x = Mathf.Min(0f, _translationAmount.x);
				}
				if (newFocusPosition.z < mapBounds.min.z)
				{
					_translationAmount.z = Mathf.Max(0f, _translationAmount.z);
				}
				else if (newFocusPosition.z > mapBounds.max.z)
				{
					_translationAmount.z = Mathf.Min(0f, _translationAmount.z);
				}
				// z is zeroed after the bounds check, so the map pans only along x.
				_translationAmount.z = 0f;
				_targetFocus += _translationAmount;
				_currentFocus.position += _translationAmount;
				if (_positionSet && !_zoomingIn && !_zoomingOut)
				{
					// The camera follows 750 units behind the focus with 8 * deltaTime smoothing
					// and keeps its height within the map limits and a fixed 45 degree pitch.
					_mainCamera.transform.position = Vector3.Lerp(_mainCamera.transform.position, new Vector3(_currentFocus.position.x, _mainCamera.transform.position.y, _currentFocus.position.z - 750f), Time.deltaTime * 8f);
					_mainCamera.transform.position = new Vector3(_mainCamera.transform.position.x, Mathf.Clamp(_mainCamera.transform.position.y, MAP_MIN_CAMERA_HEIGHT, MAP_MAX_CAMERA_HEIGHT), _mainCamera.transform.position.z);
					_mainCamera.transform.localPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, _mainCamera.transform.localPosition.z);
					_mainCamera.transform.eulerAngles = new Vector3(45f, 0f, 0f);
				}
				// On release with enough displacement, the map springs back to the selected class.
				// ScrollToClass then resets the displacement.
				if (!held && Mathf.Abs(_currentScrollDisplacement) > _minSpringDisplacement)
				{
					StartCoroutine(ScrollToClass(_selectedClass));
				}
				break;
			}
			}
		}
		else
		{
			_heightToAdd = 0f;
			_sideAmountToMove = 0f;
		}
	}

	/// <summary>
	/// Picks a map to land on: the race-wars FTE or challenge map first, then the next unwon story
	/// race of this class if its PI and suspension requirements are met. Failing both, a return
	/// from the garage uses the just-finished race's map when it is in this class, otherwise the
	/// class default.
	/// </summary>
	public IEnumerator ScrollToClass(MapManager.Class mapClass, bool fromGarage = false)
	{
		if (_classMapIcons[mapClass] != null)
		{
			if (_scrolling)
			{
				yield break;
			}
			_scrolling = true;
			GameObject mapScreenObj = ScreenManager.Instance.GetScreen("MapUI");
			if (mapScreenObj != null)
			{
				MapUI mapUI = mapScreenObj.GetComponent<MapUI>();
				MapDBObject.MapInfo mapInfo = MapManager.Instance.MapDB.GetMapInfo(_classMapIcons[mapClass]._mapId);
				RaceDB.RaceData nextStoryRace = mapUI.GetCurrentRace(mapInfo);
				// The race-wars first-time flow needs: race wars on, no active challenge,
				// "e_story_06" won, online fuel above 0, and the flow not yet completed.
				bool shouldStartRaceWarsFTE = RaceWarsManager.Instance.RaceWarsOn && !RaceWarsManager.Instance.RWChallengeInfo.challengeActive && Profile.Instance.IsRaceWon("e_story_06") && Profile.Instance.OnlineFuel > 0 && !RaceWarsManager.Instance.CompletedFTE;
				if (shouldStartRaceWarsFTE || (RaceWarsManager.Instance.RWChallengeInfo.challengeActive && (mapUI.ShouldDisplayRaceWarsChallenge() || mapUI._raceWarsChallengeRedirect)))
				{
					mapInfo = MapManager.Instance.MapDB.GetMapInfo(MapManager.GetMapId(MapManager.GetRaceClassFromCarClass(RaceWarsManager.Instance.RWChallengeInfo.carClass), RaceDB.RACE_MODE.RACE_WARS, RaceDB.RACE_TYPE.DRAG));
					if (shouldStartRaceWarsFTE)
					{
						Sequence.Component.Activate(base.gameObject, "OnRaceWarsFTEStart", typeof(SequenceEvent_GameEvent));
					}
				}
				else if (RaceDB.IsPIRequirementMet(nextStoryRace) && RaceDB.IsSuspensionRequirementMet(nextStoryRace) && nextStoryRace.raceClass == mapClass && !Profile.Instance.IsRaceWon(nextStoryRace.raceID))
				{
					mapInfo = MapManager.Instance.MapDB.GetMapInfo(MapManager.GetMapId(nextStoryRace.raceClass, nextStoryRace.raceMode, RaceDB.RACE_TYPE.DRAG));
				}
				else
				{
					string justFinishedRaceId = Profile.Instance.JustFinishedRaceId;
					RaceDB.RaceData raceDB = RaceDB.GetRaceDB(justFinishedRaceId);
					if (raceDB != null && fromGarage)
					{
						mapInfo = MapManager.Instance.MapDB.GetMapInfo(MapManager.GetMapId(raceDB.raceClass, raceDB.raceMode, raceDB.RaceType));
						if (raceDB.raceClass != mapClass || (raceDB.raceMode == RaceDB.RACE_MODE.RACE_WARS && !RaceWarsManager.Instance.RaceWarsOn))
						{
							mapInfo = MapManager.Instance.MapDB.GetMapInfo(_classMapIcons[mapClass]._mapId);
						}
					}
					if (mapInfo == null)
					{
						mapInfo = MapManager.Instance.MapDB.GetMapInfo(_classMapIcons[mapClass]._mapId);
					}
				}
				if (mapInfo != null)
				{
					MapElement mElement = mapInfo.mapElement.GetComponent<MapElement>();
					MapIcon mIcon = mElement.GetComponentInChildren<MapIcon>();
					_lastMapIconClicked = mIcon;
					bool collapsible = mIcon._isCollapsible;
					SetMapFocus(_classMapIcons[mapClass].transform);
					// SetMapFocus set _progress to 0, and Update's glide branch raises it again,
					// so this loop waits for the glide to finish.
					while (_progress < 1f)
					{
						yield return null;
					}
					if (collapsible)
					{
						SetMapFocus(mElement.transform);
					}
					MapTopBarUI topBarMap = mapScreenObj.GetComponentInChildren<MapTopBarUI>();
					if (topBarMap != null)
					{
						topBarMap.ToggleInput(false);
					}
					// Top-bar input stays off until the following camera is within
					// _minSpringDisplacement of the class icon in x. Only then is the info panel
					// updated.
					while (Mathf.Abs(_classMapIcons[mapClass].transform.position.x - _mainCamera.transform.position.x) > _minSpringDisplacement)
					{
						yield return null;
					}
					UpdateMapUI(mElement, false);
					if (topBarMap != null)
					{
						topBarMap.ToggleInput(true);
					}
				}
			}
		}
		// Reached on every path except the early exit for a scroll already running, so a finished
		// scroll always records the class and clears the displacement and flag.
		_selectedClass = mapClass;
		_currentScrollDisplacement = 0f;
		_scrolling = false;
	}

	/// <summary>
	/// Raycasts a tap up to 10000 units. _clickingIcon is true only for the duration of this call.
	/// </summary>
	private void MakeSelection(Ray ray)
	{
		_clickingIcon = true;
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, 10000f))
		{
			if (hitInfo.collider.gameObject.tag == MapElement.GetTag())
			{
				MapIcon mapIcon = hitInfo.collider.gameObject.GetComponent<MapIcon>();
				// A collapsible icon opens on the first tap, which selects it and moves the camera
				// to it. A second tap on it collapses back to the selected class's icon and moves
				// the camera there.
				if (mapIcon._isCollapsible)
				{
					if (mapIcon.IsSelected)
					{
						mapIcon = _classMapIcons[_selectedClass].GetComponentInChildren<MapIcon>();
						UpdateMapUI(mapIcon.Parent, true);
					}
					else
					{
						mapIcon.Select(true);
						SetMapFocus(mapIcon.transform);
					}
				}
				else
				{
					UpdateMapUI(mapIcon.Parent, false);
				}
				_lastMapIconClicked = mapIcon;
			}
			else if (hitInfo.collider.gameObject.tag == "MapSubIcon")
			{
				// Sub-icons handle their own click.
				hitInfo.collider.gameObject.GetComponent<MapSubIcon>().OnSubIconClicked(hitInfo.collider.gameObject);
			}
			else
			{
				// Other hits are matched against the screen trigger names, so garage hotspots only
				// need a collider named after their ScreenInfo.
				ScreenInfo[] screens = Screens;
				foreach (ScreenInfo screenInfo in screens)
				{
					if (hitInfo.collider.gameObject.name == screenInfo.TriggerName)
					{
						SelectionMade(screenInfo.TriggerName);
					}
				}
			}
		}
		else if (CurrentScreen == ScreenType.Map && _lastMapIconClicked != null && _lastMapIconClicked._isCollapsible)
		{
			// A tap on empty map space collapses the last collapsible icon and returns to the
			// class icon.
			_lastMapIconClicked.Select(false);
			UpdateMapUI(_classMapIcons[_selectedClass], true);
		}
		_clickingIcon = false;
	}

	/// <summary>
	/// Shows the player model, places LOCATOR_START at the focused map point at y 0 with the track
	/// rotation, and starts the fade-and-load branch of Update.
	/// </summary>
	public void RaceHit()
	{
		GameObject playerModel = Util.GetObjectExactMatch(GameObject.Find("LOCATOR_PLAYER"), "Model");
		if (playerModel != null)
		{
			playerModel.SetActive(true);
		}
		else
		{
			EB.Debug.LogWarning("Cannot find player locator!");
		}
		_raceHit = true;
		_locatorStart.transform.position = new Vector3(_targetFocus.x, 0f, _targetFocus.z);
		_locatorStart.transform.eulerAngles = _trackRotation;
		ResetProgress();
	}

	private bool PinkSlipDone()
	{
		// True only for a boss pink-slip map whose class expiry time has passed, or whose first
		// pink-slip race of that class has been won.
		return RaceDB.GetRaceMode(Profile.Instance.CurrentMapId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP && (EB.Time.Now >= Profile.Instance.GetBossPinkSlipExpiryTime(MapManager.GetClass(Profile.Instance.CurrentMapId)) || Profile.Instance.IsRaceWon(RaceDB.GetRaceIds(RaceDB.GetClass(Profile.Instance.CurrentMapId), RaceDB.RACE_MODE.BOSS_PINK_SLIP)[0]));
	}

	private bool DailyRaceDone()
	{
		return RaceDB.GetRaceMode(Profile.Instance.CurrentMapId) == RaceDB.RACE_MODE.DAILY && DailyRaceManager.Instance.TodaysRacesComplete();
	}

	/// <summary>
	/// Also sets MapManager's selected map id as a side effect. Returns true when the last race in
	/// a ladder map's list has been won.
	/// </summary>
	private bool LadderDone(MapElement selectedME)
	{
		if (RaceDB.GetRaceMode(selectedME._mapId) == RaceDB.RACE_MODE.LADDER)
		{
			MapManager.Instance.SelectedMapId = selectedME._mapId;
			MapDBObject.MapInfo selectedMapInfo = MapManager.Instance.SelectedMapInfo;
			if (selectedMapInfo != null && selectedMapInfo.raceIDList.Count > 0)
			{
				string raceID = selectedMapInfo.raceIDList[selectedMapInfo.raceIDList.Count - 1];
				if (Profile.Instance.IsRaceWon(raceID))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True for a hidden test-track map when there is no latest tournament, or the latest one is
	/// not an active test-track event.
	/// </summary>
	private bool TestTrackOff(MapElement selectedMap)
	{
		if (RaceDB.GetRaceMode(Profile.Instance.CurrentMapId) == RaceDB.RACE_MODE.TEST_TRACK && !selectedMap.Visible)
		{
			if (TournamentManager.Instance.Latest == null)
			{
				return true;
			}
			if (!TournamentManager.Instance.Latest.isTestTrackEvent || (TournamentManager.Instance.Latest.isTestTrackEvent && !TournamentManager.Instance.Latest.IsActive()))
			{
				return true;
			}
			return false;
		}
		return false;
	}

	private bool OnlineRaceOff()
	{
		// Always returns false, so it never forces the fallback in UpdateMapUI.
		return false;
	}

	public void RefreshMap()
	{
		UpdateMapUI(MapManager.Instance.FindChild(Profile.Instance.CurrentMapId), true);
	}

	/// <summary>
	/// Does nothing unless the map screen is current, MapManager exists, MapUI is open and the
	/// Sparx hub is READY.
	/// </summary>
	public void UpdateMapUI(MapElement selectedMap, bool updateCamera)
	{
		if (selectedMap == null || CurrentScreen != ScreenType.Map)
		{
			return;
		}
		if (MapManager.Instance == null)
		{
			EB.Debug.LogWarning("MapManager is null!");
			return;
		}
		if (!ScreenManager.Instance.IsScreenOpen("MapUI"))
		{
			EB.Debug.LogWarning("MapUI is closed!");
			return;
		}
		if (EB.Sparx.Hub.Instance.State != EB.Sparx.HubState.READY)
		{
			return;
		}
		// An unavailable current map falls back to the class's story drag map, or to its ladder
		// map for class SIX. Both Profile and MapManager are updated.
		if (PinkSlipDone() || DailyRaceDone() || TestTrackOff(selectedMap) || OnlineRaceOff())
		{
			RaceDB.RACE_MODE raceMode = RaceDB.RACE_MODE.STORY;
			MapManager.Class mapClass = MapManager.GetClass(Profile.Instance.CurrentMapId);
			if (mapClass == MapManager.Class.SIX)
			{
				raceMode = RaceDB.RACE_MODE.LADDER;
			}
			Profile.Instance.CurrentMapId = MapManager.GetMapId(mapClass, raceMode, RaceDB.RACE_TYPE.DRAG);
			MapManager.Instance.SelectedMapId = Profile.Instance.CurrentMapId;
			if (Profile.Instance.CurrentMapId != null)
			{
				EB.Debug.Log("MAP ID RIGHT NOW IS " + Profile.Instance.CurrentMapId);
			}
			selectedMap = MapManager.Instance.FindChild(Profile.Instance.CurrentMapId);
			if (selectedMap == null)
			{
				EB.Debug.Log("CANNOT FIND THE MAP ID! THIS IS A PROBLEM!");
			}
		}
		else if (selectedMap != null)
		{
			// In the normal case, the chosen element's id becomes the current and the selected map
			// id.
			MapManager.Instance.SelectedMapId = selectedMap._mapId;
			Profile.Instance.CurrentMapId = selectedMap._mapId;
		}
		MapIcon mapIcon = null;
		if (selectedMap != null)
		{
			// Selects the icon whose element has the chosen map id and deselects every other icon.
			MapElement[] mapElements = MapManager.Instance.gameObject.GetComponentsInChildren<MapElement>();
			for (int i = 0; i < mapElements.Length; i++)
			{
				mapIcon = mapElements[i].GetComponentInChildren<MapIcon>();
				if (mapElements[i]._mapId != selectedMap._mapId)
				{
					mapIcon.Select(false);
				}
				else
				{
					mapIcon.Select(true);
				}
			}
		}
		if (!mapIcon._isCollapsible)
		{
			ScreenManager.Instance.GetScreen("MapUI").GetComponent<MapUI>().UpdateInfoPanel(MapManager.Instance.MapDB.GetMapInfo(selectedMap._mapId));
		}
		// The camera moves only when the caller asks. Callers that have already started a focus
		// pass false.
		if (updateCamera)
		{
			SetMapFocus(selectedMap.transform);
		}
	}

	private void StopCameraMovement()
	{
		StopCoroutine("Zoom");
		StopCoroutine("Pan");
		_deltaPosition = Vector2.zero;
		// Clearing the drag delta and pan velocity keeps old momentum out of the next scripted
		// move.
		_translationAmount = Vector3.zero;
	}

	private IEnumerator DoZoom(MapManager.Class _class)
	{
		StopCameraMovement();
		GameObject.Find("TopBarUI").GetComponent<TopBarUI>().ToggleEnableBackButton(false);
		_zoomProgress = 0f;
		// Zoom out: the container animates to (100, 0, 280) and the camera turns to look straight
		// down. The camera rises to MAP_MAX height with factor zp^2 over about 1 s, and region
		// colours blend during the second half: zp 0.75 gives (0.75 - 0.5) / 0.5 = 0.5.
		if (_zoomingOut)
		{
			AnimatePosition.Do(_currentFocus.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(100f, 0f, 280f), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
			AnimateRotation.Do(_mainCamera, EZAnimation.ANIM_MODE.To, new Vector3(90f, 0f, 0f), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
			while (_zoomProgress < 1f)
			{
				_zoomProgress += Time.deltaTime;
				// The focus y is subtracted because this is a local position under the container.
				_mainCamera.transform.localPosition = Vector3.Lerp(_mainCamera.transform.localPosition, new Vector3(0f, MAP_MAX_CAMERA_HEIGHT - _currentFocus.position.y, 0f), Mathf.Pow(_zoomProgress, 2f));
				_mainCamera.transform.localPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, _mainCamera.transform.localPosition.z);
				if (_zoomProgress > 0.5f)
				{
					MapManager.Instance.LerpRegionColors(true, (_zoomProgress - 0.5f) / 0.5f);
				}
				yield return new WaitForEndOfFrame();
			}
		}
		else if (_zoomingIn)
		{
			// Zoom in targets the class's "_story_01" element, or its "_drag_challenge_01" element
			// for class SIX. If neither is found, the zoom ends at once.
			MapElement _selectedMapElement = null;
			if (_class != MapManager.Class.SIX)
			{
				MapDBObject.MapInfo mapInfo = MapManager.Instance.MapDB.GetMapInfo(MapManager.GetClassPrefix(_class) + "_story_01");
				if (mapInfo != null)
				{
					_selectedMapElement = mapInfo.mapElement.GetComponent<MapElement>();
				}
			}
			else
			{
				MapDBObject.MapInfo mapInfo = MapManager.Instance.MapDB.GetMapInfo(MapManager.GetClassPrefix(_class) + "_drag_challenge_01");
				if (mapInfo != null)
				{
					_selectedMapElement = mapInfo.mapElement.GetComponent<MapElement>();
				}
			}
			if (_selectedMapElement == null)
			{
				EB.Debug.LogError("We may have bad data, unable to find a map element to zoom in on!");
				_zoomProgress = 1f;
				ProgressComplete();
				yield break;
			}
			bool _updatedInfoPanel = false;
			AnimatePosition.Do(_currentFocus.gameObject, EZAnimation.ANIM_MODE.To, _selectedMapElement.transform.position, EZAnimation.sinusInOut, 0.5f, 0f, null, null);
			AnimateRotation.Do(_mainCamera, EZAnimation.ANIM_MODE.To, new Vector3(45f, 0f, 0f), EZAnimation.sinusInOut, 0.5f, 0f, null, null);
			while (_zoomProgress < 1f)
			{
				_zoomProgress += Time.deltaTime;
				// The camera lowers to MAP_MIN height, 750 units behind the element, while the
				// region colours lerp with the zoom progress.
				_mainCamera.transform.localPosition = Vector3.Lerp(_mainCamera.transform.localPosition, new Vector3(0f, MAP_MIN_CAMERA_HEIGHT - _currentFocus.position.y, -750f), _zoomProgress);
				_mainCamera.transform.localPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, _mainCamera.transform.localPosition.z);
				MapManager.Instance.LerpRegionColors(false, _zoomProgress);
				if (_zoomProgress > 0.5f && !_updatedInfoPanel)
				{
					_updatedInfoPanel = true;
				}
				yield return new WaitForEndOfFrame();
			}
			// Only the zoom-in path clears both direction flags. After a zoom out, _zoomingOut
			// stays set until ZoomIn or a new "MAP" selection clears it.
			UpdateMapUI(_selectedMapElement, false);
			_mainCamera.transform.localPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, _mainCamera.transform.localPosition.z);
			_zoomingIn = false;
			_zoomingOut = false;
		}
		_zoomProgress = 1f;
		ProgressComplete();
	}

	private void UpdateMapZoom()
	{
	}

	/// <summary>
	/// On the map it stops motion, sets a target 400 high and 750 units behind the new focus,
	/// stores its rotation and can play the transit sound. On any screen it restarts the transition
	/// with _newMapFocus set.
	/// </summary>
	public void SetMapFocus(Transform newFocus, bool playAudio = true)
	{
		if (CurrentScreen == ScreenType.Map)
		{
			StopCameraMovement();
			_targetPosition = new Vector3(newFocus.position.x, 400f, newFocus.position.z - 750f);
			_targetFocus = newFocus.position;
			_trackRotation = newFocus.transform.eulerAngles;
			if (playAudio)
			{
				_audioEmitter.Play(_cameraMapTransit);
			}
		}
		_progress = 0f;
		_newMapFocus = true;
	}

	/// <summary>
	/// Starts a transition and disables the back button until ProgressComplete runs.
	/// </summary>
	private void ResetProgress()
	{
		_progress = 0f;
		GameObject topBar = GameObject.Find("TopBarUI");
		if (topBar != null)
		{
			topBar.GetComponent<TopBarUI>().ToggleEnableBackButton(false);
		}
	}

	/// <summary>
	/// Ends a transition. The back button is re-enabled only after the tutorial is completed.
	/// </summary>
	private void ProgressComplete()
	{
		_progress = 1f;
		GameObject topBar = GameObject.Find("TopBarUI");
		if (topBar != null && TutorialManager.Instance.IsTutorialCompleted())
		{
			topBar.GetComponent<TopBarUI>().ToggleEnableBackButton(true);
		}
	}

	/// <summary>
	/// The flags set here are what DoZoom branches on, so they must be set before the coroutine
	/// starts.
	/// </summary>
	public void ZoomIn(MapManager.Class _class)
	{
		_zoomingIn = true;
		_zoomingOut = false;
		_zoomTime = 0f;
		StartCoroutine(DoZoom(_class));
	}

	public void ZoomOut()
	{
		_zoomingIn = false;
		_zoomingOut = true;
		_zoomTime = 0f;
		// The class argument matters only when zooming in.
		StartCoroutine(DoZoom(MapManager.Class.ONE));
	}

	/// <summary>
	/// Pinch zoom works on Android and iOS only. Elsewhere this returns false and leaves the FOV
	/// alone.
	/// </summary>
	private bool UpdateFOV()
	{
		if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (Input.touchCount == 2)
			{
				// When a second finger lands, the start spread and FOV are recorded, so the change
				// is measured from that moment.
				if (Input.GetTouch(1).phase == TouchPhase.Began)
				{
					_startTouchDistance = Vector3.Magnitude(Input.GetTouch(0).position - Input.GetTouch(1).position);
					_startingFOV = _mainCamera.camera.fov;
				}
				_currentTouchApartDistance = Vector3.Magnitude(Input.GetTouch(0).position - Input.GetTouch(1).position);
				// Change = used FOV range * spread change / screen height. With a 25 degree range,
				// spreading 216 px on a 1080 px screen adds 5 degrees. A wider FOV also brings the
				// camera closer through the pull-in formula.
				_fovChange = (_camera_max_used_fov - _camera_min_used_fov) * (_currentTouchApartDistance - _startTouchDistance) / UnityEngine.Screen.height;
			}
			else
			{
				_fovChange = 0f;
				_currentTouchApartDistance = 0f;
				_lastTouchApartDistance = 0f;
				_deltaTouchApartDistance = 0f;
				_startingFOV = _mainCamera.camera.fov;
			}
			// The FOV is applied directly, not eased. The return value is true while a pinch is
			// changing it.
			_targetFOV = Mathf.Clamp(_startingFOV + _fovChange, _camera_min_used_fov, _camera_max_used_fov);
			_mainCamera.camera.fov = _targetFOV;
			if (_fovChange != 0f)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Keeps the current camera height and retargets x and z only.
	/// </summary>
	public void SetNewCameraPosition(Vector3 newPosition)
	{
		_targetPosition = new Vector3(newPosition.x, _mainCamera.transform.position.y, newPosition.z);
		_isReadyForNewTrackPiece = false;
		_movingToNewTrackPiece = true;
		ResetProgress();
	}

	public void SelectionMade(string objectName)
	{
		// Repeat selections are ignored, and so are selections made from VISUAL, MY_CARS, CAMERA
		// or MY_CREW. Those screens are left through BackSelected.
		if (_currentSelection == objectName)
		{
			return;
		}
		if (_currentSelection == "VISUAL" || _currentSelection == "MY_CARS" || _currentSelection == "CAMERA" || _currentSelection == "MY_CREW")
		{
			return;
		}
		if (objectName != "HOME")
		{
			_selectionLevel++;
		}
		// Selection history is one level deep: the current name becomes the previous name.
		_previousSelection = _currentSelection;
		_currentSelection = objectName;
		_positionSet = false;
		ScreenInfo[] screens = Screens;
		foreach (ScreenInfo screenInfo in screens)
		{
			if (screenInfo.TriggerName == objectName)
			{
				// Only MY_CARS gets new position and focus targets here. The other screens keep
				// their existing targets.
				if (objectName == "MY_CARS")
				{
					GameObject locator = GameObject.Find(screenInfo.TriggerName + "_LOCATOR");
					if (locator != null)
					{
						_targetPosition = locator.transform.position;
					}
					else
					{
						EB.Debug.LogError("CANNOT FIND: " + screenInfo.TriggerName + "_LOCATOR");
						return;
					}
					Transform focus = GameObject.Find(screenInfo.TriggerName + "_FOCUS").transform;
					if (focus != null)
					{
						_targetFocus = focus.position;
					}
					else
					{
						EB.Debug.LogError("CANNOT FIND: " + screenInfo.TriggerName + "_FOCUS");
						return;
					}
				}
				_currentDegreesOfFreedom = screenInfo.DegreesOfFreedom;
				if (screenInfo.TargetFOV == 0f)
				{
					_targetFOV = 40f;
				}
				else
				{
					_targetFOV = screenInfo.TargetFOV;
				}
				// The camera is unparented so that Update can move it in world space.
				_mainCamera.transform.parent = null;
			}
		}
		ResetProgress();
		// HOME, MY_CARS and PERFORMANCE finish at once, so Update runs no transition for them.
		if (objectName == "HOME")
		{
			ProgressComplete();
			CurrentScreen = ScreenType.GarageMain;
		}
		else if (objectName == "MY_CARS")
		{
			ProgressComplete();
			CurrentScreen = ScreenType.MyCars;
		}
		else if (objectName == "MAP")
		{
			CurrentScreen = ScreenType.Map;
			_zoomingOut = false;
			_zoomingIn = false;
		}
		else if (objectName == "MY_CREW")
		{
			ScreenManager.Instance.OpenScreen("MyCrewUI");
			CurrentScreen = ScreenType.MyCrew;
		}
		else if (objectName == "CUSTOMIZE")
		{
			if (_previousSelection == "HOME")
			{
				ScreenManager.Instance.OpenScreen("CustomizeUI");
			}
			CurrentScreen = ScreenType.Customize;
		}
		else if (objectName == "PERFORMANCE")
		{
			ProgressComplete();
			if (_previousSelection == "CUSTOMIZE")
			{
				ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
			}
			CurrentScreen = ScreenType.Performance;
		}
		else if (objectName == "VISUAL")
		{
			if (_previousSelection == "CUSTOMIZE")
			{
				ScreenManager.Instance.OpenScreen("VisualUpgradeUI");
			}
			CurrentScreen = ScreenType.Visual;
		}
		else if (objectName == "CAMERA")
		{
			CurrentScreen = ScreenType.CameraMode;
			_collider = Util.GetObjectExactMatch(GameObject.Find("LOCATOR_PLAYER"), "Collider");
			float colliderLength = _collider.transform.localScale.z;
			// The FOV range shrinks with the player collider length, measured against 5.3. A
			// length of 4.3 gives a minimum of 45 - 10 = 35 and a maximum of 70 - 12.5 = 57.5.
			_camera_min_used_fov = CAMERA_MIN_FOV - (5.3f - colliderLength) * 10f;
			_camera_max_used_fov = CAMERA_MAX_FOV - (5.3f - colliderLength) * 12.5f;
			EB.Debug.Log("MIN FOV: " + _camera_min_used_fov + " ... MAX FOV: " + _camera_max_used_fov);
		}
	}

	/// <summary>
	/// Parents the camera to the container and computes its container-space target. The
	/// drag-derived yaw and height are zeroed before use, so the orbit does not move during the
	/// entry transition.
	/// </summary>
	private void SetupTargetsForCameraMode()
	{
		_mainCamera.transform.parent = _currentFocus;
		if (_deltaPosition.x != 0f)
		{
			_rotationAmount = _deltaPosition.x * 50f;
		}
		else
		{
			_rotationAmount = Mathf.Lerp(_rotationAmount, 0f, Time.deltaTime * Damping * 3f);
		}
		if (_deltaPosition.y != 0f)
		{
			_cameraHeightToAdd = (0f - _deltaPosition.y) * 5f;
		}
		else
		{
			_cameraHeightToAdd = Mathf.Lerp(_cameraHeightToAdd, 0f, Time.deltaTime * Damping * 3f);
		}
		_rotationAmount = 0f;
		_cameraHeightToAdd = 0f;
		_rotationAmount = 0f;
		_cameraHeightToAdd = 0f;
		_targetPosition = new Vector3(0f, _mainCamera.transform.localPosition.y, 0f - CAMERA_MODE_PULLED_OUT_DISTANCE - CAMERA_MODE_AMOUNT_TO_PULL_IN * (1f - (_mainCamera.camera.fov - _camera_min_used_fov) / (_camera_max_used_fov - _camera_min_used_fov)));
		_targetPosition += new Vector3(0f, _cameraHeightToAdd, 0f);
		_targetPosition = new Vector3(_targetPosition.x, Mathf.Clamp(_targetPosition.y, CAMERA_MODE_MIN_HEIGHT, CAMERA_MODE_MAX_HEIGHT), _targetPosition.z);
		_currentFocus.Rotate(new Vector3(0f, _rotationAmount, 0f));
		if (_locator_player == null)
		{
			_locator_player = GameObject.Find("LOCATOR_PLAYER");
		}
		float bias = 0f;
		float relativeAngle = 0f;
		if (_locator_player != null)
		{
			relativeAngle = _locator_player.transform.eulerAngles.y + 360f - _currentFocus.transform.eulerAngles.y;
			relativeAngle %= 360f;
			float biasFactor = 0f;
			if (relativeAngle < 90f)
			{
				if (relativeAngle < 90f - CAMERA_ANGLE_FOR_MAX_BIAS)
				{
					biasFactor = relativeAngle / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
				}
				else
				{
					biasFactor = (90f - relativeAngle) / CAMERA_ANGLE_FOR_MAX_BIAS;
				}
				biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
				bias = (0f - CAMERA_ROTATE_BIAS_AMOUNT) * biasFactor;
			}
			else if (relativeAngle < 180f)
			{
				if (relativeAngle < 90f + CAMERA_ANGLE_FOR_MAX_BIAS)
				{
					biasFactor = (relativeAngle - 90f) / CAMERA_ANGLE_FOR_MAX_BIAS;
				}
				else
				{
					biasFactor = (180f - relativeAngle) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
				}
				biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
				bias = CAMERA_ROTATE_BIAS_AMOUNT * biasFactor;
			}
			else if (relativeAngle < 270f)
			{
				if (relativeAngle < 270f - CAMERA_ANGLE_FOR_MAX_BIAS)
				{
					biasFactor = (relativeAngle - 180f) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
				}
				else
				{
					biasFactor = (270f - relativeAngle) / CAMERA_ANGLE_FOR_MAX_BIAS;
				}
				biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
				bias = CAMERA_ROTATE_BIAS_AMOUNT * biasFactor;
			}
			else if (relativeAngle < 360f)
			{
				if (relativeAngle < 270f + CAMERA_ANGLE_FOR_MAX_BIAS)
				{
					biasFactor = (relativeAngle - 270f) / CAMERA_ANGLE_FOR_MAX_BIAS;
				}
				else
				{
					biasFactor = (360f - relativeAngle) / (90f - CAMERA_ANGLE_FOR_MAX_BIAS);
				}
				biasFactor = (Mathf.Sin((float)Math.PI * 3f / 2f + (float)Math.PI * biasFactor) + 1f) / 2f;
				bias = (0f - CAMERA_ROTATE_BIAS_AMOUNT) * biasFactor;
			}
		}
		// Same biased focus as the camera-mode input, stored as a target for Update to lerp
		// toward.
		_targetFocus = _locator_player.transform.position + Vector3.Scale(new Vector3(bias, bias, bias), _locator_player.transform.forward);
		_targetFocus = new Vector3(_targetFocus.x, 0.5f, _targetFocus.z);
		_targetPosition = new Vector3(_targetPosition.x, Mathf.Clamp(_targetPosition.y, 0.1f, 10f), _targetPosition.z);
	}

	private void NextSelected()
	{
		SelectionMade("MAP");
	}

	private void BackSelectedParam(object opts)
	{
		_backSelectedOptions = opts;
		BackSelected();
	}

	private void BackSelected()
	{
		bool selectedValue = true;
		// Back is ignored during a transition, and returns early while the race-wars challenge
		// popup screen exists.
		if (_progress < 1f)
		{
			return;
		}
		_selectionLevel--;
		Hashtable options = null;
		if (_backSelectedOptions != null)
		{
			options = _backSelectedOptions as Hashtable;
		}
		// "CarSelected" set to true in the options stops a back press from redirecting to the open
		// map.
		bool carSelected = options != null && options.ContainsKey("CarSelected") && (bool)options["CarSelected"] == selectedValue;
		if (ScreenManager.Instance.GetScreen("RaceWarsChallengePopupUI") != null)
		{
			return;
		}
		// With MapUI open, back from a garage screen other than Performance returns to the map
		// state. If the previous selection was MAP, the history is rewritten and the method
		// returns without new targets or a transition.
		if (CurrentScreen != ScreenType.Map && !carSelected && ScreenManager.Instance.IsScreenOpen("MapUI") && CurrentScreen != ScreenType.Performance)
		{
			CurrentScreen = ScreenType.Map;
			if (_previousSelection == "MAP")
			{
				_previousSelection = "HOME";
				_currentSelection = "MAP";
				return;
			}
			if (_previousSelection == "HOME")
			{
				_currentSelection = "MAP";
			}
		}
		else if (CurrentScreen == ScreenType.MyCars && _previousSelection == "MAP")
		{
			// Back from MY_CARS reached from the map goes home. With MY_CARS as the previous
			// selection, Update's return-to-garage branch snaps the camera back.
			_selectionLevel = 0;
			_previousSelection = "MY_CARS";
			_currentSelection = "HOME";
		}
		else if (CurrentScreen == ScreenType.Performance && _previousSelection == "MAP")
		{
			// Back from PERFORMANCE reached from the map returns to the map. PERFORMANCE as the
			// previous selection makes Update skip the fly-in.
			_previousSelection = "PERFORMANCE";
			_currentSelection = "MAP";
			MapUI.Instance.UpdateInfoPanel(MapManager.Instance.SelectedMapInfo);
		}
		else
		{
			// Any other back swaps the current and previous selections.
			string currentSelection = _currentSelection;
			_currentSelection = _previousSelection;
			_previousSelection = currentSelection;
		}
		// Every screen with a matching name gets locator and focus targets here, unlike
		// SelectionMade, which sets them only for MY_CARS.
		ScreenInfo[] screens = Screens;
		foreach (ScreenInfo screenInfo in screens)
		{
			if (screenInfo.TriggerName == _currentSelection)
			{
				GameObject locator = GameObject.Find(screenInfo.TriggerName + "_LOCATOR");
				if (locator != null)
				{
					_targetPosition = locator.transform.position;
				}
				else
				{
					EB.Debug.LogError("CANNOT FIND: " + screenInfo.TriggerName + "_LOCATOR");
					return;
				}
				Transform focus = GameObject.Find(screenInfo.TriggerName + "_FOCUS").transform;
				if (focus != null)
				{
					_targetFocus = focus.position;
				}
				else
				{
					EB.Debug.LogError("CANNOT FIND: " + screenInfo.TriggerName + "_FOCUS");
					return;
				}
				_currentDegreesOfFreedom = screenInfo.DegreesOfFreedom;
				if (screenInfo.TargetFOV == 0f)
				{
					_targetFOV = 40f;
				}
				else
				{
					_targetFOV = screenInfo.TargetFOV;
				}
				_mainCamera.transform.parent = null;
			}
		}
		// Returning home sends "EnableInput" to the main camera.
		if (_currentSelection == "HOME")
		{
			CurrentScreen = ScreenType.GarageMain;
			if (UnityEngine.Camera.mainCamera != null)
			{
				UnityEngine.Camera.mainCamera.SendMessage("EnableInput");
			}
		}
		else if (_currentSelection == "MY_CARS")
		{
			CurrentScreen = ScreenType.MyCars;
		}
		else if (_currentSelection == "MAP")
		{
			CurrentScreen = ScreenType.Map;
		}
		else if (_currentSelection == "MY_CREW")
		{
			CurrentScreen = ScreenType.MyCrew;
		}
		else if (_currentSelection == "CUSTOMIZE")
		{
			CurrentScreen = ScreenType.Customize;
		}
		else if (_currentSelection == "PERFORMANCE")
		{
			CurrentScreen = ScreenType.Performance;
		}
		else if (_currentSelection == "VISUAL")
		{
			CurrentScreen = ScreenType.Visual;
		}
		// The options are cleared and a transition starts, so the camera eases to the restored
		// screen's targets.
		_backSelectedOptions = null;
		_positionSet = false;
		ResetProgress();
	}

	public void ToggleEnableInput(bool enableTouch)
	{
		_inputEnabled = enableTouch;
	}
}
