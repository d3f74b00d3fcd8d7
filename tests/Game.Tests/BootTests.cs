using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class BootTests
{
    // The Player's start: boot level, Setup's Start coroutine, Sparx login asks for the first login screen.
    [Fact]
    public void BootReachesTheFirstLoginScreenWithEveryManager()
    {
        EngineLoop.Reset();
        Server.Reset();
        Program.Start();
        for (int i = 0; i < 600 && !ScreenManager.Instance.IsPopupOpen("LoginTosUI"); i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(ScreenManager.Instance.IsPopupOpen("LoginTosUI"));
        Assert.False(ScreenManager.Instance.IsPopupOpen("DownloadingUI"));
        GameObject setup = GameObject.Find("Setup");
        foreach (Type manager in new[] { typeof(Profile), typeof(StatManager), typeof(UnlocksManager), typeof(CarStatsDisplayHelper),
            typeof(PhotoManager), typeof(MoviePlayer), typeof(TutorialManager), typeof(RaceManager), typeof(DailyRaceManager),
            typeof(AchievementManager), typeof(LocalNotificationManager), typeof(UserGuideManager), typeof(OnlineRaceManager),
            typeof(GameCenterChallengeManager), typeof(TournamentCarUseTracker), typeof(PremiumAccountManager), typeof(RaceWarsManager),
            typeof(CarTokenManager), typeof(ObjectivesManager), typeof(UndergroundSeriesManager), typeof(LeaderboardManager),
            typeof(DailyRewardManager), typeof(SaleManager), typeof(PopupSequenceManager), typeof(CarSwapper), typeof(TexturePoolManager),
            typeof(CurrencyManager), typeof(LoginListener), typeof(WalletListener), typeof(InventoryListener) })
        {
            Assert.True(setup.GetComponent(manager) != null, manager.Name);
        }
        Assert.True(RenderQualitySettings.Instance.IsInitialized());
    }
}
