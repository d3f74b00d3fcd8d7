using UnityEngine;

public class Economy : MonoBehaviour 
{
	private static int _baseStartBonusCash_Perfect	= 25;
	private static int _baseStartBonusCash_Great	= 10;
	private static int _baseShiftBonusCash_Perfect   = 10;
	private static int _baseShiftBonusCash_Great	= 5;
	private static int _baseDriftBonusCash_Perfect   = 10;
	private static int _baseDriftBonusCash_Great	= 5;
	
	private static float _xpForSoftCurrencySpentMultiplier = 0.02f;
	private static float _xpForHardCurrencySpentMultiplier = 0.02f;
	private static float _softToHardConversionMultiplier = 0.02f;
	
	public static int GetStartBonusCashPerfect()
	{
		// Base bonus times a per-class multiplier indexed by the player car's class, truncated
		// toward zero; e.g. 25 × 1.5 gives 37.
		return (int)(Tuning.Instance.StartBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]); 
	}

	public static int GetStartBonusCashGreat()
	{
		return (int)(Tuning.Instance.StartBonusGreat * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]); 
	}
	
	public static int GetShiftBonusCashPerfect()
	{
		return (int)(Tuning.Instance.ShiftBonusPerfect * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]); 
	}
	
	public static int GetShiftBonusCashGreat()
	{
		return (int)(Tuning.Instance.ShiftBonusGreat * Tuning.Instance.SkillBonusCarClassMultiplier[(int)RaceManager.Instance.PlayerCarRecipe.CarClass]); 
	}
	
	/// <summary>
	/// Drift bonuses take no class multiplier, unlike start and shift bonuses.
	/// </summary>
	public static int GetDriftBonusCashPerfect()
	{
		return Tuning.Instance.DriftBonusPerfect; 
	}
	
	public static int GetDriftBonusCashGreat()
	{
		return Tuning.Instance.DriftBonusGreat;
	}
	
	public static float GetXPForSoftCurrencySpentMultiplier()
	{
		return Tuning.Instance.XpForSoftCurrencyMultiplier;
	}

	public static float GetXPForHardCurrencySpentMultiplier()
	{
		return Tuning.Instance.XpForHardCurrencyMultiplier;
	}
	
	/// <summary>
	/// Hard to soft is quadratic: hard² ÷ conversion; e.g. 10 hard at 0.02 gives 5000 soft.
	/// </summary>
	public static int ConvertHardToSoft(int hardAmount)
	{
		float softToHard = Mathf.Pow(hardAmount, 2.0f);
		softToHard /= Tuning.Instance.SoftToHardCurrencyConversion;
		return Mathf.RoundToInt(softToHard);
	}
	
	/// <summary>
	/// Inverse of ConvertHardToSoft: sqrt(soft × conversion); e.g. 5000 at 0.02 gives 10. Rounding
	/// means round trips may drift by one.
	/// </summary>
	public static int ConvertSoftToHard(int softAmount)
	{
		float hardToSoft = softAmount * Tuning.Instance.SoftToHardCurrencyConversion;
		hardToSoft = Mathf.Sqrt(hardToSoft);
		return Mathf.RoundToInt(hardToSoft);
	}
	
	/// <summary>
	/// Zero or negative spend gives no XP.
	/// </summary>
	public static int CalculateXPForSoftSpent(int value, bool applyMemberDiscount = true)
	{
		if(value > 0)
		{
			float softTotalAmount = value * GetXPForSoftCurrencySpentMultiplier();
			
			// if we need to apply the member discount (% XP bonus) re-calculate the XP based on that discount
			if(applyMemberDiscount
			&& PremiumAccountManager.Instance.IsMember())
			{
				// A bonus of 0.1 multiplies XP by 1.1.
				float partialMathForDiscount = 1f + Tuning.Instance.PremiumAccountXpBonus;
				softTotalAmount *= partialMathForDiscount;
			}
			
			// make sure we clear any decimals from the value
			int returnValue = (int)(Mathf.RoundToInt(softTotalAmount));
			return returnValue;
		}
		
		return 0;
	}
	
	public static int CalculateXPForHardSpent(int value, bool applyMemberDiscount = true)
	{
		if(value > 0)
		{
			// calculate the soft currency amount for the given hard amount
			int softAmount = ConvertHardToSoft(value);
			
			// convert that to xp
			float softTotalAmount = softAmount * GetXPForHardCurrencySpentMultiplier();
			
			// if we need to apply the member discount (% XP bonus) re-calculate the XP based on that discount
			if(applyMemberDiscount
			&& PremiumAccountManager.Instance.IsMember())
			{
				float partialMathForDiscount = 1f + Tuning.Instance.PremiumAccountXpBonus;
				softTotalAmount *= partialMathForDiscount;
			}
			
			// make sure we clear any decimals from the value
			int returnValue = (int)(Mathf.RoundToInt(softTotalAmount));
			return returnValue;
		}
		
		return 0;
	}
	
	// Visual upgrades
	public static int CalculateXPForVisualUpgradeHardSpent(CarClass.CAR_CLASS carClass, CarDB.VisualUpgradeMetaData vumd, bool applyMemberDiscount = true)
	{
		if(vumd != null)
		{
			// determine the multiplier based on car class
			float multiplier = Tuning.Instance.SoftCurrencyCarClassMultiplier[(int)carClass];
			
			// calculate the soft currency amount for the given upgrade amount
			int softCostValue = Mathf.RoundToInt(Mathf.Abs(vumd.visualUpgradeSoftCurrency) * multiplier);
			
			// convert soft currency to XP (with member bonus)
			int xpValue = Economy.CalculateXPForSoftSpent(softCostValue, applyMemberDiscount);

			// The member bonus is applied before the hard multiplier, and rounding happens at both
			// steps.
			return Mathf.RoundToInt(xpValue * Tuning.Instance.HardBonusXPMultiplier);
		}
		
		return 0;
	}
	
	public static int CalculateXPForEngineUpgradeHardSpent(CarEngineUpgrade.UpgradeAttributes upgradeData, int upgradeIndex, bool applyMemberDiscount = true)
	{
		if(upgradeData != null)
		{
			// Uses the profile's current car class, not a passed-in class.
			int xpValue = Economy.CalculateXPForSoftSpent(upgradeData.GetSoftCurrency(Profile.Instance.Recipe.CarClass, upgradeIndex, 0f), applyMemberDiscount);

			return Mathf.RoundToInt(xpValue * Tuning.Instance.HardBonusXPMultiplier);
		}
		
		return 0;
	}
}
