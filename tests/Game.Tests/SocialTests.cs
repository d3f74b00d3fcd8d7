using System;
using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J42-J45: the garage's game-service, challenges, Facebook and camera buttons for a signed-in guest.
public class SocialTests
{
    static void Tap(string path)
    {
        UICamera.Tap(Program.FindActive(path));
        EngineLoop.RunFrames(3);
    }

    // A new guest, through the terms, the splash and the name prompt into the garage.
    static void EnterGarage()
    {
        Play.ToGarage();
        Assert.True(ScreenManager.Instance.IsScreenOpen("GarageUI"));
    }

    // The inbox of a player with no challenges shows its no-challenges label. A second device's new player, whose
    // friend the first player is, is offered to challenge friends on the first upgrade; the challenge sent is in the
    // first player's inbox when that device plays again.
    [Fact]
    public void AChallengeSentFromAnotherAccountIsInTheInbox()
    {
        EnterGarage();
        string first = Hub.Instance.LoginManager.LocalUserId.Value.ToString();
        Tap("GarageUI/Inbox_btn");
        Assert.NotNull(Program.FindActive("GameCenterChallengeActiveChallengesUI/LabelNoChallenges"));
        Assert.Equal(0, Program.FindActive("GameCenterChallengeActiveChallengesUI/Grid").transform.childCount);
        Tap("GameCenterChallengeActiveChallengesUI/ButtonOK/Background");
        Assert.False(ScreenManager.Instance.IsPopupOpen("GameCenterChallengeActiveChallengesUI"));

        Play.ToGarage(false, true, 10);
        foreach (string step in new[] { "GarageUI/Parts_btn/Background", "PerformanceUpgradeUI/FadePanels/Purchase/Free_btn" })
        {
            Play.Run("tap " + step);
            Play.Run("wait 3");
        }
        Play.Run("tap GameCenterChallengePopupUI/ButtonChallenge/Background");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/Grid/GameCenterChallengeFriendItem(Clone)");
        Play.Run("tap GameCenterChallengeSelectFriendsUI/ButtonChallenge/Background");
        Play.Run("wait 1");
        Assert.False(ScreenManager.Instance.IsPopupOpen("GameCenterChallengeSelectFriendsUI"));

        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetString("sparx-user", first);
        EngineLoop.LoadLevel("boot");
        Play.Run("wait 3");
        Play.Run("tap SplashUI/Continue_btn");
        Play.Run("wait 3");
        Tap("GarageUI/Inbox_btn");
        Assert.Null(Program.FindActive("GameCenterChallengeActiveChallengesUI/LabelNoChallenges"));
        Assert.Equal("First upgrade", Program.FindActive("GameCenterChallengeActiveChallengesUI/Grid/GameCenterChallengeChallengerItem(Clone)/LabelTitle").GetComponent<UILabel>().text);
        Assert.Equal(EB.Localizer.Format("ID_UI_GAMECENTERCHALLENGE_SCORE_CHALLENGER_DESC", "Racer", EB.Localizer.GetString("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_ACHIEVEMENT")),
            Program.FindActive("GameCenterChallengeActiveChallengesUI/Grid/GameCenterChallengeChallengerItem(Clone)/LabelDesc").GetComponent<UILabel>().processedText);
    }

    // Facebook signs the local player in and links the same account; the game signs in again and returns to the garage.
    [Fact]
    public void FacebookConnectLinksTheAccount()
    {
        EnterGarage();
        string id = Hub.Instance.LoginManager.LocalUserId.Value.ToString();
        int hard = Profile.Instance.HardCurrency;

        Tap("GarageUI/Facebook_btn");
        Play.Until(() => Hub.Instance.FacebookManager.IsLoggedIn && ScreenManager.Instance.IsScreenOpen("GarageUI"));
        EngineLoop.RunSeconds(2);

        Assert.NotEqual(string.Empty, Hub.Instance.LoginManager.LocalUser.FacebookId);
        Assert.Equal(id, Hub.Instance.LoginManager.LocalUserId.Value.ToString());
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Null(Program.FindActive("BlockingOperationUI"));
    }

    // Photo mode after Facebook connect: the share composes the photo into the share screen; the post answers
    // as a Facebook without network does, with the game's Facebook error.
    [Fact]
    public void PhotoShareShowsTheFacebookError()
    {
        EnterGarage();
        Tap("GarageUI/Facebook_btn");
        Play.Until(() => Hub.Instance.FacebookManager.IsLoggedIn && ScreenManager.Instance.IsScreenOpen("GarageUI"));
        EngineLoop.RunSeconds(2);

        Tap("GarageUI/Camera_btn");
        Tap("CameraUI/ButtonShare");
        Play.Until(() => ScreenManager.Instance.IsScreenOpen("PhotoShareUI"));
        Assert.NotNull(Program.FindActive("PhotoShareUI/Texture").GetComponent<UITexture>().mainTexture);

        Assert.True(Program.Run("type PhotoShareUI/Input my car", TextWriter.Null));
        Tap("PhotoShareUI/ButtonShare");
        Assert.Contains(EB.Localizer.GetString("ID_SPARX_ERROR_FACEBOOK"), Program.DescribeScreen());
        Assert.True(ScreenManager.Instance.IsScreenOpen("PhotoShareUI"));
    }
}
