/*
 * Replaces the player's car in the scene with one built from a recipe. SwapCar first uses
 * InitializePlayerCar to find the locator object and the car currently under it. It then destroys
 * that car, spawns the recipe's prefab at the locator's pose and turns off the new car's scripts
 * and blur renderers. Finally it hands the car to CarCreator and the engine components for garage
 * visuals and upgrades. Instance is set in Awake, so callers reach the swapper through it after
 * that.
 */
using UnityEngine;

public class CarSwapper : MonoBehaviour
{
	private GameObject _playerCarLocator;
	private GameObject _playerCar;
	private CarCreator _carCreator;
	
	public static CarSwapper Instance {get; private set;}
	
	private void Awake()
	{
		// Each Awake overwrites Instance, so a later swapper replaces an earlier one as the shared
		// reference.
		Instance = this;
	}

	public void SwapCar(CarDB.Recipe recipe, bool waitOneFrame = false)
	{
		// The locator and current car are looked up again on every call, so the car destroyed
		// below is whichever one sits under the locator now.
		InitializePlayerCar();
		
		if (_playerCarLocator == null)
		{
			EB.Debug.LogError("car locator is null");
			return;
		}
		
		Object carPrefab = EB.Assets.Load(recipe.PrefabPath);
		Destroy(_playerCar);
		// Using the locator's position, rotation and parent lets the next InitializePlayerCar find
		// this new car as the locator's child.
		_playerCar = (GameObject)Instantiate(carPrefab, _playerCarLocator.transform.position, _playerCarLocator.transform.rotation);
		_playerCar.transform.parent = _playerCarLocator.transform;
		
		EB.Debug.LogWarning("Instantiating new car " + _playerCar.name);
		
		// disable everything
		foreach (MonoBehaviour component in _playerCar.GetComponents<MonoBehaviour>())
		{
			component.enabled = false;
		}
		foreach (MonoBehaviour component in _playerCar.GetComponentsInChildren<MonoBehaviour>())
		{
			component.enabled = false;
		}
		
		// Only renderers whose name contains "blur" are hidden; all other renderers stay visible.
		foreach (Renderer r in _playerCar.GetComponentsInChildren<Renderer>())
		{
			if (r.name.Contains("blur"))
			{
				r.enabled = false;
			}
		}
		
		_carCreator = _playerCar.GetComponent<CarCreator>();
		_carCreator.BuildVisualUpgrade(recipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, waitOneFrame);
		_playerCar.GetComponent<CarEngine>().TurnFrontWheels(Tuning.Instance.GarageFrontWheelAngle);

		// A recipe with a prestige car loads the prestige upgrade. Without one, objects tagged
		// "Prestige" are removed and the regular engine upgrades are applied.
		if (!string.IsNullOrEmpty(recipe.PrestigeCar))
		{
			_playerCar.GetComponent<CarEngineUpgrade>().LoadPrestigeUpgrade(recipe);
		}
		else
		{
			GameObject[] prestigeObjects = GameObject.FindGameObjectsWithTag("Prestige");
			foreach (GameObject prestigeObject in prestigeObjects)
			{
				Destroy(prestigeObject);
			}
			_playerCar.GetComponent<CarEngine>().SetupEngineUpgrades(recipe,true);//Paint in prestige doesnt get destroyed
		}
		
		LightProbeAnchor.Instance.UpdateLightProbes(_playerCar);
		Destroy(GameObject.Find("Headlight")); // HACK!
	}

	private void InitializePlayerCar()
	{
		_playerCarLocator = GameObject.Find("LOCATOR_PLAYER");
		if (_playerCarLocator == null)
		{
			return;
		}
		_playerCar = _playerCarLocator.GetComponentInChildren<CarEngine>().gameObject;
		
		_carCreator = _playerCar.GetComponent<CarCreator>();
	}
}
