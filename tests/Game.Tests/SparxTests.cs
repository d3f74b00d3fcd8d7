// Issue 5: the game's wallet and inventory listeners and a car purchase, against the game server's stand-in.
using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class SparxTests
{
    // Boots the game as a new player who accepts the terms (LoginTosUI) and plays as a guest: 25 gold to start.
    static void Boot()
    {
        EngineLoop.Reset();
        Server.Reset();
        EngineLoop.LoadLevel("boot");
        Play.Until(() => Program.FindActive("LoginTosUI/Button_Accept/Background") != null);
        Program.Run("wait 1", Console.Out);
        Program.Run("tap LoginTosUI/Button_Accept/Background", Console.Out);
        Play.Until(() => Hub.Instance.State == HubState.READY && CarTokenManager.Instance.GotTokenInfo);
    }

    [Fact]
    public void WalletListenerDebitsOnlyWhatTheWalletHolds()
    {
        Boot();
        bool? paid = null;
        WalletListener.Instance.Debit(30, "test", 0, ok => paid = ok);
        Play.Until(() => paid.HasValue);
        Assert.False(paid.Value);
        paid = null;
        WalletListener.Instance.Debit(20, "test", 0, ok => paid = ok);
        Play.Until(() => paid.HasValue);
        Assert.True(paid.Value);
        Assert.Equal(5, Profile.Instance.HardCurrency);
    }

    [Fact]
    public void InventoryListenerTurnsGrantedCoinsIntoSoftCurrency()
    {
        Boot();
        int soft = Profile.Instance.SoftCurrency;
        Hub.Instance.InventoryManager.AddItem("coins", 250);
        Hub.Instance.InventoryManager.Async("sync", null);
        Play.Until(() => Profile.Instance.SoftCurrency == soft + 250 && Hub.Instance.InventoryManager.GetCount("coins") == 0);
    }

    [Fact]
    public void CarBoughtWithTokensIsRefusedWithoutThemAndGrantedWithThem()
    {
        Boot();
        string error = null, carId = null;
        CarTokenManager.Instance.BuyCar("car_attribute_bmw_m3_e30", (e, id) => { error = e; carId = id; });
        Play.Until(() => error != null || carId != null);
        Assert.Null(carId);
        Hub.Instance.InventoryManager.AddItem("ct", 15);
        error = null;
        CarTokenManager.Instance.BuyCar("car_attribute_bmw_m3_e30", (e, id) => { error = e; carId = id; });
        Play.Until(() => error != null || carId != null);
        Assert.NotNull(carId);
        CarManager.Instance.RefreshCars();
        Play.Until(() => CarManager.Instance.OwnedCars.Exists(car => car.carId == carId));
        Assert.Equal(0, Hub.Instance.InventoryManager.GetCount("ct"));
    }
}
