/*
 * Shows one purchasable gacha box and its buy button. Awake caches the child objects, and then
 * SetData binds an EB.Sparx.GachaBox, loads its image, shows or hides the multiplier and calls
 * RefreshCost. RefreshCost chooses how the box is paid for, in the order tokens, hard currency,
 * soft currency. It sets up the button's icons, amount and XP text to match, and installs a click
 * handler that sets Selected. Any Selected value other than Unselected is reported to gachaUI
 * through SetSelectedTable. OnDestroy releases the pooled textures, using paths rebuilt from the
 * bound box.
 */
using UnityEngine;
using System.Linq;
using System;

public class GachaTableItem : MonoBehaviour 
{
	public const string ButtonBgSpriteUnhighlighted = "Button_Grey";
	public const string ButtonBgSpriteHighlighted = "Button_Green";

	public EB.Sparx.GachaBox _box { get; private set; }
	
	public GachaUI gachaUI;
	
	private GachaTableItem.Selection _selected;
	/// <summary>
	/// gachaUI must be assigned before any value other than Unselected is set, because only those
	/// values call SetSelectedTable.
	/// </summary>
	public Selection Selected 
	{ 
		get 
		{
			return _selected; 
		}
		set
		{
			_selected = value;
			
			// We want to set selected to trigger then also back up the chain. Though if we're given an empty selection, we want to see its empty, so no need to trigger on that
			if (_selected != Selection.Unselected)
			{
				gachaUI.SetSelectedTable(this);
			}
		}
	}
	
	public enum Selection
	{
		SelectedHard,
		SelectedSoft,
		SelectedTokens,
		Unselected
	}
	
	private GameObject buyCurrencyBtn;
	private GameObject buyXp;
	private BoxCollider buyCollider;
	private UISprite buyCurrencyBg;
	private GameObject unlocked;
	private GameObject requirements;
	private GameObject multiplier;
	private UILabel multiplierHint;
	private UILabel freeSpinLabel;
	private GameObject multiplierBg;
	private AlignUIElements alignmentControl;

	/// <summary>
	/// Worked example: with an empty ClosedImage and Index 2, this returns "ui_gacha/Gacha_Box_2".
	/// SetData loads this path and OnDestroy releases it, so both calls must resolve to the same
	/// string.
	/// </summary>
	private string getIconPath(EB.Sparx.GachaBox box)
	{
		// if box has closed image returns it, otherwise will return one based on box index
		if (!string.IsNullOrEmpty(box.ClosedImage))
		{
			return box.ClosedImage;
		}
		else
		{
			return "ui_gacha/Gacha_Box_" + box.Index;
		}
	}

	/// <summary>
	/// Indexes 0 to 3 each map to their own token icon. Any other index falls back to the index-0
	/// icon.
	/// </summary>
	private string getFreeSpinTokenIconPath(EB.Sparx.GachaBox box)
	{
		string rootPath = "ui_gacha/";
		switch (box.Index)
		{
		case 0:
			return rootPath + "free_gagha_spin_black";
		case 1:
			return rootPath + "free_gagha_spin_bronze";
		case 2:
			return rootPath + "free_gagha_spin_silver";
		case 3:
			return rootPath + "free_gagha_spin_gold";
		default:
			return rootPath + "free_gagha_spin_black";
		}
	}
	
	private UITexture lockBoxTexture;
	private UITexture tokenTexture;

	private Color hintDefaultColor;
	private float disabledBgDefaultAlpha;
	
	private Vector3 freeSpinLabelSize;
	
	/// <summary>
	/// Refreshed by RefreshCost and read by SetupXp to choose the XP source.
	/// </summary>
	public int availableTokens = 0;
	private bool isInteractive = true;

	public void SetData(EB.Sparx.GachaBox box)
	{
		_box = box;

		var iconPath = getIconPath(box);
				
		// This component is passed to the pool together with a callback that assigns the loaded
		// texture to the box image.
		TexturePoolManager.Instance.LoadTexture (iconPath, (MonoBehaviour)this, delegate(Texture2D t) {
			lockBoxTexture.mainTexture = t;
		});
	
		// When the multiplier is 1 or less, the multiplier label, its background and its hint are
		// all hidden.
		if (_box.Multiplier > 1)
		{
			EB.UIUtils.SetLabelContents(multiplier, EB.Localizer.Format("ID_UI_GACHA_MULTIPLIER", _box.Multiplier));
		}
		else
		{
			NGUITools.SetActive(multiplier, false);
			NGUITools.SetActive(multiplierBg, false);
			NGUITools.SetActive(multiplierHint.gameObject, false);
		}
		
		// Needs _box to be set, so it runs only after the assignment above.
		RefreshCost();
		
		// Tutorial hooks and arrows are keyed by the box name.
		var hook = this.gameObject.GetComponent<TutorialHook>();
		if (hook != null)
		{
			hook._tutorialId = box.Name;
		}

		var tutorialArrow = this.gameObject.GetComponent<UITutorialArrow>();
		if (tutorialArrow != null)
		{				
			tutorialArrow.tutorialId = box.Name;
		}
	}

