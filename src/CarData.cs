/*
 * A Unity component holding one car's shop prices, display name, tier, engine sound type, unlock
 * and visibility flags, and prestige upgrade names.
 */
using UnityEngine;

public class CarData : MonoBehaviour
{
	#region Public: Member Variables
	
	public enum Tier
	{
		Used,
		Standard,
		Furious
	}
	
	public enum EngineSoundType
	{
		Import,
		Muscle
	}
	
	public int SoftCost;
	public int SoftCostSale;
	public int HardCost;
	public int HardCostSale;
	public string FriendlyName;
	public string NonCustomizableVUpgradeHashes = string.Empty;
	public EngineSoundType EngineType;
	/// <summary>
	/// New components start at the Standard tier.
	/// </summary>
	public Tier ClassTier = Tier.Standard;
	public string logoSpriteName;
	public bool IsHero = false;
	public bool IsLegendary = false;
	public bool IsDefault;
	public bool IsUnlockedByDefault;
	public bool IsHidden;
	public bool ShowHeroFlag;
	public CarDB.VISUAL_UPGRADE_CATEGORY[] NonCustomizableVUpgrades;
	
	public string UnlockName;
	
	public string UnlockPrereq;
	
	public int SortPriority;

	/// <summary>
	/// Sized to the number of CarClass.CAR_CLASS values, giving one name slot per car class; every
	/// slot starts null until assigned.
	/// </summary>
	public string[] PrestigeUpgradeCarNames = new string[System.Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public bool IsPrestige = false;
	
	#endregion//Public
}
