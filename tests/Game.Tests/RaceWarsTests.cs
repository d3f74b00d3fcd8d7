using Xunit;

// The race wars challenge against another player's car, and the boss pink-slip race.
public class RaceWarsTests
{
    // Past e_story_06, the map's first-time flow brings up the challenge against the other player's car; won, the race
    // wars results show the streak and the event points the opponent was worth, and the server ranks the player.
    [Fact]
    public void AChallengeFromTheMapIsRacedAgainstTheOtherPlayersCarToTheRaceWarsResults()
    {
        Play.ToGarage(true);
        Play.EnterGarage(true);
        Play.MarkStoryWon(6);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.WaitFor(() => Program.FindActive("RaceWarsChallengePopupUI") != null, 15);
        int points = RaceWarsManager.Instance.CurrentOpponent.eventPointScore;
        Play.Run("wait 3");
        Play.Run("tap RaceWarsChallengePopupUI/RaceButton/Button_Race");
        Play.WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 20);
        Assert.Same(RaceWarsManager.Instance.CurrentOpponent.carRecord.recipe, RaceManager.Instance.AiCarRecipe);
        Play.Drive();

        Play.WaitFor(() => Program.FindActive("ResultsUI/Slider/Next_btn") != null, 60);
        Assert.NotNull(Program.FindActive("ResultsUI").GetComponent<RaceWarsResultsUI>());
        Play.Run("wait 5");
        Assert.Equal("1", Play.Label("ResultsUI/Slider/StreakVal_Label"));
        Assert.Equal(points.ToString(), Play.Label("ResultsUI/Slider/TotalEvPointsVal_Label"));
        Assert.Equal(1, RaceWarsManager.Instance.PlayerInfo.rank);
        Play.Run("tap ResultsUI/Slider/Next_btn");
        Play.Run("wait 3");
        Assert.NotNull(Program.FindActive("GarageUI"));
    }

    // Past e_story_09 (class 2's reward car chosen), the boss race PinkSlipUI names is on the class-2 map with its time
    // limit; the bet taken and the race won, the boss's car joins the garage and CarAwardedUI says so.
    [Fact]
    public void AWonPinkSlipRaceAwardsTheBossCar()
    {
        Play.EnterGarage();
        Play.MarkStoryWon(9);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.CloseNoOpponentError();
        Play.ChooseRewardCar();
        Play.Run("tap CarAwardedUI/ButtonYes");
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 8");
        Assert.True(Profile.Instance.GetBossPinkSlipExpiryTime(MapManager.Class.TWO) > EB.Time.Now);

        Play.Run("tap LOCATOR_MAP/Map/d_boss_pink_slip_01/MapIcon");
        Play.Run("wait 2");
        Play.Run("tap MapUI/RaceInfo/Race_btn");
        Play.Run("wait 2");
        string boss = RaceDB.GetRaceDB("d_boss_pink_slip_01").AiCarPrefabName;
        Assert.Equal(CarDB.GetCarMetaData(boss).friendlyName, Play.Label("PinkSlipUI/LabelCarName"));
        Play.Run("tap PinkSlipUI/ButtonYes");
        Play.WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 20);
        Assert.Equal(boss, RaceManager.Instance.AiCarRecipe.Name);
        Play.Drive();

        Play.WaitFor(() => Program.FindActive("CarAwardedUI") != null, 60);
        Play.Run("wait 1");
        Assert.Contains(CarManager.Instance.OwnedCars, car => car.recipe.Name == boss);
    }
}
