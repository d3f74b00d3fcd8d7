using System;
using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The garage's game services (leaderboards, achievements), challenges inbox, Facebook and camera buttons for a
// signed-in guest.
public class SocialTests
{
    // The inbox of a player with no challenges shows its no-challenges label. A second device's new player, whose
    // friend the first player is, is offered to challenge friends on the first upgrade; the challenge sent is in the
    // first player's inbox when that device plays again.
    [Fact]
    public void AChallengeSentFromAnotherAccountIsInTheInbox()
    {
        Play.EnterGarage();
        string first = Hub.Instance.LoginManager.LocalUserId.Value.ToString();
        Play.Run("tap GarageUI/Inbox_btn");
        Play.Run("frames 3");
        Assert.NotNull(Program.FindActive("GameCenterChallengeActiveChallengesUI/LabelNoChallenges"));
        Assert.Equal(0, Program.FindActive("GameCenterChallengeActiveChallengesUI/Grid").transform.childCount);
        Play.Run("tap GameCenterChallengeActiveChallengesUI/ButtonOK");
        Play.Run("frames 3");
        Assert.Null(Program.FindActive("GameCenterChallengeActiveChallengesUI"));

        Play.ToGarage(false, true, 10);
        foreach (string step in new[] { "GarageUI/Parts_btn/Background", "PerformanceUpgradeUI/FadePanels/Purchase/Free_btn" })
        {
            Play.Run("tap " + step);
            Play.Run("wait 3");
        }
        Play.Run("tap GameCenterChallengePopupUI/ButtonChallenge");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/Grid/GameCenterChallengeFriendItem(Clone)");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/ButtonChallenge");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("GameCenterChallengeSelectFriendsUI"));

        // The first device again, which remembers its player.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("sparx-user", first);
        Play.Reopen();
        Play.Run("tap GarageUI/Inbox_btn");
        Play.Run("frames 3");
        Assert.Null(Program.FindActive("GameCenterChallengeActiveChallengesUI/LabelNoChallenges"));
        const string Item = "GameCenterChallengeActiveChallengesUI/Grid/GameCenterChallengeChallengerItem(Clone)/";
        Assert.Equal("First upgrade", Play.Label(Item + "LabelTitle"));
        Assert.Equal(EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_SCORE_CHALLENGER_DESC", "Racer", EB.Localizer.GetString("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_ACHIEVEMENT")),
            Play.Shown(Item + "LabelDesc"));
    }

    // A level gained reports the level's score; the next time the garage opens, after a race, it offers to challenge
    // friends on that leaderboard, and the score challenge sent is in the friend's inbox.
    [Fact]
    public void ALevelGainedOffersAScoreChallengeThatTheFriendReceives()
    {
        Play.EnterGarage();
        string first = Hub.Instance.LoginManager.LocalUserId.Value.ToString();
        Play.ToGarage(true, true);
        Play.ClosePopups();
        Play.GainALevel();
        Assert.Null(Program.FindActive("GameCenterChallengePopupUI"));

        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_story_01");
        Play.Drive();
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 60);
        Play.Run("wait 3");
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 3");
        Play.Run("tap GameCenterChallengePopupUI/ButtonChallenge");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/Grid/GameCenterChallengeFriendItem(Clone)");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/ButtonChallenge");
        Play.Run("wait 1");

        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("sparx-user", first);
        Play.Reopen();
        Play.Run("tap GarageUI/Inbox_btn");
        Play.Run("frames 3");
        Assert.Equal(EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_SCORE_CHALLENGER_TITLE", EB.Localizer.FormatTimeHundredthsSeconds(2), "Player level"),
            Play.Label("GameCenterChallengeActiveChallengesUI/Grid/GameCenterChallengeChallengerItem(Clone)/LabelTitle"));
    }

    // The garage's game-services button opens the leaderboards, where the level gained is the player's score, and the
    // achievements, where the first part bought is achieved; the game service shows them in its own screens, which
    // the platform stand-in writes to the log.
    [Fact]
    public void LeaderboardsAndAchievementsOpenedFromTheGarageShowTheLevelAndTheFirstPart()
    {
        Play.EnterGarage();
        Play.GainALevel();
        Play.BuyEnginePart();
        Play.Run("wait 3");

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Play.Run("tap GarageUI/Gamecenter_btn/Background");
            Play.Run("wait 1");
            Play.Run("tap GarageUI/Gamecenter_options/Leaderboards_btn/Background");
            Play.Run("wait 1");
            Play.Run("tap GarageUI/Gamecenter_options/Achievements_btn/Background");
            Play.Run("wait 1");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Sparx: leaderboard Player level" + Environment.NewLine + "Sparx: 1. " + Hub.Instance.LoginManager.LocalUser.Name + " 2" + Environment.NewLine, log.ToString());
        Assert.Contains("Sparx: ACH_FIRST_UPGRADE achieved", log.ToString());
    }

    // Facebook signs the local player in and links the same account; the game signs in again and returns to the
    // garage. Then photo mode: the share composes the photo into the share screen; the post, its caption and image,
    // is kept by Facebook and the share screen closes.
    [Fact]
    public void FacebookConnectLinksTheAccountAndAPhotoIsPosted()
    {
        Play.EnterGarage();
        string id = Hub.Instance.LoginManager.LocalUserId.Value.ToString();
        int hard = Profile.Instance.HardCurrency;

        Play.Run("tap GarageUI/Facebook_btn");
        Play.WaitFor(() => Hub.Instance.FacebookManager.IsLoggedIn && ScreenManager.Instance.IsScreenOpen("GarageUI"), 30);
        Play.Run("wait 2");
        Assert.NotEqual(string.Empty, Hub.Instance.LoginManager.LocalUser.FacebookId);
        Assert.Equal(id, Hub.Instance.LoginManager.LocalUserId.Value.ToString());
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Null(Program.FindActive("BlockingOperationUI"));

        Play.Run("tap GarageUI/Camera_btn");
        Play.Run("frames 3");
        Play.Run("tap CameraUI/ButtonShare");
        Play.Run("wait 1");
        Assert.NotNull(Program.FindActive("PhotoShareUI/Texture").GetComponent<UITexture>().mainTexture);
        Directory.CreateDirectory("Facebook/me/photos");
        string posted = "Facebook/me/photos/" + (Directory.GetFiles("Facebook/me/photos", "*.txt").Length + 1);
        Play.Run("type PhotoShareUI/Input my car");
        Play.Run("tap PhotoShareUI/ButtonShare");
        Play.Run("frames 3");
        Assert.False(ScreenManager.Instance.IsScreenOpen("PhotoShareUI"));
        Assert.Null(Program.FindActive("ErrorUI"));
        Assert.Equal("my car", File.ReadAllText(posted + ".txt"));
        Assert.True(File.Exists(posted + ".png"));
    }
}
