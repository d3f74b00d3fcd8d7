using System;
using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J12: the garage's Next opens the map; its race button spends fuel and loads the race, or refuses a race above the car's class.
public class MapTests
{
    public static int TrackLoadings;

    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    static string Label(string path)
    {
        return Program.FindActive(path).GetComponent<UILabel>().text;
    }

    // A new guest past the tutorial (so the map takes taps) in the garage (optionally having won the given races),
    // then Next and the flight to the map.
    void OpenMapFromGarage(params string[] racesWon)
    {
        Play.ToGarage(true);
        Assert.NotNull(Program.FindActive("GarageUI"));
        foreach (string race in racesWon)
        {
            Profile.Instance.AddRaceWon(race);
        }

        Run("tap GarageUI/Next_btn/Background");
        Run("wait 6");
        Assert.NotNull(Program.FindActive("MapUI"));
    }

    [Fact]
    public void NextShowsThePlayersRacesAndRacingSpendsFuelAndLoadsTheTrack()
    {
        OpenMapFromGarage();
        Assert.NotNull(Program.FindActive("LOCATOR_MAP/Map/e_story_01/MapIcon/Title"));
        Assert.NotNull(Program.FindActive("LOCATOR_MAP/Map/e_ladder/MapIcon/Title"));
        Assert.Null(Program.FindActive("LOCATOR_MAP/Map/d_story_01/MapIcon/Title"));
        Assert.Equal("e_story_01", Profile.Instance.CurrentRaceId);
        Assert.Equal(RaceDB.GetRaceDB("e_story_01").title, Label("MapUI/RaceInfo/Description"));
        Assert.Equal("ID_UI_MAP_RACE", Label("MapUI/RaceInfo/Race_btn/Label"));
        Run("tap LOCATOR_MAP/Map/e_ladder/MapIcon");
        Run("wait 2");
        Assert.Equal(RaceDB.GetRaceDB("e_drag_ladder_01").title, Label("MapUI/RaceInfo/Description"));
        Run("tap LOCATOR_MAP/Map/e_story_01/MapIcon");
        Run("wait 2");

        var probe = new GameObject("MapProbe").AddComponent<Sequence>();
        probe.Graph = "Sequences/map_track_loading";
        string root = EngineLoop.ResourcesRoot;
        EngineLoop.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Data");
        probe.StartSequence();
        EngineLoop.ResourcesRoot = root;
        TrackLoadings = 0;
        int fuel = Profile.Instance.Energy;

        Run("tap MapUI/RaceInfo/Race_btn");
        Run("wait 2");

        Assert.Equal(fuel - 1, Profile.Instance.Energy);
        Assert.Equal(1, TrackLoadings);
        Assert.False(ScreenManager.Instance.IsScreenOpen("MapUI"));
        Assert.Equal("e_story_01", RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).raceID);
    }

    [Fact]
    public void RaceOfTheNextClassIsRefusedForTheClassOneCar()
    {
        OpenMapFromGarage("e_story_09");
        Run("tap MapUI/MapTopBarUI/NextClassButton");
        Run("wait 3");
        Assert.Equal("d_story_01", Profile.Instance.CurrentRaceId);
        Assert.NotNull(Program.FindActive("LOCATOR_MAP/Map/d_story_01/MapIcon/Title"));
        int fuel = Profile.Instance.Energy;

        Run("tap MapUI/RaceInfo/Race_btn");
        Run("wait 1");

        Assert.NotNull(Program.FindActive("ConfirmationUI"));
        Assert.Contains("\"" + EB.Localizer.Format("ID_UI_MAP_CAR_REQUIRED_DESC", 2) + "\"", Program.DescribeScreen());
        Assert.Equal(fuel, Profile.Instance.Energy);
        Assert.True(ScreenManager.Instance.IsScreenOpen("MapUI"));
    }
}
