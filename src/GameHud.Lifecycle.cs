/*
 * Sets up and drives the race HUD on its GameObject. Start picks the top bar for the race type and
 * fills in names, car details and PI for the floating info panels. It also saves each animated
 * element's original scale or position and then collapses or hides those elements, so the saved
 * values are their full sizes. It hides every control button and fits the speed needle to the
 * car's RPM range. FixedUpdate runs Initialize and starts the queued feedback-label animation, and
 * Update sends drift state and gamepad presses to their handlers. Start reads the local car
 * through _callBackHudManager, so CallbackHudManager must be set before Start runs.
 */
using UnityEngine;
using System.Collections;
using EB;

public partial class GameHud : MonoBehaviour
{
   /// <summary>
   /// Write-only property: the setter just stores the manager. Start dereferences it without a
   /// check, while FixedUpdate and Update test it for null first.
   /// </summary>
   public SequenceAction_HudManager CallbackHudManager
   {
      set { _callBackHudManager = value; }
   }

   public void Start()
   {
      ControllerCursor.Enable(true, true);
      // The camera is taken from anywhere under the root object. Every UIAnchor under this HUD is
      // pointed at it, so anchoring is computed against that camera.
      Camera parentCamera = transform.root.GetComponentInChildren<Camera>();
      UIAnchor[] uiAnchors = gameObject.GetComponentsInChildren<UIAnchor>();
      foreach (UIAnchor uiAnchor in uiAnchors)
      {
         if (uiAnchor != null)
         {
            uiAnchor.uiCamera = parentCamera;
         }
      }

      // The debug groups are switched off here and switched again near the end of Start, after the
      // _debug objects have been looked up, using the DebugSettings flags.
      TogglePitchBtns(false);
      ToggleShiftBtns(false);
      ToggleEngineInfo(false);
      ToggleTurnBtns(false);

      // The race data for the current race id gives both the race type, which picks the top bar,
      // and the heist gate times used for the lap count.
      RaceDB.RaceData raceData = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);

