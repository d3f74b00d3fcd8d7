/*
 * Drives the visuals of a gacha tab button. The Selected property swaps the glow and big label for
 * the small label, a token badge shows a positive count, and ToggleActive turns clicks on or off
 * and dims the small label. Awake caches children by exact name, and Start writes _buttonName into
 * both labels.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class GachaTabButton : MonoBehaviour
{
	public string _buttonName;
	
	public GachaBoxObject.BOX_TYPE _BoxType;
	
	private GameObject _glow;
	private UILabel _labelBig;
	private UILabel _labelSmall;
	
	private GameObject _tokenDisplayHolder;
	private UILabel _tokenCountLbl;
	private int _tokenCount;

	/// <summary>
	/// Setting true shows the glow and big label and hides the small label. Setting false does the
	/// reverse. Any child that was not found is skipped.
	/// </summary>
	public bool Selected
	{
		get { return this._selected; }
		set
		{
			this._selected = value;

			if (_glow != null)
				NGUITools.SetActive(_glow.gameObject, _selected);

			if (_labelBig != null)
				NGUITools.SetActive(_labelBig.gameObject, _selected);

			if (_labelSmall != null)
				NGUITools.SetActive(_labelSmall.gameObject, !_selected);
		}
	}
	private bool _selected = false;
	
	void Awake()
	{
		_glow = EB.Util.GetObjectExactMatch(gameObject, "Glow");
		_labelBig = EB.Util.GetObjectExactMatch(gameObject, "Label_Name_Big").GetComponent<UILabel>();
		_labelSmall = EB.Util.GetObjectExactMatch(gameObject, "Label_Name_Small").GetComponent<UILabel>();
		_tokenDisplayHolder = EB.Util.GetObjectExactMatch(gameObject, "Holder_TokenDisplay");
		_tokenCountLbl = EB.Util.GetObjectExactMatch(gameObject, "Label_TokenCount").GetComponent<UILabel>();
		Selected = false;
	}
	
	void Start ()
	{
		SetNameLabels(_buttonName);
	}
	
	public void SetNameLabels(string name)
	{
		_buttonName = name;
		
		if (_labelSmall != null)
			_labelSmall.text = _buttonName;
		
		if (_labelBig != null)
			_labelBig.text = _buttonName;
	}

	/// <summary>
	/// Stores the count even when the badge objects are missing, so ToggleActive can still read it.
	/// The badge is visible only for counts above zero.
	/// </summary>
	public void UpdateTokenCountDisplay(int tokenCount)
	{
		_tokenCount = tokenCount;
		if (_tokenDisplayHolder == null || _tokenCountLbl == null)
			return;

		_tokenCountLbl.text = _tokenCount.ToString();
		NGUITools.SetActive(_tokenDisplayHolder, (_tokenCount > 0));
	}

	/// <summary>
	/// Enables or disables the BoxCollider. The badge shows only when the button is active and has
	/// tokens, and the small label's alpha is 1 when active and 0.5 when inactive.
	/// </summary>
	public void ToggleActive(bool active)
	{
		BoxCollider boxCollider = this.gameObject.GetComponent<BoxCollider>();
		if (boxCollider != null)
			boxCollider.enabled = active;

		if (_tokenDisplayHolder != null)
			NGUITools.SetActive(_tokenDisplayHolder, active && _tokenCount > 0);

		if (_labelSmall != null)
			_labelSmall.alpha = active ? 1.0f : 0.5f;
		
		// To ensure we hide any highlights shown
		this.Selected = false;
	}
}
