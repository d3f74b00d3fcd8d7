using System;
using System.Collections;
using System.IO;
using System.Linq;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The map; drag, drift, heist, warehouse, lap and speed-trap races run by the master sequence from it, to the results
// and back to the garage; online races against another account's car; the class unlock; test track races and the
// tournament's prizes.
public class RaceTests
{
    const string Race = "e_story_01";

    // Launches on GO and shifts up every two thirds of a second, far before the engine comes near the red line,
    // until the player's car has finished.
    static void DriveShiftingEarly()
    {
        int frame = 0;
        Play.Drive(() =>
        {
            if (++frame % 20 == 0 && RaceManager.Instance.LocalPlayerCarEngine.Gear < 5)
            {
                Play.Run("tap HudUI/Shifter");
            }
        });
    }

    // The races won before the one to run, and the map's icon that runs it.
    static void PickAfter(string icon, params string[] won)
    {
        foreach (string race in won)
        {
            Profile.Instance.AddRaceWon(race);
        }
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap(icon);
    }

    // The user guide's "Show me": the parts screen on the part it suggests, and Back to the garage.
    static void ShowMe(string part)
    {
        Play.Run("tap UserGuideUpgradeUI/ButtonOk");
        Play.Run("wait 2");
        Assert.Equal(part, Play.Label("PerformanceUpgradeUI/TopInfo/LabelTitle"));
        Play.Run("back");
        Play.Run("wait 2");
        Assert.Same(ScreenManager.Instance.GetScreen("GarageUI"), ScreenManager.Instance.GetActiveScreen());
    }

    // The bonus cash of a perfect launch and of the perfect and great shifts, as the HUD shows it.
    static int SkillBonus()
    {
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        return Economy.GetStartBonusCashPerfect() + player.NumShiftPerfect * Economy.GetShiftBonusCashPerfect() + player.NumShiftGreat * Economy.GetShiftBonusCashGreat();
    }

