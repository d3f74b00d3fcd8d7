using System;
using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The Player's path that the job tests share: a fresh device and account, the terms, the splash, the name, the garage.
static class Play
{
    // One of the Player's commands; a tap or a text on something that is not on screen fails.
    public static void Run(string line)
    {
        StringWriter output = new StringWriter();
        Assert.True(Program.Run(line, output));
        Assert.True(output.ToString() == "", line + ": " + output);
    }

    // A label's text, and what it shows: the text translated when it is a string id.
    public static string Label(string path)
    {
        return Program.FindActive(path).GetComponent<UILabel>().text;
    }

    public static string Shown(string path)
    {
        return Program.FindActive(path).GetComponent<UILabel>().processedText;
    }

    // A new player on a fresh device, at the terms of service; the server forgets its accounts unless the new
    // player joins those of other devices.
    public static void NewPlayer(bool sameServer = false)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        if (!sameServer)
        {
            Server.Reset();
        }
        Relaunch();
    }

    // The game started again on the same device, as the Player starts it.
    public static void Relaunch()
    {
        EngineLoop.Reset();
        EngineLoop.LoadLevel("boot");
        Run("wait 3");
    }

    // The game started again by its returning player: past the splash, the start-up popups let go up to the given one.
    public static void Reopen(string until = null)
    {
        Relaunch();
        Run("tap SplashUI/Continue_btn");
        Run("wait 3");
        ClosePopups(until);
    }

    // A new player who accepted the terms: signed in as a guest.
    public static void AcceptTerms(bool sameServer = false)
    {
        NewPlayer(sameServer);
        Run("tap LoginTosUI/Button_Accept");
        Run("wait 3");
    }

    // A new guest who tapped through the splash and chose a name: in the garage, with the tutorial done up to step
    // tutorialDone (all of it when pastTutorial).
    public static void ToGarage(bool pastTutorial = false, bool sameServer = false, int tutorialDone = 0)
    {
        AcceptTerms(sameServer);
        Run("tap SplashUI/Continue_btn");
        Run("wait 1");
        if (pastTutorial || tutorialDone > 0)
        {
            // Before the name step, so the tutorial starts in the garage after that step.
            Profile.Instance.LastCompletedTutorialId = pastTutorial ? TutorialManager.TOTAL_TUTORIALS : tutorialDone;
        }
        Run("type LoginNameUI/Input racer");
        Run("tap LoginNameUI/Button_OK");
        Run("wait 3");
    }

    // A level gained in the garage, its level-up popup claimed.
    public static void GainALevel()
    {
        Profile.Instance.AddXP(Tuning.Instance.Levels[1].XP);
        Run("wait 3");
        Run("tap LevelUpUI/ButtonClaim");
        Run("wait 3");
    }

    // An engine part bought with coins on the Parts screen from the garage, then Back.
    public static void BuyEnginePart()
    {
        Run("tap GarageUI/Parts_btn/Background");
        Run("wait 3");
        Run("tap PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
        Run("tap ConfirmationPerformanceUI/ButtonOk");
        Run("wait 1");
        Run("tap TopBarUI/BackButton/Background");
    }

    // Runs frames until done, or fails after the given simulated seconds.
    public static void WaitFor(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 30 && !done(); i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(done(), "timed out");
    }

    // A new guest past the tutorial in the garage, the start-up popups let go.
    public static void EnterGarage(bool sameServer = false)
    {
        ToGarage(true, sameServer);
        ClosePopups();
        Assert.False(ScreenManager.Instance.PopupOpen);
    }

    // Lets the start-up popups go one by one, up to the given one, each through its own buttons as a player does: the
    // message of the day closed, the daily reward collected, the flash sale turned down (so it no longer keeps the
    // garage from going on to the map after a race), what the cars won online while the player was away collected.
    public static void ClosePopups(string until = null)
    {
        for (int i = 0; i < 10 && ScreenManager.Instance.PopupOpen && ScreenManager.Instance.GetActivePopup().name != until; i++)
        {
            switch (ScreenManager.Instance.GetActivePopup().name)
            {
                case "MotdPopupUI":
                    Run("tap MotdPopupUI/CloseButton");
                    break;
                case "DailyRewardUI":
                    Run("tap DailyRewardUI/ButtonOk");
                    Run("wait 3");
                    Run("tap DailyRewardUI/CollectPopup/Continue_btn");
                    Run("tap DailyRewardUI/ButtonOk");
                    break;
                case "OnlineRaceWhileAwayUI":
                    Run("tap OnlineRaceWhileAwayUI/ButtonCollect");
                    break;
                case "FlashSaleUI":
                    Run("tap FlashSaleUI/BotHolder/Cancel_btn");
                    Run("tap ConfirmationUI/ButtonCancel");
                    break;
                default:
                    Assert.Fail("no way to close " + ScreenManager.Instance.GetActivePopup().name);
                    break;
            }
            Run("wait 1");
        }
    }

    // Past the story's sixth race the race wars challenge comes by itself on the map and, with no other account on the
    // server, finds no opponent: its error is closed before the screen under it is touched.
    public static void CloseNoOpponentError()
    {
        Assert.Equal(EB.Localizer.GetString("ID_SPARX_ERROR_UNKNOWN"), Label("ErrorUI/LabelDesc"));
        Run("tap ErrorUI/ButtonOk");
    }

    // From the map on screen: the race icon, then Race, to the countdown.
    public static void PickOnMap(string icon)
    {
        Run("tap LOCATOR_MAP/Map/" + icon + "/MapIcon");
        Run("wait 2");
        Run("tap MapUI/RaceInfo/Race_btn");
        WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 20);
    }

    // Launches on GO and shifts at each prompt until the player's car has finished; each frame the player may also do
    // what each does.
    public static void Drive(Action each = null)
    {
        WaitFor(() => Label("HudUI/Countdown/Label") == "ID_UI_HUD_FEEDBACK_GO", 10);
        Run("tap HudUI/Launch_btn");
        UILabel prompt = Program.FindActive("HudUI/FeedbackSmall/Label").GetComponent<UILabel>();
        WaitFor(() =>
        {
            if (prompt.transform.localScale.x > 0f && prompt.text == "ID_UI_HUD_FEEDBACK_SHIFT_NOW")
            {
                Run("tap HudUI/Shifter");
            }
            each?.Invoke();
            return RaceManager.Instance.LocalPlayerController.RaceState == PlayerController.RACE_STATE.FINISHED;
        }, 90);
    }

    // Class 1's story races up to the given one marked won, as a test sets up the races whose types can't all be played.
    public static void MarkStoryWon(int last)
    {
        for (int i = 1; i <= last; i++)
        {
            Profile.Instance.AddRaceWon("e_story_0" + i);
        }
    }

    // The race's closing story popup stands over its results until the player has tapped through it.
    public static void TapThroughStory()
    {
        for (int i = 0; i < 10 && Program.FindActive("StoryPopupUI") != null; i++)
        {
            Run("tap StoryPopupUI");
            Run("wait 1");
        }
    }

    // On the class unlock's ChooseCarUI: the first reward car chosen and confirmed.
    public static void ChooseRewardCar()
    {
        Run("tap ChooseCarUI/Draggable Panel/Grid/MyCar_CarItem[1]");
        Run("wait 2");
        Run("tap ChooseCarUI/ButtonOk");
        Run("wait 3");
    }
}
