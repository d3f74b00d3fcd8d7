using UnityEngine;
using Xunit;

public class CarTests
{
    const string Car = "car_attribute_bmw_m3_e30";

    [Fact]
    public void QuarterMileIsFiniteAndFasterWithAnEngineUpgrade()
    {
        EngineLoop.Reset();
        float eBrake;
        float stock = EngineUpgradeDB.SimulateQuarterMileForEngineUpgradeString(new CarDB.Recipe(Car, CarClass.CAR_CLASS.ONE), CarEngineUpgrade.StockEngineUpgradeIndexString, 0.01f, out eBrake);
        float upgraded = EngineUpgradeDB.SimulateQuarterMileForEngineUpgradeString(new CarDB.Recipe(Car, CarClass.CAR_CLASS.ONE), "4,-1,-1,-1,-1,-1,-1,-1,-1", 0.01f, out eBrake);

        Assert.True(stock > 0f && float.IsFinite(stock), "stock " + stock);
        Assert.True(upgraded < stock, upgraded + " vs " + stock);
    }

    [Fact]
    public void LaunchIsGradedFromTheCountdownTimeLeft()
    {
        EngineLoop.Reset();
        Object.Instantiate(Resources.Load("Tuning"));
        LaunchController perfect = SpawnCar();
        LaunchController early = SpawnCar();
        EngineLoop.Frame();
        perfect.CountdownStarted = early.CountdownStarted = true;

        Assert.True(perfect.Launch(0.2f));
        Assert.True(early.Launch(1.5f));
        Assert.False(perfect.Launch(0.2f));
        Assert.Equal(PlayerController.START_SHIFT_QUALITY.PERFECT, perfect.GetComponent<PlayerController>().StartShiftQuality);
        Assert.Equal(PlayerController.START_SHIFT_QUALITY.EARLY, early.GetComponent<PlayerController>().StartShiftQuality);
        Assert.Equal(1, perfect.GetComponent<CarEngine>().Gear);
    }

    [Fact]
    public void ShiftAtPerfectShiftRPMBeatsALateOne()
    {
        EngineLoop.Reset();
        CarEngine perfect = StartCar();
        CarEngine late = StartCar();
        while (perfect.RPM < 0.98f * perfect.PerfectShiftRPM)
        {
            Step(perfect, late);
        }
        float perfectRPM = perfect.RPM;
        perfect.ShiftUp();
        for (int i = 0; i < 50; i++)
        {
            Step(perfect, late);
        }
        float lateRPM = late.RPM;
        late.ShiftUp();
        for (int i = 0; i < 200; i++)
        {
            Step(perfect, late);
        }

        Assert.True(perfect.CarTorque.IsPerfectShift(perfectRPM, 1));
        Assert.False(late.CarTorque.IsPerfectShift(lateRPM, 1));
        Assert.True(perfect.transform.position.z > late.transform.position.z);
    }

    static LaunchController SpawnCar()
    {
        GameObject car = (GameObject)Object.Instantiate(Resources.Load(CarDB.GetPrefabPath(Car)));
        car.transform.parent = new GameObject("LOCATOR_PLAYER").transform;
        return car.AddComponent<LaunchController>();
    }

    static CarEngine StartCar()
    {
        CarEngine engine = ((GameObject)Object.Instantiate(Resources.Load(CarDB.GetPrefabPath(Car)))).GetComponent<CarEngine>();
        engine.ToggleEngineOn(true);
        engine.StartRace(2f, engine.PerfectShiftRPM);
        engine.ShiftUp();
        return engine;
    }

    static void Step(params CarEngine[] engines)
    {
        foreach (CarEngine engine in engines)
        {
            engine.UpdateEngine(0.01f);
        }
    }
}
