using UnityEngine;

/// <summary>
/// An arrow that points at a button while the tutorial asks for it. It registers with the
/// TutorialManager under its tutorial id, which shows or hides it.
/// </summary>
public class UITutorialArrow : MonoBehaviour
{
    public GameObject _arrow;
    [SerializeField] string _tutorialId = string.Empty;

    bool _registered;

    public bool isArrowActive { get; private set; }

    public string tutorialId
    {
        get { return _tutorialId; }
        set
        {
            Unregister();
            _tutorialId = value;
            Register();
        }
    }

    void Start()
    {
        HideArrow();
        Register();
    }

    void OnDestroy()
    {
        Unregister();
    }

    void Register()
    {
        if (TutorialManager.Instance != null)
        {
            _registered = true;
            TutorialManager.Instance.RegisterArrow(_tutorialId, this);
        }
    }

    void Unregister()
    {
        if (_registered && TutorialManager.Instance != null)
        {
            TutorialManager.Instance.UnRegisterArrow(_tutorialId, this);
        }
        _registered = false;
    }

    public void ShowArrow()
    {
        SetArrow(true);
    }

    public void HideArrow()
    {
        SetArrow(false);
    }

    void SetArrow(bool show)
    {
        isArrowActive = show;
        if (_arrow != null)
        {
            NGUITools.SetActive(_arrow, show);
        }
    }
}
