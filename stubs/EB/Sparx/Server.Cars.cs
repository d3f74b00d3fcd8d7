// Stand-in for the EB.Sparx client/game server: the handlers for a car's part upgrades and prestige.
using System;
using System.Collections;

namespace EB.Sparx
{
    public static partial class Server
    {
        // The car's stored recipe, or the one the game sends for a car the server has none for yet.
        private static Hashtable CarRecipe(ServerAccount account, Hashtable data, out ServerCar car)
        {
            string id = Str(data, "carId");
            car = Need(account).Cars.Find(c => c.Id == id);
            if (car == null)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            return car.Recipe != null ? (Hashtable)EB.JSON.Parse(car.Recipe) : EB.Dot.Object("recipe", data, new Hashtable());
        }

        // Installs the next level of one part ("eu": a level per category, -1 stock) for hard currency;
        // the game sends the car's new quarter-mile time ("qm").
        private static object PartUpgrade(Hashtable data, ServerAccount account)
        {
            ServerCar car;
            Hashtable recipe = CarRecipe(account, data, out car);
            ArrayList levels = EB.Dot.Array("eu", recipe, new ArrayList());
            int category = Int(data, "category");
            int index = Int(data, "index");
            if (category < 0 || category >= levels.Count || index != Convert.ToInt32(levels[category]) + 1)
            {
                throw new ServerError("ID_SPARX_ERROR_UNKNOWN");
            }
            Spend(account, Int(data, "price"));
            levels[category] = index;
            ArrayList times = EB.Dot.Array("ut", recipe, new ArrayList());
            if (category < times.Count)
            {
                times[category] = 0;
            }
            recipe["eu"] = levels;
            recipe["ut"] = times;
            recipe["qm"] = data["qm"];
            car.Recipe = EB.JSON.Stringify(recipe);
            return new Hashtable { { "car", CarTable(car) } };
        }

        // Moves the car to another class ("c") as its prestige car ("p"), every part back to stock, at
        // the quarter-mile time the game sends ("qm").
        private static object PrestigeCar(Hashtable data, ServerAccount account)
        {
            ServerCar car;
            Hashtable recipe = CarRecipe(account, data, out car);
            Spend(account, Int(data, "price"));
            ArrayList levels = EB.Dot.Array("eu", recipe, new ArrayList());
            ArrayList times = EB.Dot.Array("ut", recipe, new ArrayList());
            for (int i = 0; i < levels.Count; i++)
            {
                levels[i] = -1;
            }
            for (int i = 0; i < times.Count; i++)
            {
                times[i] = 0;
            }
            recipe["eu"] = levels;
            recipe["ut"] = times;
            recipe["p"] = Str(data, "prestige");
            recipe["c"] = Int(data, "carClass");
            recipe["qm"] = data["qm"];
            car.Recipe = EB.JSON.Stringify(recipe);
            return new Hashtable { { "car", CarTable(car) } };
        }
    }
}
