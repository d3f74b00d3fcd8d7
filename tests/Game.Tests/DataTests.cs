using System;
using System.Collections;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class DataTests
{
    class Listener : EB.Sparx.LoginListener, EB.Sparx.InventoryListener
    {
        public bool LoggedIn;
        public void ShowLoginScreen(LoginScreenFlags flags, Hashtable data, string error) { }
        public void CloseLoginScreen() { }
        public void EnableInput(bool enabled) { }
        public void OnLoggedIn() { LoggedIn = true; }
        public void OnLoginFailed(string error, bool silent, bool fatal) { }
        public void OnDisconnected(string error) { }
        public void OnOfflineDataLoaded() { }
        public void OnNewVersionRequired(string storeUrl) { }
        public void OnInventorySynced(int requestId) { }
        public void OnInventoryItemsAdded(int requestId, Hashtable items) { }
        public void OnInventoryPurchaseFailed(int requestId) { }
    }

    static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(done());
    }

    [Fact]
    public void DatabasesLoadTheShippedData()
    {
        CarDB.Initialize();
        EngineUpgradeDB.Initialize();
        RaceDB.Initialize("racedb");

        RaceDB.RaceData race = RaceDB.GetRaceDB("e_story_01");
        Assert.Equal(500, race.softReward);
        Assert.Equal(100, race.xpReward);
        Assert.Equal(RaceDB.RACE_MODE.STORY, race.raceMode);

        CarDB.Recipe recipe = CarDB.GetRecipeForQuarterMile("car_attribute_bmw_m3_e30", 14.5f, 14.4f, 14.6f, -1);
        Assert.Equal(CarClass.CAR_CLASS.ONE, recipe.CarClass);
        Assert.Equal(1, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.Equal(1, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION));
        Assert.Equal(14.5f, recipe.quartermile);
    }

    [Fact]
    public void ProfileLevelFollowsXpThroughTuningTable()
    {
        EngineLoop.Reset();
        UnityEngine.Object.Instantiate(Resources.Load("Tuning"));
        Profile profile = new GameObject("Setup").AddComponent<Profile>();

        profile.AddXP(2500);

        Assert.Equal(3, profile.Level);
        Assert.Equal(2, profile.NumOfLevelUpPopups);
    }

    [Fact]
    public void PartUpgradeChargesTheWalletAndIsRefusedWithoutCurrency()
    {
        EngineLoop.Reset();
        Server.Reset();
        CarDB.Initialize();
        UnityEngine.Object.Instantiate(Resources.Load("Tuning"));
        GameObject setup = new GameObject("Setup");
        Listener listener = new Listener();
        Config config = new Config { ApiEndpoint = "local" };
        config.GameComponents.Add(typeof(CarManager));
        config.LoginConfig.Listener = listener;
        config.InventoryConfig.Listener = listener;
        config.WalletConfig.Listener = setup.AddComponent<WalletListener>();
        Hub.Create(config);
        setup.AddComponent<Profile>();
        Hub.Instance.LoginManager.LoginGuest();
        RunUntil(() => listener.LoggedIn);
        int balance = Hub.Instance.WalletManager.Balance;

        bool saved = false;
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe("car_attribute_bmw_m3_e30") }, ok => saved = ok);
        RunUntil(() => saved && CarManager.Instance.OwnedCars.Count == 1);
        CarManager.CarRecord car = CarManager.Instance.OwnedCars[0];

        bool? bought = null;
        CarManager.Instance.PartUpgrade(car, (int)CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE, 0, 10, "engine_1", 5, ok => bought = ok);
        RunUntil(() => bought.HasValue);
        Assert.True(bought.Value);
        Assert.Equal(0, car.recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.Equal(balance - 10, Hub.Instance.WalletManager.Balance);

        bought = null;
        CarManager.Instance.PartUpgrade(car, (int)CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE, 1, balance, "engine_2", 5, ok => bought = ok);
        RunUntil(() => bought.HasValue);
        Assert.False(bought.Value);
        Assert.Equal(0, car.recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.Equal(balance - 10, Hub.Instance.WalletManager.Balance);
    }
}