      _raceType = raceData.RaceType;
      // Drag and drift races show only the DragDrift bar. In Race Wars mode the opponent name
      // comes from the user manager, looked up by the opponent's car record. If no named user is
      // found, the label keeps whatever text it already had. Other modes use the AI name.
      if (_raceType == RaceDB.RACE_TYPE.DRAG || _raceType == RaceDB.RACE_TYPE.DRIFT)
      {
         NGUITools.SetActive(_topBar_DragDrift, true);
         NGUITools.SetActive(_topBar_Solo, false);
         NGUITools.SetActive(_topBar_Heist, false);

         _activeTopBar = _topBar_DragDrift;

         UILabel opponentLabel = EB.Util.GetObjectExactMatch(_activeTopBar, "Opponent_Label").GetComponent<UILabel>();
         if (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.RACE_WARS)
         {
            EB.Sparx.User opponent = EB.Sparx.Hub.Instance.UserManager.GetUser(RaceWarsManager.Instance.CurrentOpponent.carRecord.ToHashtable() as Hashtable);
            if (opponent != null && opponent.HasName)
            {
               opponentLabel.text = opponent.Name.ToUpper();
            }
         }
         else
         {
            opponentLabel.text = RaceManager.Instance.AiName.ToUpper();
         }
      }
      else if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE)
      {
         NGUITools.SetActive(_topBar_DragDrift, false);
         NGUITools.SetActive(_topBar_Solo, true);
         NGUITools.SetActive(_topBar_Heist, false);

         _activeTopBar = _topBar_Solo;
      }
      else if (_raceType == RaceDB.RACE_TYPE.HEIST || _raceType == RaceDB.RACE_TYPE.LAP || _raceType == RaceDB.RACE_TYPE.SPEED_TRAP || _raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
      {
         NGUITools.SetActive(_topBar_DragDrift, false);
         NGUITools.SetActive(_topBar_Solo, false);
         NGUITools.SetActive(_topBar_Heist, true);

         _activeTopBar = _topBar_Heist;
         _numLaps = raceData.heistGateTimes.Length;
      }

      // The bonus popup's parts are found by exact child name under "BonusFeedback". Their scales
      // are saved and zeroed further down.
      _bonusFeedback = EB.Util.GetObjectExactMatch(gameObject, "BonusFeedback");
      _bonusFeedbackAmountLbl = EB.Util.GetObjectExactMatch(_bonusFeedback, "Bonus_Amount_Label").GetComponent<UILabel>();
      _bonusFeedbackLbl = EB.Util.GetObjectExactMatch(_bonusFeedback, "Bonus_Label").GetComponent<UILabel>();
      _bonusFeedbackBG = EB.Util.GetObjectExactMatch(_bonusFeedback, "BG").GetComponent<UISprite>();
      _bonusFeedbackCoin = EB.Util.GetObjectExactMatch(_bonusFeedback, "Coin_Icon").GetComponent<UISprite>();
      _bonusFeedbackEdgeTop = EB.Util.GetObjectExactMatch(_bonusFeedback, "edge_top").GetComponent<UISprite>();
      _bonusFeedbackEdgeBottom = EB.Util.GetObjectExactMatch(_bonusFeedback, "edge_bottom").GetComponent<UISprite>();
      _bonusFeedbackAdditive = EB.Util.GetObjectExactMatch(_bonusFeedback, "additive");

      //--set the player name here
      string playerName = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name.ToUpper();
      // An empty local user name falls back to the upper-cased "ID_UI_INFO_PANEL_YOU" string.
      if (string.IsNullOrEmpty(playerName))
         playerName = "ID_UI_INFO_PANEL_YOU".ToUpper();

      GameObject youLabel = EB.Util.GetObjectExactMatch(_activeTopBar, "You_Label");
      // The name is written only if the active top bar has a "You_Label" child.
      if (youLabel != null)
      {
         UILabel youLbl = youLabel.GetComponent<UILabel>();
         youLbl.text = playerName;
      }

      // The player and AI info panels are set up for every race except the one whose id is
      // "tutorial_01". All field lookups, name filling and collapsing of the panels sit inside
      // this block.
      if (Profile.Instance.CurrentRaceId != "tutorial_01")
      {
         _infoPlayer_panel = EB.Util.GetObjectExactMatch(gameObject, "InfoPanel_Player");
         _infoPlayer_BG = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "BG");
         _infoPlayer_carNameLbl = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "CarNameLabel").GetComponent<UILabel>();
         _infoPlayer_driverNameLbl = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "PlayerNameLabel").GetComponent<UILabel>();
         _infoPlayer_logo = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "Logo").GetComponent<UISprite>();
         _infoPlayer_PIicon = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "PI_Icon").GetComponent<UISprite>();
         _infoPlayer_PILbl = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "PILabel").GetComponent<UILabel>();
         _infoPlayer_ribbon = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "FlagBG");
         _infoPlayer_whiteBG = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "WhiteBG");
         _infoPlayer_whiteBG_2 = EB.Util.GetObjectExactMatch(_infoPlayer_panel, "WhiteBG_2");

         _infoAI_panel = EB.Util.GetObjectExactMatch(gameObject, "InfoPanel_AI");
         _infoAI_BG = EB.Util.GetObjectExactMatch(_infoAI_panel, "BG");
         _infoAI_carNameLbl = EB.Util.GetObjectExactMatch(_infoAI_panel, "CarNameLabel").GetComponent<UILabel>();
         _infoAI_driverNameLbl = EB.Util.GetObjectExactMatch(_infoAI_panel, "PlayerNameLabel").GetComponent<UILabel>();
         _infoAI_logo = EB.Util.GetObjectExactMatch(_infoAI_panel, "Logo").GetComponent<UISprite>();
         _infoAI_PIicon = EB.Util.GetObjectExactMatch(_infoAI_panel, "PI_Icon").GetComponent<UISprite>();
         _infoAI_PILbl = EB.Util.GetObjectExactMatch(_infoAI_panel, "PILabel").GetComponent<UILabel>();
         _infoAI_ribbon = EB.Util.GetObjectExactMatch(_infoAI_panel, "FlagBG");
         _infoAI_whiteBG = EB.Util.GetObjectExactMatch(_infoAI_panel, "WhiteBG");
         _infoAI_whiteBG_2 = EB.Util.GetObjectExactMatch(_infoAI_panel, "WhiteBG_2");

         // One shared set of original scales is read from the AI panel's children and stands for
         // both panels. Only the logo keeps separate player and AI values.
         _info_carNameLbl_origScale = _infoAI_carNameLbl.transform.localScale;
         _info_ribbon_origScale = _infoAI_ribbon.transform.localScale;
         _info_pi_icon_origScale = _infoAI_PIicon.transform.localScale;
         _info_piLbl_origScale = _infoAI_PILbl.transform.localScale;
         _info_username_origScale = _infoAI_driverNameLbl.transform.localScale;
         _info_whiteBG_origScale = _infoAI_whiteBG.transform.localScale;
         _info_whiteBG_2_origScale = _infoAI_whiteBG_2.transform.localScale;

         NGUITools.SetActive(_infoPlayer_panel, true);
         // The panel is parented to the local player's car so it follows it, and set 1.7 units
         // above the car's origin. World z is then forced to -2.0. Setting localPosition first
         // means the world x and y already include the car offset when z is overwritten.
         _infoPlayer_panel.transform.parent = _callBackHudManager._localPlayerCar.transform;
         _infoPlayer_panel.transform.localPosition = new Vector3(0.0f, 1.7f, 0.0f);
         _infoPlayer_panel.transform.position = new Vector3(_infoPlayer_panel.transform.position.x, _infoPlayer_panel.transform.position.y, -2.0f);

         // The player's car details come from the car database, keyed by the player recipe hash.
         CarDB.CarMetaData carMetaDataPlayer = CarDB.GetCarMetaData(RaceManager.Instance.PlayerCarRecipe.hash);
         string playerNameString = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name.ToUpper();
         if (string.IsNullOrEmpty(playerNameString))
         {
            _infoPlayer_driverNameLbl.text = "ID_UI_INFO_PANEL_YOU".ToUpper();
         }
         else
         {
            _infoPlayer_driverNameLbl.text = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name.ToUpper();
         }
         _infoPlayer_carNameLbl.text = carMetaDataPlayer.friendlyName;
         _infoPlayer_logo.spriteName = carMetaDataPlayer.logoSpriteName;
         _infoPlayer_logo.MakePixelPerfect();
         // MakePixelPerfect resizes the logo from its new sprite, so the saved scale must be taken
         // afterwards. The stored value is 1.5 times that size: a pixel-perfect scale of (64, 32,
         // 1) is saved as (96, 48, 1.5).
         _info_logo_origScale = Vector3.Scale(_infoPlayer_logo.transform.localScale, new Vector3(1.5f, 1.5f, 1.5f));

         // The player shows the plain PI from the recipe. The AI below shows PI adjusted by the
         // current race's data.
         _infoPlayer_PILbl.text = CarStatsDisplayHelper.Instance.GetPIFromRecipe(RaceManager.Instance.PlayerCarRecipe).ToString();

         // The AI panel is attached and filled only when an AI controller exists. Its parts are
         // still collapsed and disabled further down either way.
         if (RaceManager.Instance.AiPlayerController != null)
         {
            NGUITools.SetActive(_infoAI_panel, true);
            _infoAI_panel.transform.parent = _callBackHudManager._aiCar.transform;
            _infoAI_panel.transform.localPosition = new Vector3(0.0f, 1.7f, 0.0f);
            _infoAI_panel.transform.position = new Vector3(_infoAI_panel.transform.position.x, _infoAI_panel.transform.position.y, -2.0f);

            CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(RaceManager.Instance.AiCarRecipe.hash);
            // This is the same Race Wars name lookup as in the top bar. If no named user is found,
            // the label keeps its existing text.
            if (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.RACE_WARS)
            {
               EB.Sparx.User opponent = EB.Sparx.Hub.Instance.UserManager.GetUser(RaceWarsManager.Instance.CurrentOpponent.carRecord.ToHashtable() as Hashtable);
               if (opponent != null && opponent.HasName)
               {
                  _infoAI_driverNameLbl.text = opponent.Name.ToUpper();
               }
            }
            else
            {
               _infoAI_driverNameLbl.text = RaceManager.Instance.AiName.ToUpper();
            }
            _infoAI_carNameLbl.text = carMetaData.friendlyName;
            _infoAI_logo.spriteName = carMetaData.logoSpriteName;
            _infoAI_logo.MakePixelPerfect();
            _info_logo_origScale_ai = Vector3.Scale(_infoAI_logo.transform.localScale, new Vector3(1.5f, 1.5f, 1.5f));

            _infoAI_PILbl.text = CarStatsDisplayHelper.Instance.GetAdjustedPIFromRecipe(RaceManager.Instance.AiCarRecipe, RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId)).ToString();

            CarStatsDisplayHelper.Instance.GetAdjustedPIFromRecipe(RaceManager.Instance.AiCarRecipe, RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId)).ToString();
         }

         // Each panel starts invisible. BG and ribbon are scaled to zero, the white backgrounds to
         // zero width with their height and depth kept, and every label and sprite is disabled.
         // The full sizes stay in the _info_*_origScale fields.
         _infoPlayer_BG.transform.localScale = Vector3.zero;
         _infoPlayer_ribbon.transform.localScale = Vector3.zero;
         _infoPlayer_whiteBG.transform.localScale = Vector3.Scale(_infoPlayer_whiteBG.transform.localScale, new Vector3(0, 1, 1));
         _infoPlayer_whiteBG_2.transform.localScale = Vector3.Scale(_infoPlayer_whiteBG_2.transform.localScale, new Vector3(0, 1, 1));
         _infoPlayer_carNameLbl.enabled = false;
         _infoPlayer_driverNameLbl.enabled = false;
         _infoPlayer_logo.enabled = false;
         _infoPlayer_PIicon.enabled = false;
         _infoPlayer_PILbl.enabled = false;

         _infoAI_BG.transform.localScale = Vector3.zero;
         _infoAI_ribbon.transform.localScale = Vector3.zero;
         _infoAI_whiteBG.transform.localScale = Vector3.Scale(_infoAI_whiteBG.transform.localScale, new Vector3(0, 1, 1));
         _infoAI_whiteBG_2.transform.localScale = Vector3.Scale(_infoAI_whiteBG_2.transform.localScale, new Vector3(0, 1, 1));
         _infoAI_carNameLbl.enabled = false;
         _infoAI_driverNameLbl.enabled = false;
         _infoAI_logo.enabled = false;
         _infoAI_PIicon.enabled = false;
         _infoAI_PILbl.enabled = false;
      }

      // All original scales are captured before anything is zeroed. Reversing the order would save
      // zero as the full size.
      _bonusFeedbackCoinOrigScale = _bonusFeedbackCoin.transform.localScale;
      _bonusFeedbackLblOrigScale = _bonusFeedbackLbl.transform.localScale;
      _bonusFeedbackAmountLblOrigScale = _bonusFeedbackAmountLbl.transform.localScale;
      _bonusFeedbackBGOrigScale = _bonusFeedbackBG.transform.localScale;
      _bonusFeedbackEdgeTopOrigScale = _bonusFeedbackEdgeTop.transform.localScale;
      _bonusFeedbackEdgeBottomOrigScale = _bonusFeedbackEdgeBottom.transform.localScale;
      _bonusFeedbackAdditiveOrigScale = _bonusFeedbackAdditive.transform.localScale;

      _countdownTextOrigScale = _countdownText.gameObject.transform.localScale;
      _countdownBGOrigScale = _countdownBG.gameObject.transform.localScale;
      _countdownGlowOrigScale = _countdownGlow.gameObject.transform.localScale;
      _countdownAdditiveOrigScale = _countdownAdditive.transform.localScale;
      _countdownFlareOrigScale = _countdownFlare.transform.localScale;

      _feedbackTextOrigScale = _feedbackText.gameObject.transform.localScale;
      _feedbackGreyBarOrigScale = _feedbackGreyBar.gameObject.transform.localScale;
      _feedbackColorBarOrigScale = _feedbackColorBar.gameObject.transform.localScale;

      _feedbackTextOrigScale_Small = _feedbackText_Small.gameObject.transform.localScale;
      _feedbackGreyBarOrigScale_Small = _feedbackGreyBar_Small.gameObject.transform.localScale;
      _feedbackColorBarOrigScale_Small = _feedbackColorBar_Small.gameObject.transform.localScale;

      _modeChange_Text_OrigScale = _modeChange_Text.gameObject.transform.localScale;
      _modeChange_Grey_OrigScale = _modeChange_Grey.gameObject.transform.localScale;
      _modeChange_Color_OrigScale = _modeChange_Color.gameObject.transform.localScale;

      _lapComplete_Text_OrigScale = _lapComplete_Text.gameObject.transform.localScale;
      _lapComplete_Text2_OrigScale = _lapComplete_Text2.gameObject.transform.localScale;
      _lapComplete_Grey_OrigScale = _lapComplete_Grey.gameObject.transform.localScale;
      _lapComplete_Color_OrigScale = _lapComplete_Color.gameObject.transform.localScale;

      _bonusFeedbackCoin.transform.localScale = Vector3.zero;
      _bonusFeedbackLbl.transform.localScale = Vector3.zero;
      _bonusFeedbackAmountLbl.transform.localScale = Vector3.zero;
      _bonusFeedbackBG.transform.localScale = Vector3.zero;
      _bonusFeedbackAdditive.transform.localScale = Vector3.zero;
      _bonusFeedbackEdgeTop.transform.localScale = Vector3.zero;
      _bonusFeedbackEdgeBottom.transform.localScale = Vector3.zero;
      _countdownText.gameObject.transform.localScale = Vector3.zero;
      // The countdown background and glow collapse only in height: x is kept and z is reset to 1.
      // The additive layer is hidden through its material alpha instead of scale.
      _countdownBG.gameObject.transform.localScale = new Vector3(_countdownBG.gameObject.transform.localScale.x, 0, 1);
      _countdownGlow.gameObject.transform.localScale = new Vector3(_countdownGlow.gameObject.transform.localScale.x, 0, 1);
      _countdownFlare.transform.localScale = Vector3.zero;
      _countdownAdditive.renderer.material.color = new Color(1, 1, 1, 0);

      _feedbackText.gameObject.transform.localScale = Vector3.zero;
      // Both feedback bar sets, normal and small, collapse to zero height while keeping their
      // width.
      _feedbackGreyBar.gameObject.transform.localScale = new Vector3(_feedbackGreyBar.gameObject.transform.localScale.x, 0, 1);
      _feedbackColorBar.gameObject.transform.localScale = new Vector3(_feedbackColorBar.gameObject.transform.localScale.x, 0, 1);

      _feedbackText_Small.gameObject.transform.localScale = Vector3.zero;
      _feedbackGreyBar_Small.gameObject.transform.localScale = new Vector3(_feedbackGreyBar_Small.gameObject.transform.localScale.x, 0, 1);
      _feedbackColorBar_Small.gameObject.transform.localScale = new Vector3(_feedbackColorBar_Small.gameObject.transform.localScale.x, 0, 1);

      // The mode-change text is parked at x = -1000, and the two stripes at -1800 and +1800 on
      // opposite sides, with y and z unchanged.
      _modeChange_Text.gameObject.transform.localPosition = new Vector3(-1000, _modeChange_Text.gameObject.transform.localPosition.y, _modeChange_Text.gameObject.transform.localPosition.z);
      _modeChange_Stripe1.gameObject.transform.localPosition = new Vector3(-1800, _modeChange_Stripe1.gameObject.transform.localPosition.y, _modeChange_Stripe1.gameObject.transform.localPosition.z);
      _modeChange_Stripe2.gameObject.transform.localPosition = new Vector3(1800, _modeChange_Stripe2.gameObject.transform.localPosition.y, _modeChange_Stripe2.gameObject.transform.localPosition.z);
      _modeChange_Grey.gameObject.transform.localScale = new Vector3(_modeChange_Grey.gameObject.transform.localScale.x, 0, 1);
      _modeChange_Color.gameObject.transform.localScale = new Vector3(_modeChange_Color.gameObject.transform.localScale.x, 0, 1);

      // The multiplier is degrees of needle travel per displayed RPM. For example, a 240° span
      // with a maximum of 8000 RPM gives 0.03° per RPM. A zero maximum makes it infinite.
      MAX_TACH_RPM = _callBackHudManager._localPlayerCar.CarTorque.MaxDisplayedRPM;
      _speedNeedleAngleMultiplier = Mathf.Abs(MAX_SPEED_NEEDLE_ANGLE - MIN_SPEED_NEEDLE_ANGLE) / MAX_TACH_RPM;
      // The needle's starting rotation is kept as the zero reference for later angle changes.
      _speedNeedleOrigAngle = _speedNeedle.transform.localEulerAngles;

      _debugEngineInfo = EB.Util.GetObject(gameObject, "DebugEngineInfo", true);
      _debugPitchBtns = EB.Util.GetObject(gameObject, "DebugPitchBtns", true);
      _debugShiftBtns = EB.Util.GetObject(gameObject, "DebugShiftBtns", true);
      _debugTurnBtns = EB.Util.GetObject(gameObject, "DebugTurnBtns", true);

      TogglePitchBtns(DebugSettings.HudApplyPitchBtn);
      ToggleShiftBtns(DebugSettings.HudGearShiftDownBtn);
      ToggleEngineInfo(DebugSettings.HudEngineInfo);
      ToggleTurnBtns(DebugSettings.HudTurnBtn);

      _feedbackState = 0;

      Position = 1;

      // These three arrays are parallel to _gearLabels and keep each label's starting position,
      // scale and color. The hard-coded texts below need at least five labels.
      _gearLabelPositions = new Vector3[_gearLabels.Length];
      _gearLabelSizes = new Vector3[_gearLabels.Length];
      _gearLabelColors = new Color[_gearLabels.Length];

      // The last gear starts as the car's current gear.
      _lastGear = _callBackHudManager._localPlayerCar.Gear;

      for (int i = 0; i < _gearLabels.Length; ++i)
      {
         _gearLabelPositions[i] = _gearLabels[i].transform.localPosition;
         _gearLabelSizes[i] = _gearLabels[i].transform.localScale;
         _gearLabelColors[i] = _gearLabels[i].color;
      }

      // The first two slots are blank, and slots 2 to 4 read 0, 1 and 2.
      _gearLabels[0].text = " ";
      _gearLabels[1].text = " ";
      _gearLabels[2].text = "0";
      _gearLabels[3].text = "1";
      _gearLabels[4].text = "2";

      // A swipe must move 2.5% of the screen width: 48 pixels on a 1920-wide screen.
      _swipeThreshold = Screen.width * 0.025f;

      ShowButtonImmediate(_eBrake, false);
      ToggleClearShiftPrompts();

      // The boost text and bars keep their scales and the two flares keep their positions before
      // the bars are zeroed. Each flame is faded to alpha 0 through its material's _Color, and
      // null entries in the array are skipped.
      _boostFeedbackTextOrigScale = _boostFeedbackText.transform.localScale;
      _boostFeedbackGreyBarOrigScale = _boostFeedbackGreyBar.transform.localScale;
      _boostFeedbackColorBarOrigScale = _boostFeedbackColorBar.transform.localScale;
      _boostFeedbackLeftFlareOrigLoc = _boostFeedbackLeftFlare.transform.localPosition;
      _boostFeedbackRightFlareOrigLoc = _boostFeedbackRightFlare.transform.localPosition;

      _boostFeedbackText.transform.localScale = Vector3.zero;
      _boostFeedbackGreyBar.transform.localScale = Vector3.zero;
      _boostFeedbackColorBar.transform.localScale = Vector3.zero;
      foreach (GameObject flame in _boostFeedbackFlames)
      {
         if (flame != null)
            flame.renderer.material.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
      }

      _audioEmitter = GetComponent<AudioEmitter>();

      // Every control and gauge starts disabled, including the chosen top bar.
      EnableButtonImmediate(_launchBtn, false);
      EnableButtonImmediate(_shiftArrows, false);
      EnableButtonImmediate(_activeTopBar, false);
      EnableButtonImmediate(_tachometer, false);
      EnableButtonImmediate(_shifter, false);
      EnableButtonImmediate(_eBrake, false);
      EnableButtonImmediate(_nosButton, false);
      EnableButtonImmediate(_doubleNosButton, false);

      // NOS buttons the car can't use are switched off through their NOSButton component: double
      // NOS when CanUseDoubleNOS is false, and single NOS when the car has none.
      if (!RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseDoubleNOS())
      {
         _doubleNosButton.GetComponent<NOSButton>().ToggleNOSButton(false);
      }

      if (!RaceManager.Instance.LocalPlayerCarEngine.CarNOS.HasNOS())
      {
         _nosButton.GetComponent<NOSButton>().ToggleNOSButton(false);
      }

      // The drift glow's material color is saved, together with a copy that has the same RGB and
      // alpha 0, as the opaque and transparent ends for fading.
      _colorOriginal = _driftGlow.renderer.material.GetColor("_Color");
      _colorAlpha = new Color(_colorOriginal.r, _colorOriginal.g, _colorOriginal.b, 0f);

      // The unit label gets the mph or km/h text id, depending on the imperial option.
      _speedLblType.text = EB.Options.UseImperial ? "ID_UI_HUD_SPDTYPE_MPH" : "ID_UI_HUD_SPDTYPE_KMH";

      // Textures are loaded last, once all references and states above are set.
      LoadTextures();
   }
   
   /// <summary>
   /// Marks the HUD disabled and stops every coroutine on this behaviour, including a feedback
   /// animation that is still running.
   /// </summary>
   private void OnDisconnect()
   {
      _enabled = false;
      StopAllCoroutines();
   }

   public void FixedUpdate()
   {
      // Initialize runs in any fixed step where _initialized is false and a manager has been set.
      if (!_initialized && _callBackHudManager != null)
      {
         Initialize();
      }

      if (_messageQueue.Count != 0)
      {
         // The flag is cleared before the coroutine starts, so later fixed steps do not restart it
         // while messages remain queued. Stopping and starting by name works only because the
         // coroutine is also started by its string name.
         if (_canDisplayNewMessage)
         {
            _canDisplayNewMessage = false;
            StopCoroutine("AnimateFeedbackLbl");
            StartCoroutine("AnimateFeedbackLbl");
         }
      }
   }

   private void Update()
   {
      // While a drift is being approached, only the approach percentage updates. Drift runs only
      // when there is no approach and the controller reports a drift state other than NONE.
      if (_approachingDrift)
      {
         UpdateCurrentDriftApproachPercent();
      }
      else if (_callBackHudManager != null && _callBackHudManager._localPlayerController.DriftState != PlayerController.DRIFT_STATE.NONE)
      {
         Drift();
      }

      if (_listenForTrafficSwipe)
      {
         ListenForTrafficSwipe();
      }

      // Each gamepad action fires only when its matching HUD flag is enabled. On keyboard, double
      // NOS also needs regular NOS to have been used already, and otherwise just logs. Other pad
      // types fire it directly.
      if (_doubleNosEnabled && FastGamepad.Instance.DoubleNitrousPressed())
      {
         if (EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD)
         {
            if (_callBackHudManager != null && _callBackHudManager._localPlayerController.NosUsed)
            {
               OnDoubleNOSButtonPressed();
            }
            else
            {
               EB.Debug.Log("NOS not used yet");
            }
         }
         else
         {
            OnDoubleNOSButtonPressed();
         }
      }
      if (_nosEnabled && FastGamepad.Instance.NitrousPressed())
      {
         OnNOSButtonPressed();
      }
      if (_launchBtnEnabled && FastGamepad.Instance.LaunchPressed())
      {
         OnLaunchButtonPressed();
      }
      // Drift press and release are checked separately, so both handlers can run in the same
      // frame.
      if (_driftBtnEnabled && FastGamepad.Instance.DriftPressed())
      {
         OnDriftTurnPressed();
      }
      if (_driftBtnEnabled && FastGamepad.Instance.DriftReleased())
      {
         OnDriftTurnReleased();
      }
   }
}
