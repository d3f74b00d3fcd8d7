/*
 * Handles the buttons of a demo menu that reset the player, unlock content, or jump straight into
 * a chosen race type. Most handlers check ignoreInput, which OnTutorialOn sets after it wipes
 * local data and starts a logout and login. OnLoggedIn then loads the main scene. The race
 * handlers store the chosen race type, and for heists a heist number, in DebugSettings before the
 * main scene loads.
 */
using UnityEngine;
using EB;
using System.IO;

public class DemoUI : MonoBehaviour
{
    /// <summary>
    /// Set only by OnTutorialOn, so presses after a reset has started are ignored while the new
    /// login is in progress.
    /// </summary>
    bool ignoreInput = false;
    
    public void OnTutorialOn()
    {
        if(!ignoreInput)
        {            
            // Deletes player prefs and every cached "CarThumb_*" file in persistent storage, then
            // creates a new device identifier before logging out and back in as a fresh player.
            DebugMenu.DeletePlayerPrefs();
            // Remove cached car thumbnails
            string[] paths = Directory.GetFiles(Application.persistentDataPath, "CarThumb_*");
            foreach(var path in paths) {
                EB.Debug.Log("Deleting " + path);
                File.Delete(path);
            }
            
            
            DebugSettings.SkipTutorials = false;
            EB.Sparx.Device.NewUniqueIdentifier();
            PlayerPrefs.Save();
            
            Setup.Instance.Logout();
            Setup.Instance.Login(false);
            
            ignoreInput = true;
        }
    }
    
    void OnLoggedIn()
    {
        Setup.Instance.LoadMainScene();
        ScreenManager.Instance.ClosePopup();
    }
    
    public void OnTutorialOff()
    {
        if(!ignoreInput)
        {
            Profile.Instance.LastCompletedTutorialId = 17;
            Setup.Instance.LoadMainScene();
            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnUnlockAll()
    {
        if(!ignoreInput)
        {
            // Unlocks every car by name and then everything else, and marks the five story races
            // as won. It credits 50000 through the wallet and 1000000 soft currency, then saves
            // the profile.
            var cars = CarDB.GetCars();
            foreach (var car in cars)
            {
                UnlocksManager.Instance.Unlock(car.name);
            }
            UnlocksManager.UnlockAll();

            Profile.Instance.AddRaceWon("e_story_09");
            Profile.Instance.AddRaceWon("d_story_09");
            Profile.Instance.AddRaceWon("c_story_09");
            Profile.Instance.AddRaceWon("b_story_09");
            Profile.Instance.AddRaceWon("a_story_09");
            EB.Sparx.Hub.Instance.WalletManager.Credit(50000, "debug");
            Profile.Instance.AddSoftCurrency(1000000);
            Profile.Instance.Save();

            Profile.Instance.LastCompletedTutorialId = 17;

            // With no owned cars, a stock car record is created with its quarter-mile value from
            // the stock engine upgrade data. The branch saves it and makes it active, but does not
            // load the main scene or close the popup.
            if (CarManager.Instance.OwnedCars.Count == 0)
            {
                var car = new CarManager.CarRecord();
                var recipe = CarDB.GetRecipe("car_attribute_honda_civic_euro2012");
                recipe.quartermile = EngineUpgradeDB.GetEngineUpgradeMetaData("car_attribute_honda_civic_euro2012", CarEngineUpgrade.StockEngineUpgradeIndexString).quarterMile;
                car.recipe = recipe;
                CarManager.Instance.SaveCar(car, SafeAction.Wrap(this, (bool success) =>
                {
                    Profile.Instance.SetActiveRecipe(recipe.hash, car.carId);
                }));
                Profile.Instance.CurrentRaceId = "e_drag_ladder_01";
            }
            else
            {
                Setup.Instance.LoadMainScene();
                ScreenManager.Instance.ClosePopup();
            }

        }
    }

    public void OnRecipeChange(CarDB.Recipe recipe)
    {
        Setup.Instance.LoadMainScene();
        ScreenManager.Instance.ClosePopup();
    }

    public void OnDrag()
    {
        if (!ignoreInput)
        {
            StartRace(RaceDB.RACE_TYPE.DRAG);

            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnDrift()
    {
        if (!ignoreInput)
        {
            StartRace(RaceDB.RACE_TYPE.DRIFT);
            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnHeist1()
    {
        if (!ignoreInput)
        {
            DebugSettings.DemoHeistId = 1;
            StartRace(RaceDB.RACE_TYPE.HEIST);
            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnHeist2()
    {
        if (!ignoreInput)
        {
            DebugSettings.DemoHeistId = 2;
            StartRace(RaceDB.RACE_TYPE.HEIST);
            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnHeist3()
    {
        if (!ignoreInput)
        {
            DebugSettings.DemoHeistId = 3;
            StartRace(RaceDB.RACE_TYPE.HEIST);
            ScreenManager.Instance.ClosePopup();
        }
    }

    public void OnExit()
    {
        ScreenManager.Instance.ClosePopup();
    }

    /// <summary>
    /// Stores the race type as an int for the main scene to read, and marks the intro as done so
    /// loading the main scene goes straight to the race.
    /// </summary>
    void StartRace(RaceDB.RACE_TYPE raceType)
    {
        if(!ignoreInput)
        {
            DebugSettings.DemoRaceType = (int)raceType;
            Setup.Instance.introDone = true;
            Setup.Instance.LoadMainScene();            
        }
    }

}
