using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The race results screen: what the race paid (XP, respect and cash: the first win pays the full reward, later wins
// the second one, a loss a share of the XP and the respect penalty; the skill bonuses the HUD showed on top), the
// player's result against the opponent or the target of the race type, the XP bar filling toward the next level, then
// Next (back to the garage), Restart (after a loss) or Share. The rewards are held in the profile's "result" cache and
// granted when the screen has played out or is tapped through. Online, race wars and test track results derive from
// it and bring their own flow.
public class ResultsUI : MonoBehaviour
{
    public enum ResultType
    {
        DRAG,
        DRIFT,
        DRIFT_LAP,
        HEIST,
        WAREHOUSE,
        LAP,
        SPEED_TRAP
    }

    public GameObject _nextButton;
    public GameObject _restartButton;
    public GameObject _shareButton;
    public GameObject _topInfo;
    public UILabel _levelLabel;
    public UIFilledSprite _xpBar;
    public AudioEvent _textFlash;
    public float _xpBarDuration = 1f;

    protected AudioEmitter _emitter;
    protected AudioEmitter _generalEmitter;
    protected GameObject _tournamentXp;
    protected bool _menuIsSkippable;
    protected bool _animFinished;
    protected bool _xpAnimFinished;
    protected bool _xpAwarded;
    protected int _xpReward;

    // The results screen of each race mode that has one of its own; the other modes show this one.
    static readonly Dictionary<RaceDB.RACE_MODE, string> ModeScreens = new Dictionary<RaceDB.RACE_MODE, string>
    {
        { RaceDB.RACE_MODE.ONLINE, "OnlineResultsUI" },
        { RaceDB.RACE_MODE.TEST_TRACK, "TestTrackResultsUI" },
        { RaceDB.RACE_MODE.RACE_WARS, "RaceWarsResultsUI" },
    };

    ResultType _resultType;
    GameObject _vipStamp;
    int _startXp = -1;
    int _newXp;
    int _respect;
    int _cash;

    // The view that opens as "ResultsUI" for the race just run.
    public static string ScreenForRace()
    {
        string screen;
        return ModeScreens.TryGetValue(RaceManager.Instance.RaceData.raceMode, out screen) ? screen : "ResultsUI";
    }

    // Called as the screen opens, whichever mode's it is: the race counts as won or lost from here on, and what it pays
    // is held in the "result" cache (a mode's own screen adds its bonuses). That screen's Next and Restart go on as here.
    public void SetParameters(ResultType resultType)
    {
        _resultType = resultType;
        RaceDB.RaceData race = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);
        Profile profile = Profile.Instance;
        bool won = RaceManager.Instance.HasPlayerWon();
        if (won)
        {
            profile.AddRaceWon(race.raceID);
            StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.WINS);
            StatManager.Instance.ResetStat(StatManager.STAT_TYPE.LOSS_STREAK, true);
        }
        else
        {
            profile.AddRaceLost(race.raceID);
            StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.LOSSES);
            StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.LOSS_STREAK);
        }
        bool wonBefore = profile.TotalWon(race.raceID) > 1;
        if (won && race.rewardAiCar && !wonBefore)
        {
            AwardAiCar(CarDB.GetCarMetaData(race.AiCarPrefabName));
        }

        int xp = wonBefore ? race.xpReward2 : race.xpReward;
        if (!won)
        {
            xp = Mathf.RoundToInt(xp * Tuning.Instance.LossXpMultiplier);
        }
        _xpReward = Mathf.RoundToInt(xp * Tuning.Instance.RaceXpMultiplier);
        _respect = won ?
            Mathf.RoundToInt(race.respectReward * Tuning.Instance.GetRespectMultiplier(Tuning.Instance.RespectTableForWin, profile.RespectPoints)) :
            Mathf.RoundToInt(race.respectPenalty * Tuning.Instance.GetRespectMultiplier(Tuning.Instance.RespectTableForLoss, profile.RespectPoints));
        _cash = (won ? (wonBefore ? race.softReward2 : race.softReward) : 0) + SkillBonus();

        profile.CacheXp("result", _xpReward);
        profile.CacheRespect("result", _respect);
        profile.CacheSoftCurrency("result", _cash);
        if (PremiumAccountManager.Instance.IsMember())
        {
            profile.CacheXp("result", Mathf.RoundToInt(_xpReward * Tuning.Instance.PremiumAccountXpBonus));
        }

        OnlineResultsUI online = this as OnlineResultsUI;
        if (online != null)
        {
            online.Callback = action =>
            {
                if (action == OnlineResultsUI.ONLINE_RESULT_ACTION.RESTART)
                {
                    OnRestartClicked();
                }
                else
                {
                    OnNextClicked();
                }
            };
        }
        TestTrackResultsUI testTrack = this as TestTrackResultsUI;
        if (testTrack != null)
        {
            testTrack.Callback = action => OnNextClicked();
        }
        RaceWarsResultsUI raceWars = this as RaceWarsResultsUI;
        if (raceWars != null)
        {
            raceWars.Callback = action => OnNextClicked();
        }
    }

    // A race that rewards the AI's car (the boss's pink slip) gives it on the first win: the car joins the garage, and
    // CarAwardedUI tells of it over the results.
    static void AwardAiCar(CarDB.CarMetaData car)
    {
        CarManager.CarRecord record = new CarManager.CarRecord();
        record.recipe = CarDB.GetRecipe(car);
        record.recipe.quartermile = EngineUpgradeDB.GetEngineUpgradeMetaData(record.recipe.Name, CarEngineUpgrade.StockEngineUpgradeIndexString).quarterMile;
        record.quartermile = record.recipe.quartermile;
        CarManager.Instance.SaveCar(record, saved =>
        {
            if (saved)
            {
                ScreenManager.Instance.OpenPopup("CarAwardedUI", true).GetComponent<CarAwardedUI>().SetParams(car);
            }
        });
    }

    void Awake()
    {
        _emitter = GetComponent<AudioEmitter>();
        _generalEmitter = gameObject.AddComponent<AudioEmitter>();
        SetupVipStamp();
    }

    void Start()
    {
        bool won = RaceManager.Instance.HasPlayerWon();
        if (PremiumAccountManager.Instance.IsMember())
        {
            DoVipStamp();
        }
        _xpAwarded = true;

        EB.UIUtils.SetLabelContents(gameObject, "LabelResult", won ? "ID_UI_PRERESULT_WIN" : "ID_UI_PRERESULT_LOSE");
        EB.UIUtils.SetLabelContents(gameObject, "LabelXPVal", "+" + EB.Localizer.FormatNumber(_xpReward, true));
        EB.UIUtils.SetLabelContents(gameObject, "LabelRespectVal", (_respect > 0 ? "+" : string.Empty) + EB.Localizer.FormatNumber(_respect, true));
        EB.UIUtils.SetLabelContents(gameObject, "LabelCashVal", "+" + EB.Localizer.FormatNumber(_cash, true));
        EB.UIUtils.SetLabelContents(gameObject, "LabelPlayerVal", PlayerResult());
        EB.UIUtils.SetLabelContents(gameObject, "LabelOpponentVal", OpponentResult());
        ShowButton(_restartButton, !won);
        ShowButton(_shareButton, won && Tuning.Instance.EnableFacebookPhotoShare);

        InitXpBar();
        _menuIsSkippable = true;
        StartCoroutine(PlayOut());
    }

    void Update()
    {
        bool pressed = FastGamepad.ActivateButtonPressed();
        if (!_animFinished && _menuIsSkippable && (pressed || Input.GetMouseButtonDown(0) || Input.touchCount > 0))
        {
            FinishAnimations();
        }
        else if (_animFinished && pressed && ScreenManager.Instance.GetActivePopup() == null)
        {
            OnNextClicked();
        }
    }

    IEnumerator PlayOut()
    {
        yield return StartCoroutine(AnimateXPBar(0.5));
        FinishAnimations();
    }

    void FinishAnimations()
    {
        if (_animFinished)
        {
            return;
        }
        ForceXPBar();
        Profile.Instance.GrantCachedRewards("result");
        _animFinished = true;
    }

    // The skill bonuses the HUD showed as they were earned: the launch, each perfect or great shift, and the drifts.
    static int SkillBonus()
    {
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        int bonus = player.NumShiftPerfect * Economy.GetShiftBonusCashPerfect() + player.NumShiftGreat * Economy.GetShiftBonusCashGreat();
        if (player.StartShiftQuality == PlayerController.START_SHIFT_QUALITY.PERFECT)
        {
            bonus += Economy.GetStartBonusCashPerfect();
        }
        else if (player.StartShiftQuality == PlayerController.START_SHIFT_QUALITY.GREAT)
        {
            bonus += Economy.GetStartBonusCashGreat();
        }
        foreach (object drift in player.DriftBonuses)
        {
            bonus += (int)System.Convert.ToSingle(drift);
        }
        return bonus;
    }

    // Race time for the timed types, gates passed for a heist, top speed for a speed trap.
    string PlayerResult()
    {
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        switch (_resultType)
        {
            case ResultType.HEIST:
                return player.TotalHeistGatesPassed + "/" + player.TotalHeistGates;
            case ResultType.SPEED_TRAP:
                return Mathf.Round(player.SpeedTrapTopSpeed).ToString();
            default:
                return player.FinishTime.ToString("0.000");
        }
    }

    // The opponent's time in a race against one, else the target: the last gate or lap time, or the trap's speed.
    string OpponentResult()
    {
        PlayerController ai = RaceManager.Instance.AiPlayerController;
        SequenceVariable_RaceTrack.RaceTrackInfo track = RaceManager.Instance.RaceTrackInfo;
        switch (_resultType)
        {
            case ResultType.SPEED_TRAP:
                return GameHud.GetTargetSpeedInPreferredUnits().ToString();
            case ResultType.HEIST:
            case ResultType.WAREHOUSE:
            case ResultType.LAP:
                return track != null && track._heistGateTimeList.Count > 0 ? track._heistGateTimeList[track._heistGateTimeList.Count - 1].ToString("0.000") : "--";
            default:
                return ai != null ? ai.FinishTime.ToString("0.000") : "--";
        }
    }

    static void ShowButton(GameObject button, bool show)
    {
        if (button != null)
        {
            NGUITools.SetActive(button, show);
        }
    }

    // How far the XP is between its level's threshold and the next one (full at the top level).
    static float LevelProgress(int xp)
    {
        Tuning.LevelInfo[] levels = Tuning.Instance.Levels;
        int level = Profile.LevelForXp(xp);
        int from = levels[level - 1].XP;
        int to = level < levels.Length ? levels[level].XP : from;
        return to > from ? (xp - from) / (float)(to - from) : 1f;
    }

    void ShowXp(int xp)
    {
        if (_xpBar != null)
        {
            _xpBar.fillAmount = LevelProgress(xp);
        }
        if (_levelLabel != null)
        {
            _levelLabel.text = Profile.LevelForXp(xp).ToString();
        }
    }

    protected void InitXpBar()
    {
        _startXp = Profile.Instance.XP;
        ShowXp(_startXp);
    }

    // The XP the player has once this race's reward is granted.
    protected void CalculateNewXpAndLevel()
    {
        if (_startXp < 0)
        {
            _startXp = Profile.Instance.XP;
        }
        _newXp = _startXp + _xpReward;
    }

    protected void ForceXPBar()
    {
        CalculateNewXpAndLevel();
        ShowXp(_newXp);
        _xpAnimFinished = true;
    }

    IEnumerator AnimateXPBar(double delay)
    {
        if (_xpAnimFinished)
        {
            yield break;
        }
        yield return new WaitForSeconds((float)delay);
        CalculateNewXpAndLevel();
        for (float t = 0f; t < _xpBarDuration && !_xpAnimFinished; t += Time.deltaTime)
        {
            ShowXp(Mathf.RoundToInt(Mathf.Lerp(_startXp, _newXp, t / _xpBarDuration)));
            yield return null;
        }
        if (!_xpAnimFinished)
        {
            ForceXPBar();
        }
    }

    protected void SetupVipStamp()
    {
        _vipStamp = EB.Util.GetObjectExactMatch(gameObject, "VipStamp");
        ShowButton(_vipStamp, false);
    }

    // Stamps the premium member's XP bonus.
    protected void DoVipStamp()
    {
        if (_vipStamp == null)
        {
            return;
        }
        NGUITools.SetActive(_vipStamp, true);
        StampAnimation stamp = _vipStamp.GetComponent<StampAnimation>();
        if (stamp != null)
        {
            stamp.Begin();
        }
    }

    // A copy of the label grows to 1.5x and fades out over 0.4 s, with the text flash sound.
    protected void GlowText(UILabel label)
    {
        if (_textFlash != null)
        {
            _generalEmitter.Play(_textFlash);
        }
        GameObject glow = (GameObject)Instantiate(label.gameObject);
        glow.transform.parent = label.transform.parent;
        glow.transform.localPosition = label.transform.localPosition;
        glow.transform.localScale = label.transform.localScale;
        TweenScale scale = glow.AddComponent<TweenScale>();
        scale.from = label.transform.localScale;
        scale.to = label.transform.localScale * 1.5f;
        scale.duration = 0.4f;
        TweenAlpha alpha = glow.AddComponent<TweenAlpha>();
        alpha.from = 1f;
        alpha.to = 0f;
        alpha.duration = 0.4f;
        alpha.onFinished = tween => Destroy(tween.gameObject);
    }

    void OnNextClicked()
    {
        FinishAnimations();
        RaceManager.Instance.ResetRace();
        Setup.Instance.LoadMainScene();
    }

    void OnRestartClicked()
    {
        FinishAnimations();
        RaceManager.Instance.ResetRace();
        // After a loss the user guide may first suggest an upgrade; turning it down goes on with the restart.
        if (!UserGuideManager.Instance.StartGuideOnLossRestart(Setup.Instance.Restart))
        {
            Setup.Instance.Restart();
        }
    }

    // Leaving the results takes down what was opened over them, such as the story popup after the race.
    void OnCloseScreen()
    {
        ScreenManager.Instance.CloseAllPopups();
    }

    void OnShareClicked()
    {
        ScreenManager.Instance.OpenScreen("PhotoShareUI", false);
    }

    protected virtual void OnBackClicked()
    {
        OnNextClicked();
    }
}
