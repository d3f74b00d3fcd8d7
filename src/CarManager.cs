/*
 * Keeps an in-memory list of the player's cars as CarRecord objects and keeps it in step with the
 * server API. Connect starts a refresh that replaces the whole list on success. Each purchase
 * posts a Hashtable and changes the matching record only after the server confirms. Upgrade and
 * prestige simulate the new quarter-mile time on a cloned recipe, so a failed call leaves the
 * record untouched. After a successful change the caller's callback runs first, then
 * Profile.RecipeChanged or a refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

// The player's cars as the server keeps them ({_id, name, recipe}; names without the
// "car_attribute_" prefix), and the purchases that change them. Hard currency is charged by the
// server; the wallet hears of the new balance from it.
public class CarManager : SubSystem
{
    public enum TrackType
    {
        DRAG,
        DRIFT,
    }

    public class CarRecord
    {
        /// <summary>
        /// Empty until the server assigns an id; SaveCar then fills it in from the response.
        /// </summary>
        public string carId = string.Empty;
        public CarDB.Recipe recipe;
        public float quartermile;
        // Another racer's car names its owner ("uid", "user"); the player's own cars leave them empty.
        public string ownerId = string.Empty;
        public string ownerName = string.Empty;

        public Hashtable ToHashtable()
        {
            // The name loses its catalogue prefix here and ReadCar adds it back, so both
            // directions use the server's bare names.
            return new Hashtable { { "_id", carId }, { "name", CarDB.TrimCarNamePrefix(recipe.Name) }, { "recipe", recipe.ToHashtable() }, { "uid", ownerId }, { "user", ownerName } };
        }
    }

    public static CarManager Instance { get; private set; }

    public List<CarRecord> OwnedCars { get; private set; }
    public CarRecord OnlinePlayerRecord { get; set; }

    public override void Initialize(Config config)
    {
        // Instance is set here, so static callers must wait until Initialize has run.
        Instance = this;
        OwnedCars = new List<CarRecord>();
    }

    public override void Connect()
    {
        // The refresh is started, not awaited, so Connected may be set before the car list
        // arrives.
        RefreshCars();
        State = SubSystemState.Connected;
    }

    public override void Disconnect(bool isLogout)
    {
        // Replaces the list rather than clearing it, so a reference taken earlier keeps the old
        // cars.
        OwnedCars = new List<CarRecord>();
    }

    public void UpdateTuningData()
    {
        foreach (CarRecord car in OwnedCars)
        {
            car.recipe.SanitizeRecipe();
        }
    }

    public CarRecord GetCar(string carId, int recipeHash)
    {
        // Both the id and the recipe hash must match; null when none do.
        return OwnedCars.Find(car => car.carId == carId && car.recipe.hash == recipeHash);
    }

    public List<CarRecord> GetCars(int recipeHash, CarClass.CAR_CLASS carClass)
    {
        return OwnedCars.FindAll(car => car.recipe.hash == recipeHash && car.recipe.CarClass == carClass);
    }

    public List<CarRecord> OwnedCarsInClass(CarClass.CAR_CLASS carClass)
    {
        return OwnedCars.FindAll(car => car.recipe.CarClass == carClass);
    }

    static void Send(string path, Hashtable data, EB.Action<Response> cb)
    {
        // Each table entry becomes one data field of the POST request.
        Request request = Hub.Instance.ApiEndPoint.Post(path);
        foreach (DictionaryEntry entry in data)
        {
            request.AddData((string)entry.Key, entry.Value);
        }
        Hub.Instance.ApiEndPoint.Service(request, cb);
    }

    // A car the server has no recipe for yet is a stock car.
    static CarRecord ReadCar(object data)
    {
        string name = CarDB.AddCarNamePrefix(EB.Dot.String("name", data, string.Empty));
        // Cars missing from the catalogue give null and are skipped by the caller instead of
        // failing the refresh.
        if (CarDB.GetCarMetaData(name) == null)
        {
            return null;
        }
        Hashtable recipe = EB.Dot.Object("recipe", data, null);
        CarRecord car = new CarRecord();
        car.carId = EB.Dot.String("_id", data, string.Empty);
        car.recipe = recipe != null ? new CarDB.Recipe(recipe) : CarDB.GetRecipe(name);
        car.quartermile = car.recipe.quartermile;
        return car;
    }

    public Coroutine RefreshCars()
    {
        return EB.Coroutines.Run(DoRefreshCars());
    }

    IEnumerator DoRefreshCars()
    {
        bool done = false;
        Send("/cars", new Hashtable(), response =>
        {
            // On failure the old list is kept; done is set either way, so the coroutine always
            // ends.
            if (response.sucessful)
            {
                List<CarRecord> cars = new List<CarRecord>();
                foreach (object data in EB.Dot.Array("cars", response.hashtable, new ArrayList()))
                {
                    CarRecord car = ReadCar(data);
                    if (car != null)
                    {
                        cars.Add(car);
                    }
                }
                // A new list replaces the old one, so records held from before the refresh are not
                // updated.
                OwnedCars = cars;
            }
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }

    // A new car (a record without an id) is listed once the callback has run, by a refresh.
    public void SaveCar(CarRecord car, EB.Action<bool> cb)
    {
        Send("/cars/save", new Hashtable { { "car", car.ToHashtable() } }, response =>
        {
            CarRecord owned = null;
            if (response.sucessful)
            {
                // A new car takes the id returned under car._id; a car with an id keeps it when
                // the response has none.
                car.carId = EB.Dot.String("car._id", response.hashtable, car.carId);
                owned = OwnedCars.Find(c => c.carId == car.carId);
                if (owned != null)
                {
                    owned.recipe = car.recipe;
                    owned.quartermile = car.quartermile;
                }
            }
            cb(response.sucessful);
            // Runs after the callback, so a newly saved car is not in OwnedCars when cb fires.
            if (response.sucessful && owned == null)
            {
                RefreshCars();
            }
        });
    }

    // The next level of a part, bought with hard currency.
    public void PartUpgrade(CarRecord car, int category, int upgradeIndex, int price, string description, int xp, EB.Action<bool> cb)
    {
        if (car == null)
        {
            cb(false);
            return;
        }
        // The server keeps the time the simulation gives the upgraded car.
        CarDB.Recipe upgraded = car.recipe.Clone();
        upgraded.SetUpgrade((CarDB.ENGINE_UPGRADE_CATEGORY)category, upgradeIndex);
        float quartermile = upgraded.SimulateQuarterMile();
        // Sends the recipe as it was before the change, together with the new category, level and
        // simulated time.
        Hashtable data = new Hashtable { { "carId", car.carId }, { "recipe", car.recipe.ToHashtable() }, { "category", category }, { "index", upgradeIndex }, { "price", price }, { "qm", quartermile } };
        Send("/cars/partUpgrade", data, response =>
        {
            if (response.sucessful)
            {
                car.recipe.SetUpgrade((CarDB.ENGINE_UPGRADE_CATEGORY)category, upgradeIndex);
                // Clears this part's delivery timer, so savingUpgrades does not raise the level
                // again when the old time passes.
                car.recipe._upgradeTimesList[category] = 0;
                car.recipe.quartermile = quartermile;
                // Local wallet bookkeeping happens only on success, because the server does the
                // charging.
                Profile.Instance.HardCurrencySpent(price, description, xp);
            }
            cb(response.sucessful);
            if (response.sucessful)
            {
                Profile.RecipeChanged(car.recipe);
            }
        });
    }

    // Moves the car up to another class as the prestige car named: its engine upgrades start
    // again from stock. Soft currency is the profile's, hard currency the server's.
    public void PrestigeCar(CarRecord car, string prestigeCar, int carClass, Profile.CURRENCY_TYPE payment, int price, int xp, EB.Action<bool> cb)
    {
        if (car == null)
        {
            cb(false);
        }
        else if (payment == Profile.CURRENCY_TYPE.SOFT)
        {
            EB.Coroutines.Run(Profile.Instance.DebitSoftCurrency(price, prestigeCar, xp, paid =>
            {
                if (paid)
                {
                    // The profile has already debited soft currency, so the server request carries
                    // a price of 0.
                    Prestige(car, prestigeCar, carClass, 0, cb);
                }
                else
                {
                    cb(false);
                }
            }));
        }
        else
        {
            // With hard currency the price goes to the server and is recorded locally only after
            // success.
            Prestige(car, prestigeCar, carClass, price, success =>
            {
                if (success)
                {
                    Profile.Instance.HardCurrencySpent(price, prestigeCar, xp);
                }
                cb(success);
            });
        }
    }

    void Prestige(CarRecord car, string prestigeCar, int carClass, int price, EB.Action<bool> cb)
    {
        CarDB.Recipe prestiged = car.recipe.Clone();
        prestiged.ResetAllEngineUpgrades();
        prestiged.PrestigeCar = prestigeCar;
        // Levels are reset before simulating, so the time is the prestige car's stock time.
        float quartermile = prestiged.SimulateQuarterMile();
        Hashtable data = new Hashtable { { "carId", car.carId }, { "recipe", car.recipe.ToHashtable() }, { "prestige", prestigeCar }, { "carClass", carClass }, { "price", price }, { "qm", quartermile } };
        Send("/cars/prestige", data, response =>
        {
            if (response.sucessful)
            {
                car.recipe.ResetAllEngineUpgrades();
                car.recipe.PrestigeCar = prestigeCar;
                // The new class comes from the argument and is set locally only after the server
                // accepts.
                car.recipe.CarClass = (CarClass.CAR_CLASS)carClass;
                car.recipe.quartermile = quartermile;
            }
            cb(response.sucessful);
            if (response.sucessful)
            {
                Profile.RecipeChanged(car.recipe);
            }
        });
    }

    // A visual upgrade bought with hard currency is an item of the account's inventory.
    public void VisualUpgrade(string item, int price, string visualUpgradeName, int xp, EB.Action<bool> cb)
    {
        // Buys one of the item, with the price sent as the cost.
        Send("/inventory/purchase", new Hashtable { { "items", new Hashtable { { item, 1 } } }, { "cost", price } }, response =>
        {
            if (response.sucessful)
            {
                Profile.Instance.HardCurrencySpent(price, visualUpgradeName, xp);
            }
            cb(response.sucessful);
        });
    }
}
