/*
 * Shows a collapsible race wars panel with the points left to the next milestone, the first
 * next-milestone reward, the player's rank and a countdown to the event's end. Awake caches the
 * child objects and tweens and starts the panel collapsed, with the background's y scale at 1 and
 * the three info panels fully transparent. Start fills the values once from RaceWarsManager's
 * player info, and Update rewrites the countdown every frame. OnSeeMoreClicked flips the open
 * state and runs AnimateTab, which holds _allowInput false until the tweens finish.
 */
using UnityEngine;
using EB;
using System.Collections;

public class RaceWarsInfoTab : MonoBehaviour {

	/// <summary>
	/// Seconds in one day, used to split the remaining time into whole days and a remainder.
	/// </summary>
	private const int secondsInDay = 86400;
	
	public GameObject _header;
	public GameObject _body;
	public GameObject _expandButton;
	
	private GameObject _rewardInfoHolder;
	private GameObject _rankInfoHolder;
	private GameObject _pointInfoHolder;
	
	private UILabel _nextPointMStone;
	private UILabel _rewardAmount;
	private UILabel _rankValue;
	
	
	private UITexture _nextRewardTexture;
	private UISprite _nextRewardSprite;
	
	/// <summary>
	/// Scale given to four header labels for the languages listed in Awake.
	/// </summary>
	private Vector3 _smallerLabelScaleForLoc = new Vector3(18.0f, 18.0f, 1.0f);

	private string _rewardTextureName;
	
	private TweenPosition _positionExpand;
	private TweenScale _scaleBG;
	
	private TweenAlpha _alphaReward;
	private TweenAlpha _alphaRank;
	private TweenAlpha _alphaPoint;
	
	private RaceWarsManager.RaceWarsPlayerInfo _playerInfo;
	
	public UIAtlas _screenAtlas;
	public UIAtlas _inGameAtlas;
	
	/// <summary>
	/// Flipped by OnSeeMoreClicked before AnimateTab starts.
	/// </summary>
	private bool _tabOpen;
	public float _animationDuration = 0.5f;
	/// <summary>
	/// Cleared while AnimateTab runs, so clicks made during the tween are ignored.
	/// </summary>
	public bool _allowInput = true;

	void Awake () {
		_rewardInfoHolder			= Util.GetObjectExactMatch(_body, "RewardHolder");
		_rankInfoHolder				= Util.GetObjectExactMatch(_body, "RankInfoHolder");
		_pointInfoHolder			= Util.GetObjectExactMatch(_body, "NextPrizeHolder");
		
		_positionExpand				= Util.FindComponent<TweenPosition>(_expandButton);
		_scaleBG					= Util.FindComponent<TweenScale>(Util.GetObjectExactMatch(_body, "BG"));
		
		_alphaReward				= Util.FindComponent<TweenAlpha>(_rewardInfoHolder);
		_alphaRank					= Util.FindComponent<TweenAlpha>(_rankInfoHolder);
		_alphaPoint					= Util.FindComponent<TweenAlpha>(_pointInfoHolder);
		
		_nextPointMStone			= Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_Points"));
		
		_nextRewardTexture			= Util.FindComponent<UITexture>(Util.GetObjectExactMatch(gameObject, "NextReward_Texture"));
		_nextRewardSprite			= Util.FindComponent<UISprite>(Util.GetObjectExactMatch(gameObject, "NextReward_Sprite"));
		_rewardAmount				= Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_Amount"));
		
		_rankValue					= Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_RankValue"));
		
		// For these five languages, the title, next prize in, next prize and rank labels are
		// shrunk to 18 by 18.
		if (Profile.Instance.Language == Language.cs 		||
			Profile.Instance.Language == Language.esES		||
			Profile.Instance.Language == Language.itIT		||
			Profile.Instance.Language == Language.ptBR		||
			Profile.Instance.Language == Language.ptPT)
		{
			
			// Grab the labels
			UILabel titleLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_Title"));
			titleLabel.transform.localScale = _smallerLabelScaleForLoc;
			
			UILabel nextPrizeInLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_NextPrizeIn"));
			nextPrizeInLabel.transform.localScale = _smallerLabelScaleForLoc;
			
			UILabel nextPrizeLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_NextPrize"));
			nextPrizeLabel.transform.localScale = _smallerLabelScaleForLoc;
			
			UILabel rankLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(gameObject, "Label_Rank"));
			rankLabel.transform.localScale = _smallerLabelScaleForLoc;
		}
		
		
		// Set the y scale of the background to close as we start.
		_scaleBG.transform.localScale = new Vector3(_scaleBG.transform.localScale.x, 1.0f);
		