	private void OnTokenTextureLoaded(Texture2D texture) {
		if (texture != null)
		{
			tokenTexture.mainTexture = texture;
		}
	}

	/// <summary>
	/// Rebuilds the buy button for the current token count. For example, 3 tokens show "X3" with
	/// the token icon. With 0 tokens and a hard cost of 50, it shows 50 with the hard icon and
	/// bonus text. Otherwise it shows the soft cost with the soft icon.
	/// </summary>
	public void RefreshCost()
	{
		GameObject softBuyIcon = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "SoftIcon");
		GameObject hardBuyIcon = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "HardIcon");
		GameObject tokenBuyBG = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "FreeSpinBG");
		GameObject bonusText = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "Bonus");

		availableTokens = FastGachaManager.Instance.GetTokenCount(_box.Token);
		
		Selection targetSelection = Selection.Unselected;

		if (availableTokens > 0)
		{
			var freeSpinFormat = EB.Localizer.GetString("ID_UI_GACHA_FREE_SPIN");
			EB.UIUtils.AssignTextAndResize(freeSpinLabel, freeSpinFormat, freeSpinLabelSize);

			EB.UIUtils.SetLabelContents(buyCurrencyBtn, "Amount", "X" + availableTokens);
			NGUITools.SetActive(tokenTexture.gameObject, true);
			NGUITools.SetActive(tokenBuyBG, true);
			NGUITools.SetActive(bonusText, false);
			NGUITools.SetActive(softBuyIcon, false);
			NGUITools.SetActive(hardBuyIcon, false);

			var spinTokenIconPath = getFreeSpinTokenIconPath(_box);

			TexturePoolManager.Instance.LoadTexture (spinTokenIconPath, (MonoBehaviour)this, (EB.Action<Texture2D>)OnTokenTextureLoaded);

			targetSelection = Selection.SelectedTokens;
		}
		else if (_box.HardCurrency.Cost > 0)
		{
			freeSpinLabel.text = string.Empty;
			EB.UIUtils.SetLabelContents(buyCurrencyBtn, "Amount", _box.HardCurrency.Cost);
			NGUITools.SetActive(softBuyIcon, false);
			NGUITools.SetActive(tokenTexture.gameObject, false);
			NGUITools.SetActive(tokenBuyBG, false);
			NGUITools.SetActive(bonusText, true);
			NGUITools.SetActive(hardBuyIcon, true);

			// Points the first aligned element at whichever currency icon is visible, so
			// Reposition lays the row out around it.
			alignmentControl.alignedObjects[0].widget = EB.Util.FindComponent<UIWidget>(hardBuyIcon);
			
			targetSelection = Selection.SelectedHard;
		}
		else
		{
			freeSpinLabel.text = string.Empty;
			EB.UIUtils.SetLabelContents(buyCurrencyBtn, "Amount", _box.SoftCurrency.Cost);
			NGUITools.SetActive(softBuyIcon, true);
			NGUITools.SetActive(tokenTexture.gameObject, false);
			NGUITools.SetActive(tokenBuyBG, false);
			NGUITools.SetActive(bonusText, false);
			NGUITools.SetActive(hardBuyIcon, false);
			alignmentControl.alignedObjects[0].widget = EB.Util.FindComponent<UIWidget>(softBuyIcon);

			targetSelection = Selection.SelectedSoft;
		}

		alignmentControl.Reposition();

		SetupXp();

		// Assigning onClick replaces the handler from any earlier refresh, so a click always uses
		// the payment mode chosen in the latest call. It raises the tutorial event and then
		// selects this box.
		UIEventListener.Get(buyCurrencyBtn).onClick = delegate(GameObject ignored) 
		{
			EB.Sequence.Component.Activate(gameObject, "OnTutorialBoxClicked", typeof(SequenceEvent_GameEvent));
			Selected = targetSelection;
		};
	}
	
	/// <summary>
	/// True gives the green sprite and an enabled collider. False gives the grey sprite and blocks
	/// clicks.
	/// </summary>
	public void SetInteractive(bool isInteractive)
	{
		this.isInteractive = isInteractive;
		var buyBg = isInteractive? ButtonBgSpriteHighlighted : ButtonBgSpriteUnhighlighted;
		buyCurrencyBg.spriteName = buyBg;
		buyCollider.enabled = isInteractive;
	}

	void Awake()
	{		
		buyCurrencyBtn = EB.Util.GetObjectExactMatch(this.gameObject, "Buy_btn");
		buyCurrencyBg = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "BtnBG").GetComponent<UISprite>();
		buyXp = EB.Util.GetObjectExactMatch(buyCurrencyBtn, "XPLabel");
		buyCollider = EB.Util.FindComponent<BoxCollider>(buyCurrencyBtn);
		
		multiplier = EB.Util.GetObjectExactMatch(this.gameObject, "Multiplier");
		multiplierBg = EB.Util.GetObjectExactMatch(this.gameObject, "MultiplierBg");
		multiplierHint = EB.Util.GetObjectExactMatch(this.gameObject, "MultiplierHint").GetComponent<UILabel>();

		lockBoxTexture = EB.Util.GetObjectExactMatch(this.gameObject, "Texture").GetComponent<UITexture>();
		tokenTexture = EB.Util.GetObjectExactMatch(this.gameObject, "Token").GetComponent<UITexture>();
		
		alignmentControl = EB.Util.FindComponent<AlignUIElements>(buyCurrencyBtn);
		
		freeSpinLabel = EB.Util.GetObjectExactMatch(this.gameObject, "FreeSpin").GetComponent<UILabel>();
		freeSpinLabelSize = freeSpinLabel.transform.localScale;
		
		this.buyCurrencyBg.spriteName = ButtonBgSpriteUnhighlighted;
		// Unselected does not call into gachaUI.
		this.Selected = Selection.Unselected;

		this.SetInteractive(true);
	}

	/// <summary>
	/// Both paths are released whether or not a token icon was ever loaded. This relies on _box
	/// having been set by SetData.
	/// </summary>
	void OnDestroy() {
		var iconPath = getIconPath(_box);
		TexturePoolManager.Instance.ReleaseTexture (iconPath);

		var spinTokenIconPath = getFreeSpinTokenIconPath(_box);
		TexturePoolManager.Instance.ReleaseTexture (spinTokenIconPath);
	}

	/// <summary>
	/// XP comes from the same source that RefreshCost chose. A soft cost of 0 leaves it at 0. For
	/// premium members the value is scaled by 1 + PremiumAccountXpBonus and rounded. For example,
	/// 100 XP with a 0.5 bonus becomes 150, and the label counts from 100 to 150 over 0.4 s before
	/// the glow plays.
	/// </summary>
	private void SetupXp()
	{
		var xpText = EB.Localizer.GetString("ID_UI_HUD_BONUS");
		bool players = PremiumAccountManager.Instance.IsMember();

		int xpGained = 0;
		UILabel xpLabel = EB.Util.FindComponent<UILabel>(buyXp);
		
		if (this.availableTokens > 0)
		{
			xpGained = this._box.Tokens.Xp;
		}
		else if (this._box.HardCurrency.Cost > 0)
		{
			xpGained = this._box.HardCurrency.Xp;
		}
		else if (this._box.SoftCurrency.Cost > 0)
		{
			xpGained = this._box.SoftCurrency.Xp;
		}

		
		xpLabel.text = xpText + " +" + xpGained;
		
		if (players)
		{
			float xpMultiplier = 1.0f + Tuning.Instance.PremiumAccountXpBonus;
			int premiumXp = Mathf.RoundToInt(xpMultiplier * xpGained);

			// Wrapped with this component as owner, and run once the count-up animation finishes.
			EB.Action<UILabel> glow = EB.SafeAction.Wrap<UILabel>(this, (UILabel l) =>
				GlowText(l, premiumXp.ToString(), true));

			AnimateText.Do(xpLabel, (float)xpGained, (float)premiumXp, xpText + " +", (string)null, AnimateText.Formatting.Int, .4f, .0f,
				glow, (AudioEmitter)null);
		}
	}

	#region Animations
	/// <summary>
	/// Creates a temporary glow effect from a clone of the label. The clone keeps the label's
	/// parent and transform, and can optionally take new text. Tweeners copied from the original
	/// are removed so they do not run again. The clone can optionally scale up 2.5x, always fades
	/// from 1 to 0 over 0.4 s, and is destroyed when the fade ends.
	/// </summary>
	private void GlowText(UILabel label, string labelText = null, bool scaleGlow = false) {
		
		if (label == null) {
			return;
		}
		
		GameObject original = label.gameObject;
		GameObject glow = Component.Instantiate (original) as GameObject;
		
		glow.name = original.name + "GlowClone";
		
		glow.transform.parent = original.transform.parent;
		glow.transform.localPosition = original.transform.localPosition;
		glow.transform.localScale = original.transform.localScale;
		glow.transform.localRotation = original.transform.localRotation;
		
		if (labelText != null) {
			UILabel glowLabel = glow.GetComponent<UILabel>();
			glowLabel.text = labelText;
		}
		
		UITweener[] tweens = glow.GetComponents<UITweener>();	
		
		foreach (UITweener tween in tweens) {
			Destroy (tween);
		}
		
		if (scaleGlow) {
			TweenScale tween = glow.AddComponent<TweenScale>();
			tween.from = glow.transform.localScale * 1.0f;
			tween.to = glow.transform.localScale * 2.5f;
			tween.duration = .4f;
			tween.enabled = true;
		}
		
		TweenAlpha tweenAlpha = glow.AddComponent<TweenAlpha>();
		tweenAlpha.from = 1.0f;
		tweenAlpha.to = 0.0f;
		tweenAlpha.duration = .4f;
		tweenAlpha.enabled = true;
		
		tweenAlpha.onFinished = EB.SafeAction.Wrap<UITweener>(tweenAlpha, (UITweener tween) => 
		{
			Component.Destroy(tween.gameObject);
		});
		
	}
	#endregion
}