    // The results open on their own after the pre-results stamp; the reward is granted once they have played out.
    static int FinishAndCollect()
    {
        int soft = Profile.Instance.SoftCurrency;
        Play.WaitFor(() => Program.FindActive("PreResultsUI") != null, 60);
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 15);
        Play.Run("wait 3");
        int paid = Profile.Instance.SoftCurrency - soft;
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 3");
        Assert.NotNull(Program.FindActive("GarageUI"));
        return paid;
    }

    // The garage's Next shows class 1's races on the map, the race info following the icon picked; the race picked
    // runs for a unit of fuel. The results pay the race's reward and the skill bonuses the HUD showed: the perfect
    // launch and each perfect or great shift.
    [Fact]
    public void LaunchingOnGoAndShiftingOnTimeWinsAndPaysTheRaceRewardAndSkillBonuses()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Assert.NotNull(Program.FindActive("LOCATOR_MAP/Map/e_ladder/MapIcon/Title"));
        Assert.Null(Program.FindActive("LOCATOR_MAP/Map/d_story_01/MapIcon/Title"));
        Assert.Equal(RaceDB.GetRaceDB(Race).title, Play.Label("MapUI/RaceInfo/Description"));
        Play.Run("tap LOCATOR_MAP/Map/e_ladder/MapIcon");
        Play.Run("wait 2");
        Assert.Equal(RaceDB.GetRaceDB("e_drag_ladder_01").title, Play.Label("MapUI/RaceInfo/Description"));
        int fuel = Profile.Instance.Energy;
        Play.Run("tap LOCATOR_MAP/Map/" + Race + "/MapIcon");
        Play.Run("wait 2");
        Play.Run("tap MapUI/RaceInfo/Race_btn");
        Play.Run("frames 30");
        Assert.Equal(fuel - 1, Profile.Instance.Energy);
        // The track loads behind the loading screen and its tip; the race's story popup greets the player.
        Assert.Contains(Play.Label("LoadingUI/Label_Tip"), Enumerable.Range(0, 5).Select(i => EB.Localizer.GetString("ID_UI_TIP_" + i.ToString("00"))));
        const string Story = "StoryPopupUI/StoryPopupSmallItem(Clone)/AnchorLeft/DialogueAnchor/Dialogue/Text";
        Play.WaitFor(() => Program.FindActive(Story) != null && Play.Shown(Story) != "", 10);
        Assert.Equal(EB.Localizer.Format("ID_UI_STORY_E_STORY_01_SA", "Racer"), Play.Shown(Story));
        Play.WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 20);
        Assert.Equal(Race, RaceManager.Instance.RaceData.raceID);
        Play.Drive();

        Assert.Equal(PlayerController.START_SHIFT_QUALITY.PERFECT, RaceManager.Instance.LocalPlayerController.StartShiftQuality);
        Assert.True(RaceManager.Instance.LocalPlayerCarEngine.Gear > 2);
        Assert.True(SkillBonus() > Economy.GetStartBonusCashPerfect());
        Assert.Equal(RaceDB.GetRaceDB(Race).softReward + SkillBonus(), FinishAndCollect());
        Assert.True(Profile.Instance.IsRaceWon(Race));
    }

    // Staying at the red line in first gear blows the manifold: the engine dies, the lose banner plays out instead of
    // the pre-results stamp, and the results pay nothing. Back in the garage the user guide suggests the engine,
    // the garage staying under it, and its button opens that upgrade; Back returns to the garage.
    [Fact]
    public void StayingInFirstGearBlowsTheManifoldLosesPaysNothingAndTheGuideSuggestsAnUpgrade()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap(Race);
        int soft = Profile.Instance.SoftCurrency;
        Play.WaitFor(() => Program.FindActive("BlownManifoldUILose") != null, 30);
        Assert.False(RaceManager.Instance.LocalPlayerCarEngine.EngineOn);
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 15);
        Play.Run("wait 3");
        Assert.Null(Program.FindActive("PreResultsUI"));
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.False(RaceManager.Instance.HasPlayerWon());
        Assert.False(Profile.Instance.IsRaceWon(Race));

        Play.TapThroughStory();

        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 3");
        Assert.Contains("drag races", Play.Label("UserGuideUpgradeUI/LabelDesc"));
        Assert.Null(Program.FindActive("MapUI"));
        // The popup stands in front of the garage's screens opened after it: their buttons take no touch.
        StringWriter output = new StringWriter();
        Program.Run("tap GarageUI/Cars_btn/Background", output);
        Play.Run("wait 2");
        Assert.Contains("is under UserGuideUpgradeUI", output.ToString());
        Assert.Null(Program.FindActive("MyCarsUI"));
        ShowMe("ID_UI_PERF_UPGRADE_ENGINE");
    }

    // The story's drift race. The first corner is left alone: a missed corner, no boost, no bonus, and the car
    // brakes in it down to the speed its tires hold there; the second is drifted as its entrance lights up and let
    // go as the car comes out of the turn: a perfect entry and exit, a boost and a bonus. The braking loses the race
    // to the story's opponent.
    [Fact]
    public void AMissedCornerBrakesTheCarAndLosesWhereAPerfectDriftExitEarnsABoostAndABonus()
    {
        Play.EnterGarage();
        Profile.Instance.AddRaceWon("e_story_01");
        Profile.Instance.AddRaceWon("e_story_02");
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap(Race);
        Assert.Equal("e_story_03", RaceManager.Instance.RaceData.raceID);
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        CarEngine engine = RaceManager.Instance.LocalPlayerCarEngine;
        int corner = 0;
        float slowest = float.MaxValue;
        Play.Drive(() =>
        {
            if (corner < 2 && player.DriftState == PlayerController.DRIFT_STATE.DRIFTING)
            {
                slowest = Mathf.Min(slowest, engine.Speed);
                corner = 1;
            }
            else if (corner == 1)
            {
                corner++;
            }
            else if (corner == 2 && player.DriftState == PlayerController.DRIFT_STATE.ENTERING_HIGHLIGHTED_ZONE)
            {
                Play.Run("press HudUI/EBrake");
                corner++;
            }
            else if (corner == 3 && player.DriftTotalTurnProgress > 85f)
            {
                Play.Run("release HudUI/EBrake");
                corner++;
            }
        });

        Assert.Equal(1, player.NumDriftPerfect);
        Assert.Equal(1, player.NumDriftBoost);
        Assert.Equal(2, player.DriftBonuses.Count);
        Assert.Equal(0f, System.Convert.ToSingle(player.DriftBonuses[0]));
        Assert.True(System.Convert.ToSingle(player.DriftBonuses[1]) > 0f);
        Assert.True(slowest < engine.CornerGripSpeed + 1f);
        Play.WaitFor(() => RaceManager.Instance.AiPlayerController.FinishTime > 0f, 10);
        Assert.True(player.FinishTime > RaceManager.Instance.AiPlayerController.FinishTime);
        Assert.False(RaceManager.Instance.HasPlayerWon());
    }

    // The heist's gates have cumulative target times. Shifting far too early, the car reaches the first gate
    // late and the second one's time runs out: that gate turns red and the heist ends there, lost with one gate of
    // three.
    [Fact]
    public void AGateMissedLosesTheHeist()
    {
        Play.EnterGarage();
        PickAfter(Race, "e_story_01", "e_story_02", "e_story_03", "e_story_04");
        Assert.Equal("e_story_05", RaceManager.Instance.RaceData.raceID);
        DriveShiftingEarly();

        PlayerController player = RaceManager.Instance.LocalPlayerController;
        Assert.Equal(1, player.TotalHeistGatesPassed);
        Assert.Equal(3, player.TotalHeistGates);
        Assert.Equal(Color.green, Program.FindActive("HudUI/TopBar_Heist/Progress/Gate0").GetComponent<UISprite>().color);
        Assert.Equal(Color.red, Program.FindActive("HudUI/TopBar_Heist/Progress/Gate1").GetComponent<UISprite>().color);
        Play.WaitFor(() => Program.FindActive("PreResultsUI") != null, 10);
        Play.Run("frames 1");
        Assert.Equal("ID_UI_PRERESULT_HEIST_LOSE", Play.Label("PreResultsUI/Message/Label"));
        Assert.False(RaceManager.Instance.HasPlayerWon());
    }

    // On a phone (DEVICE_PLATFORM), the heist's oncoming traffic shows its arrow, and a finger swiped across the
    // screen while it shows is read as the swerve it asks for: the car swerves right past the traffic.
    [Fact]
    public void OnAPhoneASwipeAcrossTheScreenSwervesFromTheOncomingTraffic()
    {
        Environment.SetEnvironmentVariable("DEVICE_PLATFORM", "Android");
        try
        {
            Play.EnterGarage();
            PickAfter(Race, "e_story_01", "e_story_02", "e_story_03", "e_story_04");
            UISprite arrow = Program.FindActive("HudUI/OncomingTrafficArrow").GetComponent<UISprite>();
            PlayerController player = RaceManager.Instance.LocalPlayerController;
            bool swiped = false;
            Play.Drive(() =>
            {
                if (!swiped && arrow.color.a > 0f)
                {
                    Play.Run("drag HudUI 0.3 0.7");
                    swiped = true;
                }
            });
            Assert.True(swiped);
            Assert.Equal(PlayerController.SWERVE_TYPE.RIGHT, player.CurrentSwerveType);
            Assert.True(Program.FindActive("LOCATOR_PLAYER/AnimNode").GetComponent<Animation>()["Swerve_Right_Success"].enabled);
        }
        finally
        {
            Environment.SetEnvironmentVariable("DEVICE_PLATFORM", null);
        }
    }

    // The warehouse run is against its target time alone: shifting far too early it comes in over the target.
    [Fact]
    public void AWarehouseRunOverItsTargetTimeLoses()
    {
        Play.EnterGarage();
        Play.MarkStoryWon(7);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.CloseNoOpponentError();
        Play.PickOnMap(Race);
        Assert.Equal("e_story_08", RaceManager.Instance.RaceData.raceID);
        Assert.Null(RaceManager.Instance.AiPlayerController);
        DriveShiftingEarly();

        Assert.True(RaceManager.Instance.LocalPlayerController.FinishTime > RaceManager.Instance.RaceData.heistGateTimes[0]);
        Assert.False(RaceManager.Instance.HasPlayerWon());
        Play.WaitFor(() => Program.FindActive("PreResultsUI") != null, 10);
        Play.Run("frames 1");
        Assert.Equal("ID_UI_PRERESULT_WH_LOSE", Play.Label("PreResultsUI/Message/Result_Label"));
    }

    // A lap race ends on the lap line after its last lap, lost when the race took longer than the last lap's time.
    [Fact]
    public void ALapRaceOverItsTimeLoses()
    {
        Play.EnterGarage();
        PickAfter("e_ladder", "e_drag_ladder_01", "e_drag_ladder_02", "e_drift_ladder_01");
        Assert.Equal("e_lap_ladder_01", RaceManager.Instance.RaceData.raceID);
        DriveShiftingEarly();

        float[] laps = RaceManager.Instance.RaceData.heistGateTimes;
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        Assert.Equal(laps.Length, player.CurrentLap);
        Assert.True(player.TotalRaceTime > laps[laps.Length - 1]);
        Assert.False(RaceManager.Instance.HasPlayerWon());
    }

    // The drift-lap race runs laps of the lap circuit's drift corners against the AI car, whose laps are counted as
    // the player's; left undrifted, every corner brakes the player's car, the AI car finishes its laps first and the
    // race is lost on the two cars' times.
    [Fact]
    public void ADriftLapRaceEndsAfterBothCarsLapsAndIsDecidedByTheirTimes()
    {
        Play.EnterGarage();
        PickAfter("e_ladder", "e_drag_ladder_01", "e_drag_ladder_02", "e_drift_ladder_01", "e_lap_ladder_01", "e_speed_trap_ladder_01");
        Assert.Equal("e_drift_lap_ladder_01", RaceManager.Instance.RaceData.raceID);
        Play.Drive();

        int laps = RaceManager.Instance.RaceData.heistGateTimes.Length;
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        PlayerController ai = RaceManager.Instance.AiPlayerController;
        Assert.Equal(laps, player.CurrentLap);
        Assert.Equal(laps, ai.CurrentLap);
        Assert.True(ai.FinishTime > 0f && ai.FinishTime < player.FinishTime);
        Assert.False(RaceManager.Instance.HasPlayerWon());
        Play.WaitFor(() => Program.FindActive("ResultsUI/LabelOpponentVal") != null, 30);
        Play.Run("frames 1");
        Assert.Equal(ai.FinishTime.ToString("0.000"), Play.Label("ResultsUI/LabelOpponentVal"));
    }

    // The speed trap takes the car's speed where it passes the trap; below the race's target speed it loses.
    [Fact]
    public void ASpeedBelowTheTargetLosesTheSpeedTrap()
    {
        Play.EnterGarage();
        PickAfter("e_ladder", "e_drag_ladder_01", "e_drag_ladder_02", "e_drift_ladder_01", "e_lap_ladder_01");
        Assert.Equal("e_speed_trap_ladder_01", RaceManager.Instance.RaceData.raceID);
        DriveShiftingEarly();

        float speed = RaceManager.Instance.LocalPlayerController.SpeedTrapTopSpeed;
        Assert.True(speed > 0f && speed < GameHud.GetTargetSpeedInPreferredUnits());
        Assert.False(RaceManager.Instance.HasPlayerWon());
        Play.WaitFor(() => Program.FindActive("ResultsUI/LabelPlayerVal") != null, 30);
        Play.Run("frames 1");
        Assert.Equal(Mathf.Round(speed).ToString(), Play.Label("ResultsUI/LabelPlayerVal"));
    }

    // The race info rates a drag race by the player's quarter-mile time against the opponent's, the opponent's time
    // allowing for the race's difficulty: a medium race (4 % slower) against a car a tenth of a second slower is easy.
    [Fact]
    public void TheMapRatesADragRaceAllowingForItsDifficulty()
    {
        Play.EnterGarage();
        Profile.Instance.Recipe.quartermile = RaceDB.GetRaceDB("e_drag_ladder_01").aiTargetTime + 0.1f;
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.Run("tap LOCATOR_MAP/Map/e_ladder/MapIcon");
        Play.Run("wait 2");
        Assert.Equal("ID_RACE_E_DRAG_LADDER_01_TITLE", Play.Label("MapUI/RaceInfo/Description"));
        UISprite[] difficulty = GameObject.Find("MapUI").GetComponent<MapUI>()._difficulty;
        Assert.Equal("difficulty_easy", difficulty[0].spriteName);
        Assert.False(difficulty[1].enabled);
    }

    // After a race the garage goes on to the map by itself; the race picked there is the one that runs and pays.
    [Fact]
    public void TheSecondRaceOfASessionIsTheOneChosenOnTheMap()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_ladder");
        Play.Drive();
        FinishAndCollect();
        Play.Run("wait 6");
        Assert.True(ScreenManager.Instance.IsScreenOpen("MapUI"));

        Play.PickOnMap(Race);
        Assert.Equal(Race, RaceManager.Instance.RaceData.raceID);
        Play.Drive();
        Assert.Equal(RaceDB.GetRaceDB(Race).softReward + SkillBonus(), FinishAndCollect());
    }

    // The back key mid-race pauses it: the race clock and the cars stand still until Resume counts the race back in.
    [Fact]
    public void PausingStopsTheRaceUntilItIsResumed()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap(Race);
        Play.WaitFor(() => Play.Label("HudUI/Countdown/Label") == "ID_UI_HUD_FEEDBACK_GO", 10);
        Play.Run("tap HudUI/Launch_btn");
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        CarController car = RaceManager.Instance.LocalCarController;
        Play.WaitFor(() => player.TotalRaceTime > 1f, 5);

        Play.Run("back");
        float time = player.TotalRaceTime;
        float distance = car.DistanceTravelled;
        Play.Run("wait 2");
        Assert.Equal(time, player.TotalRaceTime);
        Assert.Equal(distance, car.DistanceTravelled);

        Play.Run("tap PauseUI/Resume_btn");
        Assert.Null(Program.FindActive("PauseUI"));
        Play.Run("wait 4");
        Assert.True(player.TotalRaceTime > time);
        Assert.True(car.DistanceTravelled > distance);
    }

    // Restart on a lost race's results runs the same race again straight away, for another unit of fuel, once the
    // user guide's upgrade suggestion for the first loss is turned down.
    [Fact]
    public void RestartingALostRaceRunsTheSameRaceAgain()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_ladder");
        Play.WaitFor(() => Program.FindActive("ResultsUI/Restart_btn") != null, 45);
        int fuel = Profile.Instance.Energy;

        Play.TapThroughStory();

        Play.Run("tap ResultsUI/Restart_btn");
        Play.Run("tap UserGuideUpgradeUI/ButtonCancel");
        Play.WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 20);
        Assert.Null(Program.FindActive("GarageUI"));
        Assert.Equal("e_drag_ladder_01", RaceManager.Instance.RaceData.raceID);
        Assert.Equal(fuel - 1, Profile.Instance.Energy);

        // The restarted race's Next goes on to the map.
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 45);
        Play.Run("wait 3");
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.WaitFor(() => Program.FindActive("MapUI") != null, 10);
    }

    // "Show me" on the restart offer loads the garage, which stays, with the parts screen on the recommended part: the
    // intake, as the engine was bought first.
    [Fact]
    public void ShowMeOnTheRestartOfferOpensTheRecommendedPartInTheGarage()
    {
        Play.EnterGarage();
        Play.BuyEnginePart();
        Play.Run("wait 2");
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_ladder");
        Play.WaitFor(() => Program.FindActive("ResultsUI/Restart_btn") != null, 45);
        Play.TapThroughStory();

        Play.Run("tap ResultsUI/Restart_btn");
        ShowMe("ID_UI_PERF_UPGRADE_INTAKE");
        Assert.Null(Program.FindActive("MapUI"));
    }

    // The other player's car is the opponent. A win adds to the streak, and the streak's bonus to the race's XP; a loss
    // left at its results costs its respect once at the next launch, and racing again asks whether the streak ends.
    [Fact]
    public void AnOnlineWinGrowsTheStreakAndItsXpBonusAndALossEndsIt()
    {
        Play.ToGarage(true);
        Play.EnterGarage(true);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_online_01");
        Assert.Same(CarManager.Instance.OnlinePlayerRecord.recipe, RaceManager.Instance.AiCarRecipe);
        Play.Run("frames 1");
        Assert.Equal("RACER", Play.Label("HudUI/TopBar_DragDrift/Opponent_Label"));
        int xp = Profile.Instance.XP;
        Play.Drive();
        FinishAndCollect();
        Assert.Equal(1, OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
        Assert.Equal(120, Profile.Instance.XP - xp);

        Play.Run("wait 6");
        Play.Run("tap LOCATOR_MAP/Map/e_online_01/MapIcon");
        Play.Run("wait 2");
        Assert.Equal(EB.Localizer.Format("ID_UI_MAP_ONLINE_BONUS", 40), Play.Label("MapUI/RaceInfo/RewardOnline/Bonus"));
        Play.PickOnMap("e_online_01");
        xp = Profile.Instance.XP;
        int respect = Profile.Instance.RespectPoints;
        Play.WaitFor(() => Program.FindActive("ResultsUI/Restart_btn") != null, 45);
        Play.Run("wait 2");
        Play.Reopen();
        Assert.Equal(respect - 6, Profile.Instance.RespectPoints);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.Run("tap LOCATOR_MAP/Map/e_online_01/MapIcon");
        Play.Run("wait 2");
        Play.Run("tap MapUI/RaceInfo/Race_btn");
        Play.Run("wait 1");
        Assert.Equal("1", Play.Label("StreakEndedUI/LabelStreakValue"));
        Play.Run("tap StreakEndedUI/ButtonDecline");
        Assert.Equal(0, OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
        Assert.Equal(12, Profile.Instance.XP - xp);
        Assert.Equal(1f, StatManager.Instance.GetStat(StatManager.STAT_TYPE.ONLINE_RACE_BEST_STREAK));
    }

    // Restart after a loss that follows a win asks whether the streak ends; continuing it for gold gives back the
    // respect the results showed lost, no more.
    [Fact]
    public void ContinuingTheStreakAfterALossGivesBackItsRespect()
    {
        Play.ToGarage(true);
        Play.EnterGarage(true);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_online_01");
        Play.Drive();
        FinishAndCollect();
        Play.Run("wait 6");
        Play.PickOnMap("e_online_01");
        Play.WaitFor(() => Program.FindActive("ResultsUI/Restart_btn") != null, 45);
        Play.Run("wait 8");
        int lost = int.Parse(Play.Label("ResultsUI/LabelRespectExtraVal"));
        Profile.Instance.GrantAllCachedRewards();
        int respect = Profile.Instance.RespectPoints;
        Play.Run("tap ResultsUI/Restart_btn");
        Play.Run("wait 1");
        Play.Run("tap StreakEndedUI/ButtonContinue");
        Play.Run("wait 2");
        Assert.Equal(1, OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
        Assert.Equal(respect - lost, Profile.Instance.RespectPoints);
    }

    // With no other account on the server there is no opponent: the race is refused before any fuel is spent.
    [Fact]
    public void AnOnlineRaceWithNoOtherPlayerIsRefused()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.Run("tap LOCATOR_MAP/Map/e_online_01/MapIcon");
        Play.Run("wait 2");
        int fuel = Profile.Instance.OnlineFuel;
        Play.Run("tap MapUI/RaceInfo/Race_btn");
        Play.Run("wait 2");
        Assert.Equal(EB.Localizer.GetString("ID_UI_ERROR_ONLINE_RECIPE"), Play.Label("ErrorUI/LabelDesc"));
        Assert.Equal(fuel, Profile.Instance.OnlineFuel);
    }

    // Winning the last story race of class 1 (the others marked won, as their race types are not all playable
    // here) unlocks class 2; the map then offers class 2's used cars, and the chosen one is the player's.
    [Fact]
    public void CompletingClassOneLetsThePlayerChooseARewardCar()
    {
        Play.EnterGarage();
        Play.MarkStoryWon(8);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.CloseNoOpponentError();
        Play.PickOnMap(Race);
        Assert.Equal("e_story_09", RaceManager.Instance.RaceData.raceID);
        Play.Drive();
        FinishAndCollect();
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");

        Play.ChooseRewardCar();
        const string used = "car_attribute_dodge_challenger_srt8_used";
        Assert.Contains(CarManager.Instance.OwnedCars, car => car.recipe.Name == used);
        Assert.Equal(used, Profile.Instance.Recipe.Name);
        Assert.True(UnlocksManager.Instance.IsUnlocked("class_2"));
        Play.Run("tap CarAwardedUI/ButtonYes");
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Assert.NotNull(Program.FindActive("MapUI"));
        Assert.False(ScreenManager.Instance.IsPopupOpen("ChooseCarUI"));

        // Class 1's races refuse the class 2 car, before any fuel is spent.
        int fuel = Profile.Instance.Energy;
        Play.Run("tap MapUI/MapTopBarUI/PreviousClassButton");
        Play.Run("wait 3");
        Play.Run("tap LOCATOR_MAP/Map/e_ladder/MapIcon");
        Play.Run("wait 2");
        Play.Run("tap MapUI/RaceInfo/Race_btn");
        Play.Run("wait 1");
        Assert.Equal(EB.Localizer.Format("ID_UI_MAP_CAR_REQUIRED_DESC", 1), Play.Label("ConfirmationUI/LabelDesc"));
        Assert.Equal(fuel, Profile.Instance.Energy);
        Assert.True(ScreenManager.Instance.IsScreenOpen("MapUI"));
    }

    // A test track race counts toward the car's six trials and the running tournament: the results show the race's event
    // points on the player's total, and the car's sixth race opens the payout, which spins the class's trials box.
    [Fact]
    public void TheSixthTestTrackRaceOfACarOpensThePayoutWithItsPrize()
    {
        Play.EnterGarage();
        string car = Profile.Instance.ActiveCarId;
        TournamentCarUseTracker.Instance.SetCarProgress(car, 5);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_trial_ONE");
        Play.Drive();
        Func<GameObject> won = () => Program.FindActive("TestTrackPayoutUI/MiddleBox/WonLabel");
        Play.WaitFor(() => won() != null && won().GetComponent<UILabel>().text != "", 60);
        Assert.NotNull(ScreenManager.Instance.GetScreen("ResultsUI").GetComponent<TestTrackResultsUI>());
        Assert.Equal("+6", Play.Label("ResultsUI/BottomBox/LabelEPVal"));
        Assert.Equal("6", Play.Label("ResultsUI/BottomBox/LabelTotalEPVal"));
        Assert.Equal(6, TournamentCarUseTracker.Instance.GetCarProgress(car));
        Assert.Equal("", TournamentCarUseTracker.Instance.GetPrizeForCarProgress(car, false));

        Play.Run("tap TestTrackPayoutUI/Next_btn");
        Play.Run("wait 2");
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 3");
        Assert.NotNull(Program.FindActive("GarageUI"));
    }

    // Once the tournament run the player scored in has ended, the player's rank among the server's accounts brings its
    // prize: the garage tray counts it, and its icon opens the prizes page, which the back key closes.
    [Fact]
    public void AnEndedTournamentsPrizeReachesTheGarageTray()
    {
        Play.ToGarage(true);
        TournamentManager.Instance.Report(new Hashtable { { "ep", 10 } }, new Hashtable(), new Hashtable());
        Play.Run("wait 1");
        Play.EnterGarage(true);
        TournamentManager.Instance.Report(new Hashtable { { "ep", 4 } }, new Hashtable(), new Hashtable());
        Play.Run("wait 1");
        Assert.Empty(Hub.Instance.PrizesManager.Prizes);
        // The device's clock, kept with its settings, a week later.
        PlayerPrefs.SetInt("eb-time", EB.Time.Now + 7 * 86400);
        Play.Reopen();
        Play.Run("tap GarageUI/TrayMenu_btn/Tray_menu/Tournment_btn/Tournment_icon");
        Play.Run("wait 1");
        Assert.Contains("Test track trials", Play.Label("UI Root (2D)/WebView"));
        Play.Run("back");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("UI Root (2D)/WebView"));
        Assert.NotNull(Program.FindActive("GarageUI"));
        Assert.Equal("2", Hub.Instance.PrizesManager.Prizes[0].Reason);
        const string prize = "GarageUI/TrayMenu_btn/Tray_menu/Prize_btn/";
        Assert.Equal("2", Play.Label(prize + "PrizeBadgeHolder/Badge_Label"));
        Assert.True(Program.FindActive(prize + "Prize_icon").GetComponent<Collider>().enabled);

        Play.Run("tap " + prize + "Prize_icon");
        Play.Run("wait 1");
        Assert.Contains("Your prizes", Play.Label("UI Root (2D)/WebView"));
    }
}
