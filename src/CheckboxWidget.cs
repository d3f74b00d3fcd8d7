/*
 * Drives a checkbox made of three children found by exact name, LabelMessage, CheckBox and
 * CheckMark, all of which must exist when Awake runs. Check tints the box green, colors the label
 * and shows the mark. UnCheck hides the mark and whitens the box but leaves the label color alone.
 */
using UnityEngine;

/// <summary>
/// This widget is a checkbox used to display a checkbox on popups such as terms and conditions
/// or age.
/// </summary>
public class CheckboxWidget : MonoBehaviour
{
    private UILabel _checkboxLabel;
    private UISlicedSprite _checkbox;
    private UISprite _checkmark;
	UnityEngine.Color _overrideColor;

	UnityEngine.Color _checkedColor = new UnityEngine.Color( 0.11f, 0.72f, 0.03f, 1.0f );
	UnityEngine.Color _uncheckedColor = UnityEngine.Color.white;

	public UnityEngine.Color OverrideCheckedLabelColor
	{
		get 
		{
			return _overrideColor;
		}
		set 
		{
			// Setting this recolors the label at once, even while the box is unchecked.
			_overrideColor = value;
			_checkboxLabel.color = _overrideColor;
		}
	}
	
    void Awake()
    {
        _checkboxLabel = EB.Util.GetObjectExactMatch( this.gameObject, "LabelMessage" ).GetComponent<UILabel>();
        _checkbox = EB.Util.GetObjectExactMatch( this.gameObject, "CheckBox" ).GetComponent<UISlicedSprite>();
        _checkmark = EB.Util.GetObjectExactMatch( this.gameObject, "CheckMark" ).GetComponent<UISprite>();

		// Until a caller overrides it, the checked label color matches the green box color.
		_overrideColor = _checkedColor;
        UnCheck();
    }

    public void SetLabelText( string text )
    {
        _checkboxLabel.text = text;
    }

    public void Check()
    {
		_checkbox.color = _checkedColor;
		_checkboxLabel.color = OverrideCheckedLabelColor;
		NGUITools.SetActive( _checkmark.gameObject, true );
    }

    public void UnCheck()
    {
		NGUITools.SetActive( _checkmark.gameObject, false );
		_checkbox.color = _uncheckedColor;
    }
}