		// The info panels start invisible; AnimateTab fades them in when the tab opens.
		_rankInfoHolder.GetComponent<UIPanel>().alpha = 0.0f;
		_pointInfoHolder.GetComponent<UIPanel>().alpha = 0.0f;
		_rewardInfoHolder.GetComponent<UIPanel>().alpha = 0.0f;
	}
	
	void Start()
	{
		_playerInfo = RaceWarsManager.Instance.PlayerInfo;
		
		// Get the race war points
		int nextPoints = (int)(_playerInfo.nextPtsMStone - _playerInfo.eventPoints);
		if (nextPoints > 0)
		{
			_nextPointMStone.text = nextPoints.ToString();
		}
		else
		{
			_nextPointMStone.text = "--";
		}
		
		// Get the reward
		if (_playerInfo.nextPtsRewards != null && _playerInfo.nextPtsRewards.Count > 0)
		{
			SetReward(_playerInfo.nextPtsRewards[0]);
		}
		else
		{
			NGUITools.SetActive(_nextRewardSprite.gameObject, false);
			NGUITools.SetActive(_nextRewardTexture.gameObject, false);
			NGUITools.SetActive(_rewardAmount.gameObject, false);
		}
		
		// Get the rank
		if (_playerInfo.rank <= 0)
		{
			_rankValue.text = "--";
		}
		else
		{
			_rankValue.text = _playerInfo.rank.ToString();
		}
		
		// Adjust the anchor offset.
		UIAnchor anchor = base.gameObject.GetComponent<UIAnchor>();
		if (anchor != null)
		{
			// The tab sits a little lower, at -0.2 rather than -0.16, while a sale is on.
			anchor.relativeOffset.y = CheckForSale.SaleOn() ? -0.2f: -0.16f;
		}
		
		// Set the color of the expand button.
		UISlicedSprite expandButtonSprite = _expandButton.GetComponent<UISlicedSprite>();
		if (expandButtonSprite != null)
		{
			expandButtonSprite.color = Color.white;
		}
	}
	
	void Update () 
	{
		UpdateTimeRemaining();
	}
	
	private void UpdateTimeRemaining()
	{
		// With the event off, the time label keeps its last text.
		if (!RaceWarsManager.Instance.RaceWarsOn)
		{
			return;
		}
		
		// Get the remaining time
		int timeRemaining = RaceWarsManager.Instance.RaceWarsEventEndTime - EB.Time.Now;
		
		// For example, 90061 seconds left gives 1 day and 3661 seconds, which FormatTime receives.
		// At or past the end, both parts are forced to 0.
		int daysRemaining = timeRemaining / secondsInDay;
		if (timeRemaining <= 0)
		{
			timeRemaining = 0;
			daysRemaining = 0;
		}
		
		string clampedTimeRemaining = Localizer.FormatTime(timeRemaining % secondsInDay, true);
		UIUtils.SetLabelContents(gameObject, "Label_Time", Localizer.Format("ID_UI_RACEWARS_INFO_TIME_LEFT", daysRemaining, clampedTimeRemaining));
	}
	
	/// <summary>
	/// Car, hero and promo car rewards load a pooled texture by the reward's icon name. Part and
	/// boost rewards use a sprite from the in-game atlas, and all other types use a sprite from the
	/// screen atlas. Every branch applies the reward's own image scale, and a null reward hides the
	/// amount and both icons.
	/// </summary>
	private void SetReward(RaceWarsManager.MileStoneReward reward)
	{
		if (reward == null)
		{
			NGUITools.SetActive(_nextRewardSprite.gameObject, false);
			NGUITools.SetActive(_nextRewardTexture.gameObject, false);
			NGUITools.SetActive(_rewardAmount.gameObject, false);
			
			return;
		}
		
		NGUITools.SetActive(_rewardAmount.gameObject, true);
		_rewardAmount.text = reward.quantity.ToString();
		
		if (reward.type == RaceWarsManager.MileStoneReward.PacketTypes.TYPE_CAR || 		// Car reward
			reward.type == RaceWarsManager.MileStoneReward.PacketTypes.TYPE_HERO ||		// Hero reward.
			reward.type == RaceWarsManager.MileStoneReward.PacketTypes.TYPE_CAR_PROMO)	// Promo Car reward
		{
			NGUITools.SetActive(_nextRewardTexture.gameObject, true);
			NGUITools.SetActive(_nextRewardSprite.gameObject, false);
			
			// Load up the texture asset.
			TexturePoolManager.Instance.LoadTexture(reward.GetRewardIconName(), this, OnRewardTextureLoaded);
			
			_nextRewardTexture.transform.localScale = reward.GetImgScale();
		}
		else if (reward.type == RaceWarsManager.MileStoneReward.PacketTypes.TYPE_PART	||	// Part reward.
				 reward.type == RaceWarsManager.MileStoneReward.PacketTypes.TYPE_BOOST)		// Boost reward
		{
			NGUITools.SetActive(_nextRewardTexture.gameObject, false);
			NGUITools.SetActive(_nextRewardSprite.gameObject, true);
			
			_nextRewardSprite.atlas = _inGameAtlas;
			
			_nextRewardSprite.spriteName = reward.GetRewardIconName();
			_nextRewardSprite.transform.localScale = reward.GetImgScale();
		}
		else
		{
			_nextRewardSprite.atlas = _screenAtlas;
			
			NGUITools.SetActive(_nextRewardTexture.gameObject, false);
			NGUITools.SetActive(_nextRewardSprite.gameObject, true);
			
			_nextRewardSprite.spriteName = reward.GetRewardIconName();
			_nextRewardSprite.transform.localScale = reward.GetImgScale();
		}
	}
	
    void OnRewardTextureLoaded(Texture2D texture)
	{
		if(texture != null)
		{
			_nextRewardTexture.mainTexture = texture;
		}
	}
	
	private void OnRWnfoClicked()
	{
		ScreenManager.OpenWebView(ScreenManager.PageType.RaceWarsLeaderboard, false);
	}
	
	void OnDestroy()
	{
		TexturePoolManager.Instance.ReleaseTexture(_rewardTextureName);
	}
	
	public void OnSeeMoreClicked()
	{
		if (!_allowInput)
		{
			return;
		}
		_tabOpen = !_tabOpen;
		StartCoroutine(AnimateTab(_tabOpen));
	}
	
	/// <summary>
	/// The position and background tweens play together. The three panels then start 0.1 of the
	/// duration apart: rank, point, reward when opening, and the reverse when closing. A final 0.7
	/// wait makes the total equal the duration, which is 0.5 seconds by default.
	/// </summary>
	private IEnumerator AnimateTab(bool open)
	{
		_allowInput = false;
		_positionExpand.duration = _animationDuration;
		_scaleBG.duration = _animationDuration;
		
		_positionExpand.Play(open);
		_scaleBG.Play(open);
		
		if (open)
		{
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaRank.Play(open);
			
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaPoint.Play(open);
			
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaReward.Play(open);
		}
		else
		{
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaReward.Play(open);
			
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaPoint.Play(open);
			
			yield return new WaitForSeconds(_animationDuration * 0.1f);
			_alphaRank.Play(open);
		}
		
		yield return new WaitForSeconds(_animationDuration * 0.7f);
		
		// The background's collider is enabled only while the tab is open.
		_scaleBG.gameObject.collider.enabled = open;
		
		// Update the expand button label.
		UILabel expandLabel = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_expandButton, "Label"));
		// Reads _tabOpen, which matches open because input stays blocked until this point.
		expandLabel.text = _tabOpen ? "ID_UI_RACEWARS_INFO_CLOSE" : "ID_UI_RACEWARS_INFO_SEE_MORE";
		
		_allowInput = true;
		yield break;
	}
}
