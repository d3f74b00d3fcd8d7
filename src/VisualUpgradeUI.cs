/*
 * Runs the garage visual-upgrade screen. It first lists upgrade categories, then the parts in a
 * chosen category. Each selection is previewed by rebuilding the player car from
 * _carCurrentRecipe, a working copy of the saved active recipe, so the saved recipe stays
 * unchanged until an install or purchase. The chosen part is held in _curVUMetaData, and also in
 * _curRimPaintVUMetaData for rim selections. Price, XP and button state come from those two. Soft,
 * hard and token purchases all end in UpgradeCarAndStoreNewRecipe, which saves the working copy
 * and takes a thumbnail. Backing out rebuilds the car from the saved recipe, which drops any
 * unbought preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using UnityEngine;

public class VisualUpgradeUI : MonoBehaviour
{
	/// <summary>
	/// Seconds the tournament XP stamp stays on screen after its down-scale and bounce durations.
	/// AnimateTournamentXp adds the three together as its wait.
	/// </summary>
	public float tournamentXpHoldTime = 1f;
	/// <summary>
	/// Local Euler angles given to the player car locator just before the thumbnail screenshot in
	/// UpgradeCarAndStoreNewRecipe.
	/// </summary>
	public Vector3 CarRotationForScreenshot = new Vector3(0f, 135f, 0f);
	public GameObject _scrollListItem;
	public GameObject _visualUpgradeRimPaintItem;
	/// <summary>
	/// Start overwrites this and the other buy, install and remove button references by looking up
	/// children by exact name, so values set in the inspector are replaced.
	/// </summary>
	public GameObject _hardCurrencyBtn;
	public GameObject _softCurrencyBtn;
	public GameObject _gachaUpgradeBtn;
	public GameObject _installBtn;
	public GameObject _removeBtn;
	public GameObject _draggablePanelBg;
	public GameObject _ScrollListPanel;
	public UIAnchor _rightAnchor;
	private UITexture _gachaTexture;
	private UILabel _gachaLabel;
	public AudioEvent _equipSprayPaint;
	public AudioEvent _equipDecal;
	public AudioEvent _equipUnderglow;
	public AudioEvent _equipSpoiler;
	public AudioEvent _equipRims;
	public AudioEvent _purchaseSoft;
	public AudioEvent _purchaseHard;
	/// <summary>
	/// Button local positions. DoVisualUpgradeClicked uses the Default set for non-rim parts and
	/// the Rim set for rim-related categories. It uses the NoSoft value for the hard button when
	/// the soft button is hidden.
	/// </summary>
	public Vector3 _softButtonPositionDefault;
	public Vector3 _hardButtonPositionDefault;
	public Vector3 _hardButtonPositionDefaultNoSoft;
	public Vector3 _installButtonPositionDefault;
	public Vector3 _softButtonPositionRim;
	public Vector3 _hardButtonPositionRim;
	public Vector3 _installButtonPositionRim;
	private GameObject _info;
	/// <summary>
	/// ToggleButtons parses the text of this label and of _hardCurrencyLbl with Convert.ToInt32.
	/// Both must hold integer text whenever ToggleButtons runs. The price code formats them with
	/// "{0:0}" for that reason.
	/// </summary>
	public UILabel _softCurrencyLbl;
	public UILabel _hardCurrencyLbl;
	public UILabel _softXPRewardLbl;
	public UILabel _hardXPRewardLbl;
	private UILabel _labelVUName;
	private UILabel _labelVUCashAward;
	private GameObject _playerCarLocator;
	private GameObject _playerCar;
	private CarCreator _carCreator;
	private CarModelAttributes _carModelAttributes;
	private CarDB.CarMetaData _carMetaData;
	private GameObject _rimPaintBarGameObj;
	private UIGrid _grid;
	/// <summary>
	/// Read once in Awake from the saved recipe. When true, part lists are built empty and part
	/// clicks return without doing anything.
	/// </summary>
	private bool _isElite;
	private ScrollListPanel _scrollBar;
	/// <summary>
	/// Set by the first AnimateIn call made from the category list. Every later list build starts
	/// at the raised anchor offset and slides in after a delay.
	/// </summary>
	private bool _startAnimating;
	/// <summary>
	/// Set after the rim list is built. The next rim selection uses it once to highlight and apply
	/// the paint swatch that is already equipped, and then clears it.
	/// </summary>
	private bool _setInitialRimMat;
	private CameraRotation _cameraRotation;
	private Camera _uiCamera;

	/// <summary>
	/// Part currently being previewed or bought. Purchase, OnPurchase and ToggleOwnedIcons all read
	/// it.
	/// </summary>
	private CarDB.VisualUpgradeMetaData _curVUMetaData;

	/// <summary>
	/// Paint paired with the current rim. DoVisualUpgradeClicked sets it to null for non-rim parts.
	/// The purchase paths branch on null to choose a single-item inventory entry over a
	/// rim-plus-paint entry, and to choose the server item key.
	/// </summary>
	private CarDB.VisualUpgradeMetaData _curRimPaintVUMetaData;

	/// <summary>
	/// Working copy of the saved recipe that previews are written into. IsInstalledPart reads this
	/// copy, while IsEquipped reads the saved recipe. After each save it is rebuilt from the saved
	/// recipe's JSON.
	/// </summary>
	private CarDB.Recipe _carCurrentRecipe;

	private CarManager.CarRecord _record;
	/// <summary>
	/// Built only once by CreateRimPaintGrid and never cleared. Code such as
	/// OnRimOrRimMaterialSelected indexes element 0 on the assumption that the grid exists.
	/// </summary>
	private List<VisualUpgradeRimPaintItem> _rimPaintPanelItems = new List<VisualUpgradeRimPaintItem>();
	/// <summary>
	/// Part items of the list currently shown, appended as each category list is built. CloseScreen
	/// clears it. ToggleOwnedIcon searches it by metadata reference.
	/// </summary>
	private List<ScrollListItemVisualUpgrade> _visualUpgradeItems = new List<ScrollListItemVisualUpgrade>();
	/// <summary>
	/// Cycling indexes for the keyboard shortcuts in Update. They start at -1, so the first press
	/// advances to index 0.
	/// </summary>
	private int _vuBodyPaintIndex = -1;
	private int _vuDecalBodyIndex = -1;
	private int _vuDecalHoodIndex = -1;
	private int _vuVinylIndex = -1;
	private int _vuUnderglowIndex = -1;
	private int _vuSpoilerIndex = -1;
	private int _vuWheelIndex = -1;
	private int _vuRimPaintIndex = -1;
	/// <summary>
	/// True while the category list is shown. CloseScreen uses it to decide between leaving the
	/// screen and going back to the categories. InitializeVisualUpgradeScrollList uses it to pick
	/// the slide-in start position.
	/// </summary>
	private bool _inMainMenu = true;
	/// <summary>
	/// XP label animations still running. StopTextAnimations ends and clears them before a new
	/// selection starts its own.
	/// </summary>
	private List<AnimateText.TextAnimation> _textAnimations = new List<AnimateText.TextAnimation>();
	private AudioEmitter _audioEmitter;
	/// <summary>
	/// Read by the glow callbacks of the XP animations. StopTextAnimations sets it false while
	/// ending animations early, so those forced endings spawn no glow clone.
	/// </summary>
	private bool _doGlowAfterTextAnimationsComplete = true;

	public CarDB.Recipe CarRecipe
	{
		get
		{
			return _carCurrentRecipe;
		}
	}

	private Vector3 DraggablePanelSize;
	private ScrollListPanel listpanelscript;
	private UICameraController _uiCameraController;
	private UILabel _nonCustomizableLabel;
	private GameObject _tournamentXp;
	private bool _transactionInProgress;
	/// <summary>
	/// Last hash string built by DebugPrintVisualUpgradeList. OnBackClicked calls that method twice
	/// and reads this field after each call to compare the working and saved recipes.
	/// </summary>
	private string tempvisual;
	private bool _allowInput = true;

	/// <summary>
	/// The setter acts only when the value changes, so setting true twice shows the blocking UI
	/// once. Setting false hides it. It is cleared by a failed hard purchase, by
	/// OnInventoryUpdated, and by the save callback in UpgradeCarAndStoreNewRecipe.
	/// </summary>
	private bool TransactionInProgress
	{
		get
		{
			return _transactionInProgress;
		}
		set
		{
			if (value != _transactionInProgress)
			{
				_transactionInProgress = value;
				if (_transactionInProgress)
				{
					ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
				}
				else
				{
					ScreenManager.Instance.HideBlockingOperationUI();
				}
			}
		}
	}

	/// <summary>
	/// Gates category and part clicks, purchases, install, back, rim selection and the keyboard
	/// shortcuts in Update. While false, each of these returns at once.
	/// </summary>
	public bool AllowInput
	{
		get
		{
			return _allowInput;
		}
		set
		{
			_allowInput = value;
		}
	}

	/// <summary>
	/// Runs before Start. It caches the child objects and components it needs by exact name, and it
	/// hides the tournament XP stamp until OnTournamentXPScore shows it.
	/// </summary>
	private void Awake()
	{
		GameObject objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "contents");
		_nonCustomizableLabel = Util.GetObjectExactMatch(base.gameObject, "NonCustomizableLabel").GetComponent<UILabel>();
		_nonCustomizableLabel.text = string.Empty;
		_grid = Util.FindComponent<UIGrid>(objectExactMatch);
		_info = Util.GetObjectExactMatch(base.gameObject, "VisualUpgradeItemInfo");
		_audioEmitter = GetComponent<AudioEmitter>();
		// Needs a scene object named exactly "3D_UI_MANAGER(Clone)" that carries a
		// UICameraController.
		_uiCameraController = GameObject.Find("3D_UI_MANAGER(Clone)").GetComponent<UICameraController>();
		_isElite = Profile.Instance.Recipe.IsEliteCar();
		_tournamentXp = Util.GetObjectExactMatch(base.gameObject, "TournamentXp");
		NGUITools.SetActive(_tournamentXp, false);
	}

	/// <summary>
	/// The order matters. InitializePlayerCar fills _carMetaData and _carCreator, which the list
	/// and preview code need. The labels are found before ToggleButtons uses them. The working
	/// recipe is copied before DisplayMainVisualUpgradeList, because installed-part checks read it.
	/// </summary>
	private void Start()
	{
		InitializePlayerCar();
		Sequence.Component.Activate(base.gameObject, "OnVisualUpgradeUIOpened", typeof(SequenceEvent_GameEvent));
		// The record of the active car. Its car id and recipe string name the thumbnail files
		// written and deleted in UpgradeCarAndStoreNewRecipe and DebugVisualUpgrade.
		_record = CarManager.Instance.GetCar(Profile.Instance.ActiveCarId, Profile.Instance.ActiveRecipeHash);
		_rimPaintBarGameObj = Util.GetObjectExactMatch(base.gameObject, "RimPaintBar");
		NGUITools.SetActive(_rimPaintBarGameObj, false);
		GameObject objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "Name_lbl");
		_labelVUName = Util.FindComponent<UILabel>(objectExactMatch);
		objectExactMatch = Util.GetObjectExactMatch(base.gameObject, "CashAward_lbl");
		_labelVUCashAward = Util.FindComponent<UILabel>(objectExactMatch);
		_hardCurrencyBtn = Util.GetObjectExactMatch(base.gameObject, "HardCur_btn");
		_softCurrencyBtn = Util.GetObjectExactMatch(base.gameObject, "SoftCur_btn");
		_gachaUpgradeBtn = Util.GetObjectExactMatch(base.gameObject, "GachaCur_btn");
		_installBtn = Util.GetObjectExactMatch(base.gameObject, "Install_btn");
		_removeBtn = Util.GetObjectExactMatch(base.gameObject, "Remove_btn");
		_rightAnchor = Util.GetObjectExactMatch(base.gameObject, "Right").GetComponent<UIAnchor>();
		_gachaTexture = Util.GetObjectExactMatch(base.gameObject, "gacha_texture").GetComponent<UITexture>();
		_gachaLabel = Util.GetObjectExactMatch(base.gameObject, "gacha_label").GetComponent<UILabel>();
		ToggleButtons(false, false, false, false);
		_cameraRotation = Camera.mainCamera.GetComponent<CameraRotation>();
		_uiCamera = GameObject.Find("Camera").camera;
		// Round-trips the saved recipe through JSON, so preview changes go to a separate object.
		// The savingUpgrades callback is empty, so its result is ignored.
		_carCurrentRecipe = new CarDB.Recipe(Profile.Instance.Recipe.ToJson());
		_carCurrentRecipe.savingUpgrades(SafeAction.Wrap(this, (bool success) => { }));
		NGUITools.SetActive(_info, false);
		DisplayMainVisualUpgradeList();
		if (_gachaTexture != null)
		{
			// Loads the gacha icon by path asynchronously. OnDestroy releases the same path.
			// OnGachaTexture ignores a null result and keeps the current texture.
			TexturePoolManager.Instance.LoadTexture("ui_gacha/Gacha_Icons_Visual", this, OnGachaTexture);
		}
	}

	/// <summary>
	/// The flag is lowered around the End calls so glow callbacks fired by a forced end do nothing.
	/// It is raised again so the next animations can glow normally.
	/// </summary>
	private void StopTextAnimations()
	{
		_doGlowAfterTextAnimationsComplete = false;
		foreach (AnimateText.TextAnimation textAnimation in _textAnimations)
		{
			textAnimation.End();
		}
		_doGlowAfterTextAnimationsComplete = true;
		_textAnimations.Clear();
	}

	private void OnGachaTexture(Texture2D texture)
	{
		if (texture != null)
		{
			_gachaTexture.mainTexture = texture;
		}
	}

	private void OnDestroy()
	{
		TexturePoolManager.Instance.ReleaseTexture("ui_gacha/Gacha_Icons_Visual");
	}

	/// <summary>
	/// Decides which action buttons show. If free visual upgrades remain and any buy option is
	/// asked for, both currency buttons give way to the gacha button, which shows the remaining
	/// count. Otherwise each currency button shows only if it was asked for and its label's price
	/// is above zero. For example, softCur true with label "0" keeps the soft button hidden.
	/// Install and remove follow their arguments directly.
	/// </summary>
	private void ToggleButtons(bool softCur, bool hardCur, bool installVU, bool removeVU)
	{
		int num = Convert.ToInt32(_softCurrencyLbl.text);
		int num2 = Convert.ToInt32(_hardCurrencyLbl.text);
		int numFreeVisualUpgrades = Setup.Instance.InventoryListener.NumFreeVisualUpgrades;
		if (numFreeVisualUpgrades > 0 && (softCur || hardCur))
		{
			NGUITools.SetActive(_gachaUpgradeBtn, true);
			NGUITools.SetActive(_softCurrencyBtn, false);
			NGUITools.SetActive(_hardCurrencyBtn, false);
			if (_gachaLabel != null)
			{
				_gachaLabel.text = EB.Localizer.Format("ID_VISUAL_UPGRADE_GACHA_COUNT", numFreeVisualUpgrades);
			}
		}
		else
		{
			NGUITools.SetActive(_gachaUpgradeBtn, false);
			NGUITools.SetActive(_softCurrencyBtn, num > 0 && softCur);
			NGUITools.SetActive(_hardCurrencyBtn, num2 > 0 && hardCur);
		}
		NGUITools.SetActive(_installBtn, installVU);
		NGUITools.SetActive(_removeBtn, removeVU);
	}

	/// <summary>
	/// Rebuilds the scroll list with one entry per category enum value, leaving out values 6, 8, 9
	/// and 10. Each entry calls OnVisualUpgradeListClicked with its category.
	/// </summary>
	private void DisplayMainVisualUpgradeList()
	{
		InitializeVisualUpgradeScrollList(_scrollListItem);
		int length = Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)).Length;
		ScrollListItemVisualUpgrade scrollListItemVisualUpgrade = null;
		for (int i = 0; i < length; i++)
		{
			if (i != 8 && i != 10 && i != 9 && i != 6)
			{
				scrollListItemVisualUpgrade = _scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeListClicked", EB.Localizer.GetString("ID_VISUAL_UPGRADE_" + ((CarDB.VISUAL_UPGRADE_CATEGORY)i).ToString()), "vu_icon_" + ((CarDB.VISUAL_UPGRADE_CATEGORY)i).ToString().ToLower(), (CarDB.VISUAL_UPGRADE_CATEGORY)i, 2f);
				scrollListItemVisualUpgrade.ShowTextureOnClick = true;
			}
		}
		// Limits touch-driven camera rotation to the screen area above the list. The limit is half
		// the screen height, plus the list's screen y, minus half the height of the last added
		// entry.
		_cameraRotation._touchYCutoff = _uiCamera.GetScreenHeight() / 2f + _uiCamera.WorldToScreenPoint(_scrollBar.transform.position).y - scrollListItemVisualUpgrade.GetSize().y * 0.5f;
		StartCoroutine(SetClipping());
	}

	/// <summary>
	/// Opens a category. It moves and rotates the camera, sorts that category's parts by screen
	/// order and rebuilds the list. It then finds the part the working recipe has installed and
	/// invokes that item's click handler, so the installed part appears selected.
	/// </summary>
	private void OnVisualUpgradeListClicked(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
	{
		if (!_allowInput)
		{
			return;
		}
		_uiCameraController.MoveCameraToVisualUpgradeLocator(visualUpgradeCategory);
		if (Camera.mainCamera != null)
		{
			Camera.mainCamera.SendMessage("RotateCarToVisualUpgradeAngle", visualUpgradeCategory);
		}
		_inMainMenu = false;
		List<CarDB.VisualUpgradeMetaData> visualUpgradeMetaDataList = CarDB.GetVisualUpgradeMetaDataList(visualUpgradeCategory);
		visualUpgradeMetaDataList.Sort(CompareVUItems);
		ScrollListItemVisualUpgrade scrollListItemVisualUpgrade = null;
		// The three rim-related cases other than RIM build nothing here, so the list already on
		// screen stays. Every other category except RIM uses the default branch.
		switch (visualUpgradeCategory)
		{
		default:
			InitializeVisualUpgradeScrollList(_scrollListItem);
			AddDeleteVisualUpgradeButtonIfNeeded(visualUpgradeCategory);
			for (int j = 0; j < visualUpgradeMetaDataList.Count; j++)
			{
				// A category marked non-customizable for this car, or any elite car, ends the
				// whole loop. The list then holds only the removal entry, if that category has
				// one.
				if (_carMetaData.nonCustomizableVUpgradeList.Contains(visualUpgradeCategory) || _isElite)
				{
					break;
				}
				if (!MatchDeviceType((CarDB.VISUAL_UPGRADE_DEVICE_TYPE)visualUpgradeMetaDataList[j].visualUpgradeDeviceType))
				{
					continue;
				}
				// OEM parts are listed only when they are this car's stock part. They are always
				// shown as owned.
				if (visualUpgradeMetaDataList[j].visualUpgradeOEM)
				{
					if (IsStockPart(visualUpgradeMetaDataList[j]))
					{
						_visualUpgradeItems.Add(_scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeClicked", string.Empty, visualUpgradeMetaDataList[j], true, 2f));
					}
				}
				else
				{
					// Stock parts count as owned without an inventory check. The owned value is
					// passed to the item as its owned indicator.
					bool flag = true;
					if (!IsStockPart(visualUpgradeMetaDataList[j]))
					{
						flag = Profile.ItemOwned(Profile.Instance.Recipe.Name, visualUpgradeMetaDataList[j]);
					}
					// A part marked hidden appears only if owned or while the debug unlock is on.
					// Parts whose hash the car excludes are never added.
					if (flag || !visualUpgradeMetaDataList[j].visualUpgradeHidden || DebugMenu.debugUnlock)
					{
						if (!_carMetaData.nonCustomizableVUpgradeHashList.Contains(visualUpgradeMetaDataList[j].Hash))
						{
							_visualUpgradeItems.Add(_scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeClicked", string.Empty, visualUpgradeMetaDataList[j], flag, 2f));
						}
					}
				}
				// Only body-paint items raise their texture on selection and show a shadow.
				if (visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.BODY && _visualUpgradeItems.Count > 0)
				{
					_visualUpgradeItems[_visualUpgradeItems.Count - 1].MoveTextureUpOnSelection = true;
				}
				if (_visualUpgradeItems.Count > 0)
				{
					_visualUpgradeItems[_visualUpgradeItems.Count - 1].ShowTextureOnClick = true;
					_visualUpgradeItems[_visualUpgradeItems.Count - 1].ShowShadow = visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.BODY;
					// Remembers the last listed part that matches the working recipe's installed
					// hash. It is clicked after the switch.
					if (IsInstalledPart(visualUpgradeMetaDataList[j]) && !_carMetaData.nonCustomizableVUpgradeHashList.Contains(visualUpgradeMetaDataList[j].Hash))
					{
						scrollListItemVisualUpgrade = _visualUpgradeItems[_visualUpgradeItems.Count - 1];
					}
				}
			}
			break;
		case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL:
		case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR:
		case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR:
			break;
		// Rims use the same filters as other parts, but ownership means owning the rim with at
		// least one paint. ToggleRimPaintBar builds the paint grid on first use while keeping it
		// hidden.
		case CarDB.VISUAL_UPGRADE_CATEGORY.RIM:
			InitializeVisualUpgradeScrollList(_scrollListItem);
			ToggleRimPaintBar(false, CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
			for (int i = 0; i < visualUpgradeMetaDataList.Count; i++)
			{
				if (_carMetaData.nonCustomizableVUpgradeList.Contains(visualUpgradeCategory) || _isElite)
				{
					break;
				}
				if (!MatchDeviceType((CarDB.VISUAL_UPGRADE_DEVICE_TYPE)visualUpgradeMetaDataList[i].visualUpgradeDeviceType))
				{
					continue;
				}
				bool flag2 = true;
				if (!IsStockPart(visualUpgradeMetaDataList[i]))
				{
					// Stops at the first paint owned with this rim. If no paint is owned, flag2
					// keeps the result of the last check.
					List<CarDB.VisualUpgradeMetaData> visualUpgradeMetaDataList2 = CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL);
					for (int k = 0; k < visualUpgradeMetaDataList2.Count; k++)
					{
						flag2 = Profile.RimOwned(Profile.Instance.Recipe.Name, visualUpgradeMetaDataList[i], visualUpgradeMetaDataList2[k]);
						if (flag2)
						{
							break;
						}
					}
				}
				if (visualUpgradeMetaDataList[i].visualUpgradeOEM)
				{
					if (IsStockPart(visualUpgradeMetaDataList[i]))
					{
						_visualUpgradeItems.Add(_scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeClicked", string.Empty, visualUpgradeMetaDataList[i], true, 2f));
					}
				}
				else if (flag2 || !visualUpgradeMetaDataList[i].visualUpgradeHidden || DebugMenu.debugUnlock)
				{
					if (!_carMetaData.nonCustomizableVUpgradeHashList.Contains(visualUpgradeMetaDataList[i].Hash))
					{
						// Here flag2 only controls whether a hidden rim is shown. The item's owned
						// indicator comes from a plain item-ownership check.
						_visualUpgradeItems.Add(_scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeClicked", string.Empty, visualUpgradeMetaDataList[i], Profile.ItemOwned(Profile.Instance.Recipe.Name, visualUpgradeMetaDataList[i]), 2f));
					}
				}
				if (IsInstalledPart(visualUpgradeMetaDataList[i]) && _visualUpgradeItems.Count > 0 && !_carMetaData.nonCustomizableVUpgradeHashList.Contains(visualUpgradeMetaDataList[i].Hash))
				{
					scrollListItemVisualUpgrade = _visualUpgradeItems[_visualUpgradeItems.Count - 1];
				}
			}
			_setInitialRimMat = true;
			// When the installed rim is the stock one and is customizable, the paint bar stays
			// hidden and the rim is marked owned. In every other case the paint bar is shown.
			if (scrollListItemVisualUpgrade != null && IsStockPart(scrollListItemVisualUpgrade.VisualUpgradeMetadata) && IsInstalledPart(scrollListItemVisualUpgrade.VisualUpgradeMetadata) && IsCustomizable(scrollListItemVisualUpgrade.VisualUpgradeMetadata))
			{
				ToggleRimPaintBar(false, CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
				ToggleOwnedIcon(scrollListItemVisualUpgrade.VisualUpgradeMetadata, true);
			}
			else
			{
				ToggleRimPaintBar(true, CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
			}
			break;
		}
		if (scrollListItemVisualUpgrade != null)
		{
			scrollListItemVisualUpgrade.OnScrollItemClicked();
		}
		// Non-customizable categories and elite cars hide the list and the paint bar, and put a
		// key built from the category name into the notice label.
		if (_carMetaData.nonCustomizableVUpgradeList.Contains(visualUpgradeCategory))
		{
			NGUITools.SetActive(_scrollBar.gameObject, false);
			ToggleRimPaintBar(false, null);
			_nonCustomizableLabel.text = "ID_VISUAL_UPGRADE_NON_CUSTOMIZABLE_" + visualUpgradeCategory.ToString();
		}
		else if (Profile.Instance.Recipe.IsEliteCar())
		{
			NGUITools.SetActive(_scrollBar.gameObject, false);
			ToggleRimPaintBar(false, null);
			_nonCustomizableLabel.text = "ID_VISUAL_UPGRADE_NON_CUSTOMIZABLE_" + visualUpgradeCategory.ToString();
		}
		else
		{
			NGUITools.SetActive(_scrollBar.gameObject, true);
			_nonCustomizableLabel.text = string.Empty;
		}
		// The clip range depends on the new list's item count, so it is recomputed after each
		// rebuild.
		StartCoroutine(SetClipping());
	}

	/// <summary>
	/// Filters parts by device type. ALL, ANDROID and unknown values pass, and APPLE never passes.
	/// SAMSUNG passes when the device model contains the tuned key name, ignoring case: a key "abc"
	/// matches a model "xABCy".
	/// </summary>
	private bool MatchDeviceType(CarDB.VISUAL_UPGRADE_DEVICE_TYPE visualUpgradeDeviceType)
	{
		switch (visualUpgradeDeviceType)
		{
		case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.ALL:
			return true;
		case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.SAMSUNG:
			return SystemInfo.deviceModel.ToUpper().Contains(Tuning.Instance.SamsungDeviceKeyName.ToUpper());
		case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.ANDROID:
			return true;
		case CarDB.VISUAL_UPGRADE_DEVICE_TYPE.APPLE:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Adds a "nothing" entry with an empty prefab path for five categories. DoVisualUpgradeClicked
	/// treats an empty prefab path as removing that category's part from the working recipe.
	/// </summary>
	private void AddDeleteVisualUpgradeButtonIfNeeded(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
	{
		CarDB.VisualUpgradeMetaData visualUpgradeMetaData = new CarDB.VisualUpgradeMetaData();
		visualUpgradeMetaData.visualUpgradeCategory = (int)visualUpgradeCategory;
		visualUpgradeMetaData.visualUpgradeUIIconName = "Vinyl_Nothing";
		visualUpgradeMetaData.visualUpgradePrefabPath = string.Empty;
		switch (visualUpgradeCategory)
		{
		case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
		case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
		case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
		case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
		case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
			_visualUpgradeItems.Add(_scrollBar.AddItemToPanel(base.gameObject, "OnVisualUpgradeClicked", string.Empty, visualUpgradeMetaData, false, 2f));
			_visualUpgradeItems[_visualUpgradeItems.Count - 1].ShowTextureOnClick = true;
			break;
		}
	}

	public void OnVisualUpgradeClicked(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		if (!_allowInput)
		{
			return;
		}
		base.StartCoroutine(DoVisualUpgradeClicked(visualUpgradeMetadata));
	}

	/// <summary>
	/// Handles a part click in one of three ways. Removal entries clear the category and rebuild
	/// the car. Category values 7, 8, 9 and 10 are handed to OnRimOrRimMaterialSelected. Any other
	/// part updates name, prices, XP, sale banners and buttons, then previews the part. Both
	/// non-rim paths leave the loading popup up while the car rebuilds.
	/// </summary>
	private IEnumerator DoVisualUpgradeClicked(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{

		if (_isElite)
		{
			yield break;
		}
		string bonus = EB.Localizer.Format("ID_UI_HUD_BONUS");
		if (visualUpgradeMetadata.visualUpgradePrefabPath.Equals(string.Empty))
		{
			NGUITools.SetActive(_info, false);
			_labelVUName.text = string.Empty;
			_labelVUCashAward.text = string.Format("{0}", 0);
			_carCurrentRecipe.RemoveVisualUpgrade(visualUpgradeMetadata.VisualUpgradeCategory);
			ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
			yield return _carCreator.BuildVisualUpgrade(_carCurrentRecipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
			ScreenManager.Instance.ClosePopup("LoadingVuUI");
			DebugPrintVisualUpgradeList(_carCurrentRecipe);
			ToggleButtons(false, false, false, true);
			yield break;
		}
		// OnRimOrRimMaterialSelected runs as its own coroutine. This method goes on to Cleanup and
		// UnloadUnusedAssets without waiting for it.
		if (visualUpgradeMetadata.visualUpgradeCategory == 7 || visualUpgradeMetadata.visualUpgradeCategory == 9 || visualUpgradeMetadata.visualUpgradeCategory == 8 || visualUpgradeMetadata.visualUpgradeCategory == 10)
		{
			StartCoroutine(OnRimOrRimMaterialSelected(visualUpgradeMetadata));
			_softCurrencyBtn.transform.localPosition = _softButtonPositionRim;
			_hardCurrencyBtn.transform.localPosition = _hardButtonPositionRim;
			_installBtn.transform.localPosition = _installButtonPositionRim;
			_removeBtn.transform.localPosition = _installButtonPositionRim;
		}
		else
		{
			NGUITools.SetActive(_info, true);
			StopTextAnimations();
			_labelVUName.text = EB.Localizer.GetString(visualUpgradeMetadata.visualUpgradeUIName);
			// Style bonus is the car-class cash multiplier times the part's bonus, rounded. A
			// multiplier of 1.5 and a bonus of 100 shows 150.
			int styleBonus = Mathf.RoundToInt(Tuning.Instance.CashBonusCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * visualUpgradeMetadata.visualUpgradeSoftCurrencyStyleBonus);
			_labelVUCashAward.text = EB.Localizer.Format("ID_UI_VIS_UPGRADE_AWARDTEXT", styleBonus.ToString());
			NGUITools.SetActive(_softCurrencyBtn, visualUpgradeMetadata.visualUpgradeSoftCurrency > 0f);
			NGUITools.SetActive(_hardCurrencyBtn, visualUpgradeMetadata.visualUpgradeHardCurrency > 0f);
			_softCurrencyBtn.transform.localPosition = _softButtonPositionDefault;
			// This relies on the soft button's active state set just above: the hard button takes
			// the NoSoft position when the soft button is hidden.
			_hardCurrencyBtn.transform.localPosition = ((!_softCurrencyBtn.activeSelf) ? _hardButtonPositionDefaultNoSoft : _hardButtonPositionDefault);
			_installBtn.transform.localPosition = _installButtonPositionDefault;
			_removeBtn.transform.localPosition = _installButtonPositionDefault;
			// Body-paint parts raise all four buttons by 0.08, matching the raised texture of body
			// items.
			if (visualUpgradeMetadata.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.BODY)
			{
				_softCurrencyBtn.transform.localPosition += new Vector3(0f, 0.08f, 0f);
				_hardCurrencyBtn.transform.localPosition += new Vector3(0f, 0.08f, 0f);
				_installBtn.transform.localPosition += new Vector3(0f, 0.08f, 0f);
				_removeBtn.transform.localPosition += new Vector3(0f, 0.08f, 0f);
			}
			// Shown soft price: the sale price if above zero, otherwise the base. Members then
			// lose the base times the premium discount, truncated, and the result is multiplied by
			// the class multiplier. Base 1000, sale 800, discount 0.1 and multiplier 2 gives (800
			// - 100) × 2 = 1400.
			bool softSale = visualUpgradeMetadata.visualUpgradeSoftCurrencySale > 0f;
			float softCostPremiumDiscount = PremiumAccountManager.Instance.IsMember() ? (visualUpgradeMetadata.visualUpgradeSoftCurrency * Tuning.Instance.PremiumAccountDiscount) : 0f;
			int softCost = (softSale ? ((int)visualUpgradeMetadata.visualUpgradeSoftCurrencySale) : ((int)visualUpgradeMetadata.visualUpgradeSoftCurrency));
			softCost -= (int)softCostPremiumDiscount;
			_softCurrencyLbl.text = string.Format("{0:0}", (float)Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * softCost);
			// XP is computed from the undiscounted base times the class multiplier, so sales and
			// member discounts do not change the XP shown.
			int softCostForXp = Mathf.RoundToInt((float)Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * visualUpgradeMetadata.visualUpgradeSoftCurrency);
			float originalSoftXp = Economy.CalculateXPForSoftSpent(softCostForXp, false);
			_softXPRewardLbl.text = bonus + " +" + originalSoftXp;
			// For members the label counts up from the normal XP to the premium XP over 0.4
			// seconds. When it finishes, a glowing copy of the final number is spawned, unless
			// StopTextAnimations ended it.
			if (PremiumAccountManager.Instance.IsMember())
			{
				float premiumSoftXp = Economy.CalculateXPForSoftSpent(softCostForXp, true);
				EB.Action<UILabel> cbSoft = SafeAction.Wrap(this, delegate(UILabel l)
				{
					if (_doGlowAfterTextAnimationsComplete)
					{
						GlowText(l, premiumSoftXp.ToString(), true);
					}
				});
				_textAnimations.Add(AnimateText.Do(_softXPRewardLbl, originalSoftXp, premiumSoftXp, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbSoft));
			}
			// Whenever the shown price differs from the base, the struck-out label shows the base
			// times the class multiplier.
			if (softCost != visualUpgradeMetadata.visualUpgradeSoftCurrency)
			{
				EB.UIUtils.SetLabelContents(base.gameObject, "LabelSoftCostSale", Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * visualUpgradeMetadata.visualUpgradeSoftCurrency);
			}
			GameObject softSaleBanner = Util.GetObjectExactMatch(base.gameObject, "SaleBannerSoft");
			if (softSaleBanner != null)
			{
				NGUITools.SetActive(softSaleBanner, softCost != visualUpgradeMetadata.visualUpgradeSoftCurrency);
			}
			// The VIP icon shows whenever the part has no sale price. A banner that appears only
			// because of the member discount therefore carries the VIP icon rather than the sale
			// label.
			bool vipIconRequired = !softSale;
			NGUITools.SetActive(Util.GetObjectExactMatch(softSaleBanner, "LabelSale"), softSale);
			if (softSale)
			{
				EB.UIUtils.SetLabelContents(softSaleBanner, "LabelSale", "ID_INVENTORY_SALE");
			}
			GameObject vipIcon = Util.GetObjectExactMatch(softSaleBanner, "VipIcon");
			if (vipIcon != null)
			{
				vipIcon.SetActive(vipIconRequired);
			}
			// The hard price is derived the same way: sale or base, minus the member discount on
			// the base, times the hard class multiplier.
			bool hardSale = visualUpgradeMetadata.visualUpgradeHardCurrencySale > 0f;
			float hardCostPremiumDiscount = PremiumAccountManager.Instance.IsMember() ? (visualUpgradeMetadata.visualUpgradeHardCurrency * Tuning.Instance.PremiumAccountDiscount) : 0f;
			int hardCost = (hardSale ? ((int)visualUpgradeMetadata.visualUpgradeHardCurrencySale) : ((int)visualUpgradeMetadata.visualUpgradeHardCurrency));
			hardCost -= (int)hardCostPremiumDiscount;
			_hardCurrencyLbl.text = string.Format("{0:0}", (float)Tuning.Instance.HardCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * hardCost);
			if (hardCost != visualUpgradeMetadata.visualUpgradeHardCurrency)
			{
				EB.UIUtils.SetLabelContents(base.gameObject, "LabelHardCostSale", visualUpgradeMetadata.visualUpgradeHardCurrency);
			}
			GameObject hardSaleBanner = Util.GetObjectExactMatch(base.gameObject, "SaleBannerHard");
			if (hardSaleBanner != null)
			{
				NGUITools.SetActive(hardSaleBanner, hardCost != visualUpgradeMetadata.visualUpgradeHardCurrency);
			}
			vipIconRequired = !hardSale;
			NGUITools.SetActive(Util.GetObjectExactMatch(hardSaleBanner, "LabelSale"), hardSale);
			if (hardSale)
			{
				EB.UIUtils.SetLabelContents(hardSaleBanner, "LabelSale", "ID_INVENTORY_SALE");
			}
			vipIcon = Util.GetObjectExactMatch(hardSaleBanner, "VipIcon");
			if (vipIcon != null)
			{
				vipIcon.SetActive(vipIconRequired);
			}
			_hardXPRewardLbl.text = string.Empty;
			float originalHardXp = Economy.CalculateXPForVisualUpgradeHardSpent(_carCurrentRecipe.CarClass, visualUpgradeMetadata, false);
			_hardXPRewardLbl.text = bonus + " +" + originalHardXp;
			if (PremiumAccountManager.Instance.IsMember())
			{
				float premiumHardXp = Economy.CalculateXPForVisualUpgradeHardSpent(_carCurrentRecipe.CarClass, visualUpgradeMetadata, true);
				EB.Action<UILabel> cbHard = SafeAction.Wrap(this, delegate(UILabel l)
				{
					if (_doGlowAfterTextAnimationsComplete)
					{
						GlowText(l, premiumHardXp.ToString(), true);
					}
				});
				_textAnimations.Add(AnimateText.Do(_hardXPRewardLbl, originalHardXp, premiumHardXp, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbHard));
			}
			// Button choice: an equipped part, or an unowned part with "_tutorial_" in its name,
			// gets no buttons. An owned or stock part gets Install. Anything else gets the buy
			// buttons, which ToggleButtons may swap for the gacha button.
			if (IsEquipped(visualUpgradeMetadata) || (visualUpgradeMetadata.visualUpgradeName.Contains("_tutorial_") && !Profile.ItemOwned(Profile.Instance.Recipe.Name, visualUpgradeMetadata)))
			{
				ToggleButtons(false, false, false, false);
			}
			else if (Profile.ItemOwned(Profile.Instance.Recipe.Name, visualUpgradeMetadata) || IsStockPart(visualUpgradeMetadata))
			{
				ToggleButtons(false, false, true, false);
			}
			else
			{
				ToggleButtons(true, true, false, false);
			}
			// The preview goes into the working recipe only. Clearing the paint makes Purchase and
			// DoPurchase treat this as a single item.
			_carCurrentRecipe.SetVisualUpgrade(visualUpgradeMetadata);
			ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
			yield return _carCreator.BuildVisualUpgrade(_carCurrentRecipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
			ScreenManager.Instance.ClosePopup("LoadingVuUI");
			_curVUMetaData = visualUpgradeMetadata;
			_curRimPaintVUMetaData = null;
		}
		// Runs after both the single-part path and the hand-off to the rim coroutine, and frees
		// assets left by the rebuild.
		_carCreator.Cleanup(visualUpgradeMetadata.VisualUpgradeCategory);
		Assets.UnloadUnusedAssets();
		DebugPrintVisualUpgradeList(_carCurrentRecipe);
	}

	/// <summary>
	/// Handles rim-related clicks. Category values 7 and 9 choose a rim: a paint is picked for it,
	/// the rim and paint prices are combined, XP labels are set, and both parts are previewed.
	/// Value 8 swaps only the paint. Every path ends by choosing buttons from whether the
	/// rim-plus-paint pair is equipped, owned or stock.
	/// </summary>
	private IEnumerator OnRimOrRimMaterialSelected(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		if (!_allowInput)
		{
			yield break;
		}
		string bonus = EB.Localizer.Format("ID_UI_HUD_BONUS");
		if (visualUpgradeMetadata.visualUpgradeCategory == 7 || visualUpgradeMetadata.visualUpgradeCategory == 9)
		{
			StopTextAnimations();
			_curVUMetaData = visualUpgradeMetadata;
			// Picks the paint that goes with the rim. A stock rim takes the car's stock paint, and
			// the bar shows only for cars whose metadata isFurious flag is set. A non-customizable
			// rim takes its default material with the bar hidden. Any other rim starts on the
			// first swatch with the bar shown.
			if (IsStockPart(visualUpgradeMetadata))
			{
				EB.Debug.Log("StockPart: " + visualUpgradeMetadata.visualUpgradeName);
				ToggleRimPaintBar(_carMetaData.isFurious, CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
				_curRimPaintVUMetaData = GetStockVisualUpgardeMetadata(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL);
			}
			else if (!IsCustomizable(visualUpgradeMetadata))
			{
				EB.Debug.Log("Not customizable: " + visualUpgradeMetadata.visualUpgradeName);
				ToggleRimPaintBar(false, null);
				_curRimPaintVUMetaData = CarDB.GetVisualUpgradeMetaData(visualUpgradeMetadata.visualUpgradeDefaultMaterialHash);
			}
			else
			{
				EB.Debug.Log("dunno what this is: " + visualUpgradeMetadata.visualUpgradeName);
				ToggleRimPaintBar(true, CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
				_curRimPaintVUMetaData = _rimPaintPanelItems[0].VisualUpgradeMetadata;
			}
			// The paint is written to the working recipe here, and the rim further down, so a
			// single rebuild shows both.
			_carCurrentRecipe.SetVisualUpgrade(_curRimPaintVUMetaData);
			ToggleOwnedIcons();
			NGUITools.SetActive(_info, true);
			_labelVUName.text = EB.Localizer.GetString(visualUpgradeMetadata.visualUpgradeUIName);
			int styleBonus = Mathf.RoundToInt(Tuning.Instance.CashBonusCarClassMultiplier[(int)_carCurrentRecipe.CarClass] * visualUpgradeMetadata.visualUpgradeSoftCurrencyStyleBonus);
			_labelVUCashAward.text = EB.Localizer.Format("ID_UI_VIS_UPGRADE_AWARDTEXT", styleBonus.ToString());
			float softCurrency = 0f;
			// Combined soft price: each part's sale or base, summed, times the class multiplier,
			// minus the member discount on both bases. Rim 500, paint sale 100 with base 200,
			// multiplier 2 and discount 0.1 gives (500 + 100) × 2 - 70 = 1130.
			softCurrency += ((visualUpgradeMetadata.visualUpgradeSoftCurrencySale > 0f) ? visualUpgradeMetadata.visualUpgradeSoftCurrencySale : visualUpgradeMetadata.visualUpgradeSoftCurrency);
			softCurrency += ((_curRimPaintVUMetaData.visualUpgradeSoftCurrencySale > 0f) ? _curRimPaintVUMetaData.visualUpgradeSoftCurrencySale : _curRimPaintVUMetaData.visualUpgradeSoftCurrency);
			softCurrency *= Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass];
			float softCostPremiumDiscount = PremiumAccountManager.Instance.IsMember() ? ((visualUpgradeMetadata.visualUpgradeSoftCurrency + _curRimPaintVUMetaData.visualUpgradeSoftCurrency) * Tuning.Instance.PremiumAccountDiscount) : 0f;
			softCurrency -= softCostPremiumDiscount;
			// The undiscounted base of both parts times the multiplier, for example (500 + 200) ×
			// 2 = 1400. It feeds the banner's original price and the XP.
			float softCurrencyBase = visualUpgradeMetadata.visualUpgradeSoftCurrency + _curRimPaintVUMetaData.visualUpgradeSoftCurrency;
			softCurrencyBase *= Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass];
			GameObject saleBannerSoft = Util.GetObjectExactMatch(base.gameObject, "SaleBannerSoft");
			if (saleBannerSoft != null)
			{
				// The banner shows whenever the combined price differs from that base. The sale
				// label shows only if either part has a sale price, and otherwise the VIP icon
				// shows.
				bool showBanner = softCurrency != softCurrencyBase;
				NGUITools.SetActive(saleBannerSoft, showBanner);
				bool isSale = visualUpgradeMetadata.visualUpgradeSoftCurrencySale > 0f || _curRimPaintVUMetaData.visualUpgradeSoftCurrencySale > 0f;
				GameObject vipIcon = Util.GetObjectExactMatch(saleBannerSoft, "VipIcon");
				if (showBanner)
				{
					EB.UIUtils.SetLabelContents(saleBannerSoft, "LabelHardCostSale", string.Format("{0:0}", softCurrencyBase));
				}
				if (isSale)
				{
					EB.UIUtils.SetLabelContents(saleBannerSoft, "LabelSale", "ID_INVENTORY_SALE");
				}
				else
				{
					EB.UIUtils.SetLabelContents(saleBannerSoft, "LabelSale", string.Empty);
				}
				if (vipIcon != null)
				{
					vipIcon.SetActive(!isSale);
				}
			}
			float hardCurrency = 0f;
			hardCurrency += ((visualUpgradeMetadata.visualUpgradeHardCurrencySale > 0f) ? visualUpgradeMetadata.visualUpgradeHardCurrencySale : visualUpgradeMetadata.visualUpgradeHardCurrency);
			hardCurrency += ((_curRimPaintVUMetaData.visualUpgradeHardCurrencySale > 0f) ? _curRimPaintVUMetaData.visualUpgradeHardCurrencySale : _curRimPaintVUMetaData.visualUpgradeHardCurrency);
			hardCurrency *= (float)Tuning.Instance.HardCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass];
			float hardCostPremiumDiscount = PremiumAccountManager.Instance.IsMember() ? ((visualUpgradeMetadata.visualUpgradeHardCurrency + _curRimPaintVUMetaData.visualUpgradeHardCurrency) * Tuning.Instance.PremiumAccountDiscount) : 0f;
			hardCurrency -= hardCostPremiumDiscount;
			float hardCurrencyBase = visualUpgradeMetadata.visualUpgradeHardCurrency + _curRimPaintVUMetaData.visualUpgradeHardCurrency;
			hardCurrencyBase *= (float)Tuning.Instance.HardCurrencyCarClassMultiplier[(int)_carCurrentRecipe.CarClass];
			GameObject saleBannerHard = Util.GetObjectExactMatch(base.gameObject, "SaleBannerHard");
			if (saleBannerHard != null)
			{
				bool showBanner = hardCurrency != hardCurrencyBase;
				NGUITools.SetActive(saleBannerHard, showBanner);
				bool isSale = visualUpgradeMetadata.visualUpgradeHardCurrencySale > 0f || _curRimPaintVUMetaData.visualUpgradeHardCurrencySale > 0f;
				GameObject vipIcon = Util.GetObjectExactMatch(saleBannerHard, "VipIcon");
				if (showBanner)
				{
					EB.UIUtils.SetLabelContents(saleBannerHard, "LabelHardCostSale", string.Format("{0:0}", hardCurrencyBase));
				}
				if (isSale)
				{
					EB.UIUtils.SetLabelContents(saleBannerHard, "LabelSale", "ID_INVENTORY_SALE");
				}
				else
				{
					EB.UIUtils.SetLabelContents(saleBannerHard, "LabelSale", string.Empty);
				}
				if (vipIcon != null)
				{
					vipIcon.SetActive(!isSale);
				}
			}
			NGUITools.SetActive(_softCurrencyBtn, softCurrency > 0f);
			NGUITools.SetActive(_hardCurrencyBtn, hardCurrency > 0f);
			_softCurrencyLbl.text = string.Format("{0:0}", softCurrency);
			if (softCurrency >= 0f)
			{
				// The base is truncated to int for XP. For members the premium XP is round((1 +
				// bonus) × XP): a bonus of 0.2 on 50 XP gives 60.
				float originalSoftXp = Economy.CalculateXPForSoftSpent((int)softCurrencyBase, true);
				_softXPRewardLbl.text = bonus + " +" + originalSoftXp;
				if (PremiumAccountManager.Instance.IsMember())
				{
					float premiumMultiplier = 1f + Tuning.Instance.PremiumAccountXpBonus;
					float premiumSoftXp = Mathf.Round(premiumMultiplier * originalSoftXp);
					EB.Action<UILabel> cbSoft = SafeAction.Wrap(this, delegate(UILabel l)
					{
						if (_doGlowAfterTextAnimationsComplete)
						{
							GlowText(l, premiumSoftXp.ToString(), true);
						}
					});
					_textAnimations.Add(AnimateText.Do(_softXPRewardLbl, originalSoftXp, premiumSoftXp, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbSoft));
				}
			}
			int hardXp = Economy.CalculateXPForVisualUpgradeHardSpent(_carCurrentRecipe.CarClass, visualUpgradeMetadata, true);
			_hardCurrencyLbl.text = string.Format("{0:0}", hardCurrency);
			_hardXPRewardLbl.text = string.Empty;
			_hardXPRewardLbl.text = _hardXPRewardLbl.text + " +" + string.Format("{0:0}", hardXp);
			float originalHardXp = Economy.CalculateXPForVisualUpgradeHardSpent(_carCurrentRecipe.CarClass, visualUpgradeMetadata, true);
			_hardXPRewardLbl.text = bonus + " +" + originalHardXp;
			if (PremiumAccountManager.Instance.IsMember())
			{
				float premiumMultiplier = 1f + Tuning.Instance.PremiumAccountXpBonus;
				float premiumHardXp = Mathf.Round(premiumMultiplier * originalHardXp);
				EB.Action<UILabel> cbHard = SafeAction.Wrap(this, delegate(UILabel l)
				{
					if (_doGlowAfterTextAnimationsComplete)
					{
						GlowText(l, premiumHardXp.ToString(), true);
					}
				});
				_textAnimations.Add(AnimateText.Do(_hardXPRewardLbl, originalHardXp, premiumHardXp, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbHard));
			}
			_carCurrentRecipe.SetVisualUpgrade(visualUpgradeMetadata);
			ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
			yield return _carCreator.BuildVisualUpgrade(_carCurrentRecipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
			ScreenManager.Instance.ClosePopup("LoadingVuUI");
			// After a new rim list, the first rim selection of an equipped rim also highlights and
			// applies every equipped paint swatch. SelectItemWithNoCallback keeps these from
			// re-entering OnVisualUpgradeClicked. Later selections only highlight the first
			// swatch.
			if (_setInitialRimMat)
			{
				_setInitialRimMat = false;
				for (int i = 0; i < _rimPaintPanelItems.Count; i++)
				{
					CarDB.VisualUpgradeMetaData visualUpgradeMetadata2 = _rimPaintPanelItems[i].VisualUpgradeMetadata;
					if (IsEquipped(_curVUMetaData) && IsEquipped(visualUpgradeMetadata2))
					{
						_rimPaintPanelItems[i].SelectItemWithNoCallback();
						_curRimPaintVUMetaData = visualUpgradeMetadata2;
						_carCurrentRecipe.SetVisualUpgrade(visualUpgradeMetadata2);
						ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
						yield return _carCreator.BuildVisualUpgrade(_carCurrentRecipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
						ScreenManager.Instance.ClosePopup("LoadingVuUI");
					}
				}
			}
			else
			{
				_rimPaintPanelItems[0].SelectItemWithNoCallback();
			}
		}
		else if (visualUpgradeMetadata.visualUpgradeCategory == 8)
		{
			_curRimPaintVUMetaData = visualUpgradeMetadata;
			_carCurrentRecipe.SetVisualUpgrade(_curRimPaintVUMetaData);
			ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
			yield return _carCreator.BuildVisualUpgrade(_carCurrentRecipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
			ScreenManager.Instance.ClosePopup("LoadingVuUI");
		}
		// Same button rules as single parts, judged on the rim and paint together.
		if ((IsEquipped(_curVUMetaData) && IsEquipped(_curRimPaintVUMetaData)) || (_curVUMetaData.visualUpgradeName.Contains("_tutorial_") && !Profile.RimOwned(Profile.Instance.Recipe.Name, _curVUMetaData, _curRimPaintVUMetaData)))
		{
			ToggleButtons(false, false, false, false);
		}
		else if (Profile.RimOwned(Profile.Instance.Recipe.Name, _curVUMetaData, _curRimPaintVUMetaData) || IsStockPart(_curVUMetaData, _curRimPaintVUMetaData))
		{
			ToggleButtons(false, false, true, false);
		}
		else
		{
			ToggleButtons(true, true, false, false);
		}
	}

	/// <summary>
	/// Rim items are marked owned if the rim is owned with any swatch. This loop only turns their
	/// indicator on, never off. Other items follow plain ownership. When a rim is current, each
	/// swatch is marked owned if that rim-plus-paint pair is owned or is the stock pair.
	/// </summary>
	private void ToggleOwnedIcons()
	{
		for (int i = 0; i < _visualUpgradeItems.Count; i++)
		{
			if (_visualUpgradeItems[i].VisualUpgradeMetadata.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM)
			{
				for (int j = 0; j < _rimPaintPanelItems.Count; j++)
				{
					if (RimOwned(_visualUpgradeItems[i].VisualUpgradeMetadata, _rimPaintPanelItems[j].VisualUpgradeMetadata))
					{
						ToggleOwnedIcon(_visualUpgradeItems[i].VisualUpgradeMetadata, true);
						break;
					}
				}
			}
			else
			{
				_visualUpgradeItems[i].ToggleOwned(ItemOwned(_visualUpgradeItems[i].VisualUpgradeMetadata));
			}
		}
		if (_curVUMetaData.VisualUpgradeCategory != CarDB.VISUAL_UPGRADE_CATEGORY.RIM)
		{
			return;
		}
		for (int k = 0; k < _rimPaintPanelItems.Count; k++)
		{
			bool flag = RimOwned(_curVUMetaData, _rimPaintPanelItems[k].VisualUpgradeMetadata);
			bool flag2 = IsStockPart(_curVUMetaData, _rimPaintPanelItems[k].VisualUpgradeMetadata);
			_rimPaintPanelItems[k].ToggleOwned(flag || flag2);
		}
	}

	/// <summary>
	/// Matches by metadata reference, not by hash. Only the first match in the part list, or else
	/// in the swatch list, is updated.
	/// </summary>
	private void ToggleOwnedIcon(CarDB.VisualUpgradeMetaData visualUpgradeMetadata, bool visible)
	{
		for (int i = 0; i < _visualUpgradeItems.Count; i++)
		{
			if (_visualUpgradeItems[i].VisualUpgradeMetadata == visualUpgradeMetadata)
			{
				_visualUpgradeItems[i].ToggleOwned(visible);
				return;
			}
		}
		for (int j = 0; j < _rimPaintPanelItems.Count; j++)
		{
			if (_rimPaintPanelItems[j].VisualUpgradeMetadata == visualUpgradeMetadata)
			{
				_rimPaintPanelItems[j].ToggleOwned(visible);
				break;
			}
		}
	}

	private bool ItemOwned(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		return Profile.ItemOwned(Profile.Instance.Recipe.Name, visualUpgradeMetadata);
	}

	private bool RimOwned(CarDB.VisualUpgradeMetaData rimVUMetadata, CarDB.VisualUpgradeMetaData rimPaintVUMetadata)
	{
		return Profile.RimOwned(Profile.Instance.Recipe.Name, rimVUMetadata, rimPaintVUMetadata);
	}

	/// <summary>
	/// Renders the "UICarScreenShotCam" camera into a 300×152 image file. A failed save only logs a
	/// warning.
	/// </summary>
	private void DoTakeScreenShot(string fileName)
	{
		GameObject gameObject = GameObject.Find("UICarScreenShotCam");
		if (TextureUtils.SavePictureToFile(gameObject.camera, 300, 152, fileName, null) != true)
		{
			EB.Debug.LogWarning("Screenshot failed!");
		}
	}

	/// <summary>
	/// Replaces the list panel. The old panel is destroyed, a new one is instantiated under this
	/// object, and it is anchored bottom-left. The first build from the category list starts lower,
	/// with the background pushed down, so AnimateIn can slide both up.
	/// </summary>
	private void InitializeVisualUpgradeScrollList(GameObject scrollListItem)
	{
		if (_scrollBar != null)
		{
			UnityEngine.Object.Destroy(_scrollBar.gameObject);
		}
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(_ScrollListPanel);
		_scrollBar = gameObject.GetComponent<ScrollListPanel>();
		_scrollBar.GridItemPrefab = scrollListItem;
		_scrollBar.gameObject.transform.parent = base.gameObject.transform;
		_scrollBar.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		_scrollBar.gameObject.transform.localPosition = new Vector3(-380f, -530f, -10f);
		UIAnchor uIAnchor = _scrollBar.gameObject.AddComponent<UIAnchor>();
		uIAnchor.uiCamera = GameObject.Find("Camera").camera;
		uIAnchor.side = UIAnchor.Side.BottomLeft;
		if (_inMainMenu && !_startAnimating)
		{
			uIAnchor.relativeOffset = new Vector2(0.099f, -0.41f);
			_draggablePanelBg.transform.localPosition = new Vector3(0f, -435f, 0f);
		}
		else
		{
			uIAnchor.relativeOffset = new Vector2(0.099f, -0.25f);
		}
		StartCoroutine(AnimateIn());
	}

	/// <summary>
	/// Waits 0.3 seconds, except on the first category-list build, then one more frame so the
	/// anchor can place the panel. The anchor is disabled while the tweens run, because an enabled
	/// anchor would keep resetting the position. The raised offset is applied before the anchor is
	/// enabled again.
	/// </summary>
	private IEnumerator AnimateIn()
	{
		if (!_inMainMenu || _startAnimating)
		{
			yield return new WaitForSeconds(0.3f);
		}
		else
		{
			_startAnimating = true;
		}
		yield return null;
		UIAnchor anchor = Util.FindComponent<UIAnchor>(_scrollBar.gameObject);
		anchor.enabled = false;
		AnimatePosition.Do(_draggablePanelBg, EZAnimation.ANIM_MODE.By, new Vector3(_draggablePanelBg.transform.localPosition.x, -307f, _draggablePanelBg.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.2f, 0f);
		AnimatePosition.Do(_scrollBar.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(_scrollBar.transform.localPosition.x, -575f, _scrollBar.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.2f, 0f);
		anchor.relativeOffset = new Vector2(0.099f, -0.25f);
		anchor.enabled = true;
	}

	/// <summary>
	/// Reverse of AnimateIn with sinusIn tweens. It leaves the anchor disabled.
	/// </summary>
	private IEnumerator AnimateOut()
	{
		yield return new WaitForEndOfFrame();
		UIAnchor anchor = Util.FindComponent<UIAnchor>(_scrollBar.gameObject);
		anchor.enabled = false;
		AnimatePosition.Do(_draggablePanelBg, EZAnimation.ANIM_MODE.By, new Vector3(_draggablePanelBg.transform.localPosition.x, -435f, _draggablePanelBg.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.sinusIn), 0.2f, 0f);
		AnimatePosition.Do(_scrollBar.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(_scrollBar.transform.localPosition.x, -699f, _scrollBar.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.sinusIn), 0.2f, 0f);
	}

	/// <summary>
	/// Keyboard shortcuts. Each key advances its own index and cycles that category on the saved
	/// recipe. Spoiler's key cycles SPOILER_MATERIAL, and both U and G cycle underglow. Only one
	/// key is handled per frame, in the order listed.
	/// </summary>
	private void Update()
	{
		if (!_allowInput)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.P))
		{
			_vuBodyPaintIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.BODY, ref _vuBodyPaintIndex);
		}
		else if (Input.GetKeyDown(KeyCode.B))
		{
			_vuDecalBodyIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY, ref _vuDecalBodyIndex);
		}
		else if (Input.GetKeyDown(KeyCode.H))
		{
			_vuDecalHoodIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD, ref _vuDecalHoodIndex);
		}
		else if (Input.GetKeyDown(KeyCode.V))
		{
			_vuVinylIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.VINYL, ref _vuVinylIndex);
		}
		else if (Input.GetKeyDown(KeyCode.S))
		{
			_vuSpoilerIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL, ref _vuSpoilerIndex);
		}
		else if (Input.GetKeyDown(KeyCode.U) || Input.GetKeyDown(KeyCode.G))
		{
			_vuUnderglowIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW, ref _vuUnderglowIndex);
		}
		else if (Input.GetKeyDown(KeyCode.W))
		{
			_vuWheelIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.RIM, ref _vuWheelIndex);
		}
		else if (Input.GetKeyDown(KeyCode.R))
		{
			_vuRimPaintIndex++;
			DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL, ref _vuRimPaintIndex);
		}
	}

	/// <summary>
	/// Waits for the end of the frame so the new list exists, then polls each frame until its
	/// UIPanel is present. The clip width is 201.5 × (n + n - 5) for n items: 7 items give 201.5 ×
	/// 9 = 1813.5, and 5 items give 201.5 × 5.
	/// </summary>
	private IEnumerator SetClipping()
	{
		yield return new WaitForEndOfFrame();
		GameObject contentsGO = _scrollBar.contents.gameObject;
		UIPanel panel = _scrollBar.contents;
		while (panel == null)
		{
			panel = contentsGO.GetComponent<UIPanel>();
			yield return null;
		}
		GameObject[] ListItems = Util.GetObjects(contentsGO, "ScrollListItem");
		panel.clipping = UIDrawCall.Clipping.HardClip;
		int MovementCorrection = ListItems.Length - 5;
		panel.clipRange = new Vector4(441.68f, -58.9f, 201.5f * (float)(ListItems.Length + MovementCorrection), 400f);
	}

	/// <summary>
	/// Finds the player car as the child of "LOCATOR_PLAYER" that carries a CarEngine, and caches
	/// its builder, model attributes and the saved recipe's car metadata. OnCarRebuilt calls it
	/// again so these references follow the car object now in the scene.
	/// </summary>
	private void InitializePlayerCar()
	{
		_playerCarLocator = GameObject.Find("LOCATOR_PLAYER");
		_playerCar = _playerCarLocator.GetComponentInChildren<CarEngine>().gameObject;
		_carCreator = _playerCar.GetComponent<CarCreator>();
		_carModelAttributes = _playerCar.GetComponent<CarModelAttributes>();
		_carMetaData = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
	}

	private void OnCarRebuilt()
	{
		InitializePlayerCar();
	}

	/// <summary>
	/// Steps through a category. With 3 parts, index 3 equals the count, so the part is removed and
	/// the index becomes -1, and the next press sets index 0. Indexes 0 to 2 set that part. This
	/// writes to the saved recipe, not the working copy, and then takes a thumbnail.
	/// </summary>
	private void DebugVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY vuCategory, ref int upgradeIndex)
	{
		List<CarDB.VisualUpgradeMetaData> visualUpgradeMetaDataList = CarDB.GetVisualUpgradeMetaDataList(vuCategory);
		float num = upgradeIndex;
		upgradeIndex %= visualUpgradeMetaDataList.Count;
		CarDB.Recipe recipe = Profile.Instance.Recipe;
		if (num == (float)visualUpgradeMetaDataList.Count)
		{
			upgradeIndex = -1;
			recipe.RemoveVisualUpgrade(vuCategory);
		}
		else
		{
			recipe.SetVisualUpgrade(visualUpgradeMetaDataList[upgradeIndex]);
		}
		ScreenManager.Instance.OpenPopup("LoadingVuUI", true);
		_carCreator.BuildVisualUpgrade(recipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE);
		ScreenManager.Instance.ClosePopup("LoadingVuUI");
		string fileName = "CarThumb_" + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value + "_" + _record.carId + "_" + _record.recipe.GetVisualUpgradeString() + ".jpg";
		StartCoroutine(TakeScreenShot(fileName));
	}

	/// <summary>
	/// Waits for a fixed update so the rebuilt car can render before the capture.
	/// </summary>
	private IEnumerator TakeScreenShot(string fileName)
	{
		yield return new WaitForFixedUpdate();
		DoTakeScreenShot(fileName);
	}

	/// <summary>
	/// Hides the button that was clicked, adds the current part to inventory (as a rim pair if a
	/// paint is set) without any payment, then saves and marks the part owned.
	/// </summary>
	private void OnPurchaseForFree(GameObject caller)
	{
		NGUITools.SetActive(caller, false);
		if (_curRimPaintVUMetaData == null)
		{
			Profile.AddItemToInventory(Profile.Instance.Recipe.Name, _curVUMetaData);
		}
		else
		{
			Profile.AddRimToInventory(Profile.Instance.Recipe.Name, _curVUMetaData, _curRimPaintVUMetaData);
		}
		UpgradeCarAndStoreNewRecipe();
		ToggleOwnedIcon(_curVUMetaData, true);
	}

	/// <summary>
	/// Compares the working and saved recipes through the hash strings left in tempvisual. If they
	/// differ while a buy button is showing, the purchase confirmation popup opens. Otherwise the
	/// screen closes. Input is ignored during a transaction.
	/// </summary>
	private void OnBackClicked()
	{
		if (!_allowInput || TransactionInProgress)
		{
			return;
		}
		Sequence.Component.Activate(base.gameObject, "OnVisualUpgradeBackClicked", typeof(SequenceEvent_GameEvent));
		DebugPrintVisualUpgradeList(_carCurrentRecipe);
		string text = tempvisual;
		DebugPrintVisualUpgradeList(Profile.Instance.Recipe);
		string text2 = tempvisual;
		if (text != text2 && (_softCurrencyBtn.activeSelf || _hardCurrencyBtn.activeSelf))
		{
			ScreenManager.Instance.OpenPopup("VisualPurchaseConfirmUI", true);
		}
		else
		{
			CloseScreen();
		}
	}

	/// <summary>
	/// Always discards the unbought preview and hides buttons, paint bar and info. From the
	/// category list it leaves the screen and removes the touch cutoff. From a part list it
	/// rebuilds the category list and sends the camera to the UNDERGLOW locator.
	/// </summary>
	public void CloseScreen()
	{
		_nonCustomizableLabel.text = string.Empty;
		ResetUnpurchasedVisualUpgradeChanges();
		ToggleButtons(false, false, false, false);
		if (_rimPaintBarGameObj.activeSelf)
		{
			ToggleRimPaintBar(false, null);
		}
		_visualUpgradeItems.Clear();
		NGUITools.SetActive(_info, false);
		if (_inMainMenu)
		{
			_cameraRotation._touchYCutoff = 0f;
			ScreenManager.Instance.CloseScreen();
			UICameraController.Instance.SendMessage("BackSelected");
		}
		else
		{
			_inMainMenu = true;
			DisplayMainVisualUpgradeList();
			UICameraController.Instance.SendMessage("MoveCameraToVisualUpgradeLocator", CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW);
		}
	}

	/// <summary>
	/// Rebuilds the car from the saved recipe and makes a fresh working copy, so a later preview
	/// starts from what is saved.
	/// </summary>
	private void ResetUnpurchasedVisualUpgradeChanges()
	{
		_carCreator.BuildVisualUpgrade(Profile.Instance.Recipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE);
		_carCurrentRecipe = new CarDB.Recipe(Profile.Instance.Recipe.ToJson());
		_carCurrentRecipe.savingUpgrades(SafeAction.Wrap(this, (bool success) => { }));
	}

	/// <summary>
	/// Joins the hash of every category in enum order with '&amp;' and drops the trailing '&amp;'.
	/// Hashes 5, 0 and 7 give "5&amp;0&amp;7". The result is logged and stored in tempvisual.
	/// </summary>
	private void DebugPrintVisualUpgradeList(CarDB.Recipe playerRecipe)
	{
		string text = string.Empty;
		int length = Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)).Length;
		for (int i = 0; i < length; i++)
		{
			text = text + playerRecipe.GetVisualUpgradeHash((CarDB.VISUAL_UPGRADE_CATEGORY)i) + "&";
		}
		text = text.TrimEnd('&');
		EB.Debug.Log("Current Visual Upgrade String: " + text);
		tempvisual = text;
	}

	/// <summary>
	/// Each purchase handler asks for confirmation first and acts only on OK.
	/// </summary>
	public void OnPurchaseWithSoftCurrency()
	{
		if (!_allowInput)
		{
			return;
		}
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC", true, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
			if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
			{
				Purchase(Profile.CURRENCY_TYPE.SOFT);
			}
		});
	}

	public void OnPurchaseWithHardCurrency()
	{
		if (!_allowInput)
		{
			return;
		}
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC", true, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
			if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
			{
				Purchase(Profile.CURRENCY_TYPE.HARD);
			}
		});
	}

	/// <summary>
	/// The token path uses one "vu" inventory item and grants the part right away through
	/// DoPurchase. It records one token paid and no XP.
	/// </summary>
	public void OnPurchaseWithToken()
	{
		if (!_allowInput)
		{
			return;
		}
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_UPGRADE_CONFIRM_TITLE", "ID_UI_UPGRADE_CONFIRM_DESC", true, delegate(PopupScript.CALLBACK_BUTTON callbackButton)
		{
			if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
			{
				_audioEmitter.Play(_purchaseHard);
				EB.Sparx.Hub.Instance.InventoryManager.UseItem("vu", 1);
				DoPurchase(0, 0, 1, 0);
			}
		});
	}

	/// <summary>
	/// Returns without charging if the part, or the rim-plus-paint pair, is already owned. num sums
	/// base prices and is used for soft XP. actualCurrencyAmount sums sale-or-base prices, which
	/// members then scale by max(0.05, 1 - discount). Rim 500 plus paint sale 100 is 600, with
	/// discount 0.1 becomes 540, and with a multiplier of 2 is charged as 1080.
	/// </summary>
	private void Purchase(Profile.CURRENCY_TYPE currencyType)
	{
		if (Profile.ItemOwned(Profile.Instance.Recipe.Name, _curVUMetaData))
		{
			return;
		}
		if (_curRimPaintVUMetaData != null && Profile.RimOwned(Profile.Instance.Recipe.Name, _curVUMetaData, _curRimPaintVUMetaData))
		{
			return;
		}
		int num = 0;
		int actualCurrencyAmount = 0;
		if (currencyType == Profile.CURRENCY_TYPE.HARD)
		{
			num = (int)_curVUMetaData.visualUpgradeHardCurrency;
			actualCurrencyAmount = ((_curVUMetaData.visualUpgradeHardCurrencySale > 0f) ? ((int)_curVUMetaData.visualUpgradeHardCurrencySale) : ((int)_curVUMetaData.visualUpgradeHardCurrency));
		}
		else
		{
			num = (int)_curVUMetaData.visualUpgradeSoftCurrency;
			actualCurrencyAmount = ((_curVUMetaData.visualUpgradeSoftCurrencySale > 0f) ? ((int)_curVUMetaData.visualUpgradeSoftCurrencySale) : ((int)_curVUMetaData.visualUpgradeSoftCurrency));
		}
		if (_curRimPaintVUMetaData != null)
		{
			if (currencyType == Profile.CURRENCY_TYPE.HARD)
			{
				num += (int)_curRimPaintVUMetaData.visualUpgradeHardCurrency;
				actualCurrencyAmount += ((_curRimPaintVUMetaData.visualUpgradeHardCurrencySale > 0f) ? ((int)_curRimPaintVUMetaData.visualUpgradeHardCurrencySale) : ((int)_curRimPaintVUMetaData.visualUpgradeHardCurrency));
			}
			else
			{
				num += (int)_curRimPaintVUMetaData.visualUpgradeSoftCurrency;
				actualCurrencyAmount += ((_curRimPaintVUMetaData.visualUpgradeSoftCurrencySale > 0f) ? ((int)_curRimPaintVUMetaData.visualUpgradeSoftCurrencySale) : ((int)_curRimPaintVUMetaData.visualUpgradeSoftCurrency));
			}
		}
		if (PremiumAccountManager.Instance.IsMember())
		{
			float num2 = Mathf.Max(0.05f, 1f - Tuning.Instance.PremiumAccountDiscount);
			EB.Debug.LogWarning("discount is " + num2);
			actualCurrencyAmount = Mathf.RoundToInt((float)actualCurrencyAmount * num2);
		}
		// The class multiplier is cast to int before it is applied to both totals.
		num *= (int)((currencyType == Profile.CURRENCY_TYPE.HARD) ? Tuning.Instance.HardCurrencyCarClassMultiplier[(int)Profile.Instance.Recipe.CarClass] : Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)Profile.Instance.Recipe.CarClass]);
		actualCurrencyAmount *= (int)((currencyType == Profile.CURRENCY_TYPE.HARD) ? Tuning.Instance.HardCurrencyCarClassMultiplier[(int)Profile.Instance.Recipe.CarClass] : Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)Profile.Instance.Recipe.CarClass]);
		// The hard path charges through the car manager under an item key of the trimmed car name
		// and part hash, plus the paint hash for rims. It keeps the blocking UI up through
		// TransactionInProgress. Failure clears it and opens the store. Success reports telemetry
		// and calls OnPurchase without adding to inventory here.
		if (currencyType == Profile.CURRENCY_TYPE.HARD)
		{
			TransactionInProgress = true;
			ScreenManager.Instance.EnableQueue = false;
			int xpAward = Economy.CalculateXPForVisualUpgradeHardSpent(_carCurrentRecipe.CarClass, _curVUMetaData, true);
			if (PremiumAccountManager.Instance.IsMember())
			{
				// Member XP is scaled by at least 1, so a negative tuned bonus never lowers the
				// award.
				xpAward = Mathf.RoundToInt((float)xpAward * Mathf.Max(1f, 1f + Tuning.Instance.PremiumAccountXpBonus));
			}
			string item = (_curRimPaintVUMetaData == null) ? (CarDB.TrimCarNamePrefix(Profile.Instance.Recipe.Name) + "_" + _curVUMetaData.Hash) : (CarDB.TrimCarNamePrefix(Profile.Instance.Recipe.Name) + "_" + _curVUMetaData.Hash + "_" + _curRimPaintVUMetaData.Hash);
			CarManager.Instance.VisualUpgrade(item, actualCurrencyAmount, _curVUMetaData.visualUpgradeName, xpAward, SafeAction.Wrap(this, delegate(bool success)
			{
				if (!success)
				{
					TransactionInProgress = false;
					ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
				}
				else
				{
					ReportTelemetry(0, actualCurrencyAmount, 0, xpAward);
					OnPurchase();
				}
			}));
		}
		else
		{
			int xpAward = Economy.CalculateXPForSoftSpent(num, true);
			if (PremiumAccountManager.Instance.IsMember())
			{
				xpAward = Mathf.RoundToInt((float)xpAward * Mathf.Max(1f, 1f + Tuning.Instance.PremiumAccountXpBonus));
			}
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
			StartCoroutine(Profile.Instance.DebitSoftCurrency(actualCurrencyAmount, _curVUMetaData.visualUpgradeName, xpAward, SafeAction.Wrap(this, delegate(bool result)
			{
				if (result)
				{
					_audioEmitter.Play(_purchaseSoft);
					DoPurchase(actualCurrencyAmount, 0, 0, xpAward);
				}
				else
				{
					ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
				}
				ScreenManager.Instance.HideBlockingOperationUI();
			})));
		}
	}

	/// <summary>
	/// Clears the transaction flag, and with it the blocking UI, when an inventory update arrives
	/// during a hard purchase.
	/// </summary>
	private void OnInventoryUpdated(int requestId)
	{
		if (TransactionInProgress)
		{
			TransactionInProgress = false;
		}
	}

	/// <summary>
	/// Soft and token purchases record ownership locally, then save and update the UI, then report
	/// telemetry. Telemetry is sent last so its totals read the profile after the purchase.
	/// </summary>
	private void DoPurchase(int softPaid, int hardPaid, int tokensPaid, int xpAward)
	{
		if (_curRimPaintVUMetaData == null)
		{
			Profile.AddItemToInventory(Profile.Instance.Recipe.Name, _curVUMetaData);
		}
		else
		{
			Profile.AddRimToInventory(Profile.Instance.Recipe.Name, _curVUMetaData, _curRimPaintVUMetaData);
		}
		OnPurchase();
		ReportTelemetry(softPaid, hardPaid, tokensPaid, xpAward);
	}

	/// <summary>
	/// Sends one "custom/vu_purchased" event. The car name has its "car_attribute_" prefix removed,
	/// and the event includes what was paid in each currency, the XP awarded, and the profile's
	/// totals at send time.
	/// </summary>
	private void ReportTelemetry(int softPaid, int hardPaid, int tokensPaid, int xpAward)
	{
		Hashtable hashtable = new Hashtable();
		hashtable["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
		hashtable["elite_status"] = Profile.Instance.Recipe.GetEliteStatusString();
		hashtable["part"] = _curVUMetaData.hashName;
		hashtable["soft"] = softPaid;
		hashtable["hard"] = hardPaid;
		hashtable["gacha"] = tokensPaid;
		hashtable["type"] = _curVUMetaData.VisualUpgradeCategory;
		hashtable["xp"] = xpAward;
		hashtable["totalXp"] = Profile.Instance.XP;
		hashtable["totalCoins"] = Profile.Instance.SoftCurrency;
		Telemetry.Event("custom/vu_purchased", 1, hashtable);
	}

	/// <summary>
	/// Shared success step for every purchase. It records the achievement, saves the working
	/// recipe, marks the part and any paint owned, hides all buttons and reports the visual-upgrade
	/// objective.
	/// </summary>
	private void OnPurchase()
	{
		AchievementManager.AddPurchasedVisualUpgrade(_curVUMetaData);
		UpgradeCarAndStoreNewRecipe();
		ToggleOwnedIcon(_curVUMetaData, true);
		if (_curRimPaintVUMetaData != null)
		{
			ToggleOwnedIcon(_curRimPaintVUMetaData, true);
		}
		ToggleButtons(false, false, false, false);
		ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.VISUAL_UPGRADE);
		ObjectivesManager.Instance.Report();
	}

	/// <summary>
	/// Installs an owned or stock part by saving the working recipe. No purchase is made.
	/// </summary>
	private void OnInstallClicked()
	{
		if (!_allowInput)
		{
			return;
		}
		UpgradeCarAndStoreNewRecipe();
		ToggleButtons(false, false, false, false);
	}

	/// <summary>
	/// Commits the working recipe. It plays the category's equip sound (spoilers reuse the decal
	/// sound) and deletes the thumbnail file named from the record's recipe string. It then saves
	/// the recipe, rotates the car and takes a new thumbnail. The save callback runs whatever its
	/// result: it re-copies the saved recipe, clears the transaction flag and fires the
	/// free-upgrade event.
	/// </summary>
	private void UpgradeCarAndStoreNewRecipe()
	{
		if (_curVUMetaData == null)
		{
			return;
		}
		switch ((CarDB.VISUAL_UPGRADE_CATEGORY)_curVUMetaData.visualUpgradeCategory)
		{
		case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
		case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
		case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
			_audioEmitter.Play(_equipDecal);
			break;
		case CarDB.VISUAL_UPGRADE_CATEGORY.BODY:
			_audioEmitter.Play(_equipSprayPaint);
			break;
		case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
			_audioEmitter.Play(_equipDecal);
			break;
		case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
			_audioEmitter.Play(_equipUnderglow);
			break;
		case CarDB.VISUAL_UPGRADE_CATEGORY.RIM:
			_audioEmitter.Play(_equipRims);
			break;
		}
		string path = Application.persistentDataPath + "/CarThumb_" + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value + "_" + _record.carId + "_" + _record.recipe.GetVisualUpgradeString() + ".jpg";
		System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
		if (fileInfo.Exists)
		{
			fileInfo.Delete();
		}
		TransactionInProgress = true;
		Profile.Instance.SaveActiveRecipe(_carCurrentRecipe, SafeAction.Wrap(this, delegate(bool success)
		{
			_carCurrentRecipe = new CarDB.Recipe(Profile.Instance.Recipe.ToJson());
			TransactionInProgress = false;
			Sequence.Component.Activate(base.gameObject, "OnFreeVisualUpgrade", typeof(SequenceEvent_GameEvent));
		}));
		_playerCarLocator.transform.localEulerAngles = CarRotationForScreenshot;
		string fileName = "CarThumb_" + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value + "_" + _record.carId + "_" + _record.recipe.GetVisualUpgradeString() + ".jpg";
		StartCoroutine(TakeScreenShot(fileName));
		// If this commit came from the back-button confirmation popup, it closes that popup and
		// then the screen.
		if (ScreenManager.Instance.IsPopupOpen("VisualPurchaseConfirmUI"))
		{
			GameObject objectExactMatch = Util.GetObjectExactMatch(base.transform.parent.gameObject, "VisualPurchaseConfirmUI");
			VisualPurchaseConfirmUI visualPurchaseConfirmUI = Util.FindComponent<VisualPurchaseConfirmUI>(objectExactMatch);
			visualPurchaseConfirmUI.ClosePopup();
			CloseScreen();
		}
	}

	/// <summary>
	/// Builds the paint grid on the first call that has a list, then sets its visibility. Calls
	/// with null only toggle visibility.
	/// </summary>
	private void ToggleRimPaintBar(bool visible, List<CarDB.VisualUpgradeMetaData> visualUpgradeList)
	{
		CreateRimPaintGrid(visualUpgradeList);
		NGUITools.SetActive(_rimPaintBarGameObj, visible);
	}

	/// <summary>
	/// Adds one swatch per non-OEM paint. Each swatch routes clicks to OnVisualUpgradeClicked. The
	/// grid is shifted left by half the total width plus one cell, and the background is sized to
	/// the total width plus 100. Four 80-wide swatches give total 320, a shift of -80 and a
	/// background 420 wide.
	/// </summary>
	private void CreateRimPaintGrid(List<CarDB.VisualUpgradeMetaData> visualUpgradeList)
	{
		if (_rimPaintPanelItems.Count > 0)
		{
			return;
		}
		if (visualUpgradeList == null)
		{
			return;
		}
		float num = 0f;
		float num2 = 0f;
		for (int i = 0; i < visualUpgradeList.Count; i++)
		{
			if (!visualUpgradeList[i].visualUpgradeOEM)
			{
				GameObject gameObject = NGUITools.AddChild(_grid.gameObject, _visualUpgradeRimPaintItem);
				gameObject.name = "visualUpgradeRimPaintItem";
				VisualUpgradeRimPaintItem visualUpgradeRimPaintItem = Util.FindComponent<VisualUpgradeRimPaintItem>(gameObject);
				_grid.cellWidth = visualUpgradeRimPaintItem.GetSize().x;
				num += _grid.cellWidth;
				num2 = _grid.cellWidth;
				visualUpgradeRimPaintItem.SetParameters(base.gameObject, "OnVisualUpgradeClicked", visualUpgradeList[i]);
				_rimPaintPanelItems.Add(visualUpgradeRimPaintItem);
			}
		}
		_grid.repositionNow = true;
		_grid.gameObject.transform.localPosition = new Vector3(_grid.gameObject.transform.localPosition.x - num * 0.5f + num2, _grid.gameObject.transform.localPosition.y, _grid.gameObject.transform.localPosition.z);
		GameObject objectExactMatch = Util.GetObjectExactMatch(_rimPaintBarGameObj.gameObject, "BG");
		objectExactMatch.gameObject.transform.localScale = new Vector3(num + 100f, objectExactMatch.gameObject.transform.localScale.y, objectExactMatch.gameObject.transform.localScale.z);
	}

	/// <summary>
	/// Compares against the car model's default upgrade string. For category value 7 with a paint
	/// given, both the rim and the paint must match their defaults. Otherwise only the part's own
	/// category is checked.
	/// </summary>
	private bool IsStockPart(CarDB.VisualUpgradeMetaData visualUpgradeMetadata, CarDB.VisualUpgradeMetaData rimPaintVUMetaData = null)
	{
		if (visualUpgradeMetadata.visualUpgradeCategory == 7 && rimPaintVUMetaData != null)
		{
			return CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM) == visualUpgradeMetadata.Hash && CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL) == rimPaintVUMetaData.Hash;
		}
		return CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, visualUpgradeMetadata.VisualUpgradeCategory) == visualUpgradeMetadata.Hash;
	}

	private bool IsCustomizable(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		return visualUpgradeMetadata.visualUpgradeCustomizable;
	}

	/// <summary>
	/// Looks up the car model's default part for a category, through its hash in the default
	/// upgrade string.
	/// </summary>
	private CarDB.VisualUpgradeMetaData GetStockVisualUpgardeMetadata(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
	{
		int visualUpgradeHashFromString = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, visualUpgradeCategory);
		return CarDB.GetVisualUpgradeMetaData(visualUpgradeHashFromString);
	}

	/// <summary>
	/// True when the working recipe, including any unsaved preview, holds this part's hash in its
	/// category.
	/// </summary>
	private bool IsInstalledPart(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		return _carCurrentRecipe.GetVisualUpgradeHash(visualUpgradeMetadata.VisualUpgradeCategory) == visualUpgradeMetadata.Hash;
	}

	/// <summary>
	/// True when the saved recipe holds this part's hash in its category, so previews do not count.
	/// </summary>
	private bool IsEquipped(CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
	{
		CarDB.Recipe recipe = Profile.Instance.Recipe;
		return recipe.GetVisualUpgradeHash(visualUpgradeMetadata.VisualUpgradeCategory) == visualUpgradeMetadata.Hash;
	}

	/// <summary>
	/// Sorts ascending by screen order. Equal orders compare as 0, and List.Sort is not stable, so
	/// parts with the same order may appear in either order.
	/// </summary>
	private int CompareVUItems(CarDB.VisualUpgradeMetaData x, CarDB.VisualUpgradeMetaData y)
	{
		if (x.visualUpgradeUIScreenOrder > y.visualUpgradeUIScreenOrder)
		{
			return 1;
		}
		if (x.visualUpgradeUIScreenOrder < y.visualUpgradeUIScreenOrder)
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Shows the tournament XP stamp with the score and hides it again after the animation and hold
	/// time.
	/// </summary>
	private void OnTournamentXPScore(int score)
	{
		StartCoroutine(AnimateTournamentXp(score));
	}

	private IEnumerator AnimateTournamentXp(int score)
	{
		NGUITools.SetActive(_tournamentXp, true);
		EB.UIUtils.SetLabelContents(_tournamentXp, "Label_TournamentXp", EB.Localizer.Format("ID_UI_TOURNAMENT_XP", score));
		StampAnimation anim = _tournamentXp.GetComponent<StampAnimation>();
		anim.Begin(1f, false);
		// Hide delay is the down-scale duration plus the bounce duration plus the hold time: 0.2 +
		// 0.3 + 1 gives 1.5 seconds.
		float waitTime = anim._downScaleDuration + anim._bounceDuration + tournamentXpHoldTime;
		yield return new WaitForSeconds(waitTime);
		NGUITools.SetActive(_tournamentXp, false);
	}

	/// <summary>
	/// Spawns a fading copy of the label with the same transform and optional new text. Its copied
	/// tweeners are removed so only the new fade runs. The copy scales from 1× to 2.5× if asked,
	/// fades from opaque to clear over 0.4 seconds, and destroys itself when the fade ends. A null
	/// label does nothing.
	/// </summary>
	private void GlowText(UILabel label, string labelText = null, bool scaleGlow = false)
	{
		if (!(label == null))
		{
			GameObject gameObject = label.gameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.name = gameObject.name + "GlowClone";
			gameObject2.transform.parent = gameObject.transform.parent;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			gameObject2.transform.localScale = gameObject.transform.localScale;
			gameObject2.transform.localRotation = gameObject.transform.localRotation;
			if (labelText != null)
			{
				gameObject2.GetComponent<UILabel>().text = labelText;
			}
			UITweener[] components = gameObject2.GetComponents<UITweener>();
			foreach (UITweener obj in components)
			{
				UnityEngine.Object.Destroy(obj);
			}
			if (scaleGlow)
			{
				TweenScale tweenScale = gameObject2.AddComponent<TweenScale>();
				tweenScale.from = gameObject2.transform.localScale * 1f;
				tweenScale.to = gameObject2.transform.localScale * 2.5f;
				tweenScale.duration = 0.4f;
				tweenScale.enabled = true;
			}
			TweenAlpha tweenAlpha = gameObject2.AddComponent<TweenAlpha>();
			tweenAlpha.from = 1f;
			tweenAlpha.to = 0f;
			tweenAlpha.duration = 0.4f;
			tweenAlpha.enabled = true;
			tweenAlpha.onFinished = SafeAction.Wrap(tweenAlpha, delegate (UITweener tween)
			{
				UnityEngine.Object.Destroy(tween.gameObject);
			});
		}
	}
}
