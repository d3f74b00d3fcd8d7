/*
 * Shows the current sale popup. On start it fills the title, subtitle, strip colour, thumbnail and
 * countdown, builds a description from the wallet's bonus items, and wires the yes and no buttons.
 * Each frame it refreshes the countdown and scrolls the description panel by a delta that the
 * scroll handlers set and a finished touch clears. Yes and no both log a telemetry event and close
 * the popup; the flag they set is read once the close transition ends, and only yes opens the
 * currency store. The thumbnail requested from the texture pool is released on destroy.
 */
using UnityEngine;
using System.Collections;
using EB.Sparx;

public class SaleUI : PopupScript
{
    private string _timerText;
    private bool _transitionToStore;
    private string _thumbnailName;

    protected override void OnStart()
    {
        _draggablePanel = EB.Util.GetObjectExactMatch(gameObject, "ScrollListPanel").GetComponent<UIDraggablePanel>();
        _thumbnailName = string.Empty;
        base.OnStart();

        PayoutSale sale = SaleManager.Instance.SaleData;

        if (sale != null)
        {
            EB.UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", sale.Title.ToUpper());
            EB.UIUtils.SetLabelContents(gameObject, "LabelSubtitle", sale.Flash);

            GameObject back = EB.Util.GetObjectExactMatch(gameObject, "bg_strip");
            if (back != null)
            {
                UIWidget widget = back.GetComponent<UIWidget>();
                widget.color = sale.Colour;
            }

            _thumbnailName = sale.Image;
            TexturePoolManager.Instance.LoadTexture(_thumbnailName, this, OnCarTextureLoaded);

            // An empty timer comes from a negative remaining time with EndTime -1 (see
            // GetSaleTime); in that case the sale-ends hint and the stopwatch icon are hidden.
            _timerText = GetSaleTime();
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimer", _timerText);

            if (string.IsNullOrEmpty(_timerText))
            {
                GameObject hintLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelSaleEndsHint");
                if (hintLabel != null)
                {
                    NGUITools.SetActive(hintLabel, false);
                }

                GameObject stopwatchIcon = EB.Util.GetObjectExactMatch(gameObject, "SpriteStopwatchIcon");
                if (stopwatchIcon != null)
                {
                    NGUITools.SetActive(stopwatchIcon, false);
                }
            }

            string descFormat = sale.Description;

            int itemCount = 0;

            string items = string.Empty;

            // Each labelled bonus item becomes one line. Cars show their label alone; other items
            // pass their quantity and then their label to the localised format. Items without a
            // label are logged and left out.
            foreach (RedeemerItem item in EB.Sparx.Hub.Instance.WalletManager.BonusItems)
            {
                string label = EB.Sparx.Hub.Instance.RedeemerManager.GetLabel(item);

                if (!string.IsNullOrEmpty(label))
                {
                    if (item.Type == "car")
                    {
                        items += EB.Localizer.Format("ID_UI_SALE_BONUS_ITEM", label) + "\n";
                    }
                    else
                    {
                        items += EB.Localizer.Format("ID_UI_SALE_BONUS_ITEM_QUANTITY", item.Quantity, label) + "\n";
                    }
                    itemCount++;
                }
                else
                {
                    EB.Debug.LogError("item has no label! " + item.ToString());
                }
            }

            // The sale description is a format string whose {0} receives the whole bonus-item
            // block, trailing newline included.
            string str1 = string.Format(descFormat, items);
            
            _descObj = EB.Util.GetObjectExactMatch(gameObject, "LabelDescription");
            _labelDesc = _descObj.GetComponent<UILabel>();
            _labelDesc.text = str1;

            // The collider is sized to the label's rendered bounds so the whole text can be
            // dragged. A 200 by 50 label gives centre (100, -25), which is half the size to the
            // right of and below the label's origin.
            BoxCollider box = _descObj.GetComponent<BoxCollider>();
            box.size = NGUIMath.CalculateRelativeWidgetBounds(_labelDesc.transform).size;
            box.center = new Vector3(box.size.x * 0.5f, -box.size.y * 0.5f, 0);

            // Text less than 8 units tall is treated as fitting, so dragging and both scroll
            // buttons are turned off.
            if (box.size.y < 8)
            {
                _draggablePanel.enabled = false;
                NGUITools.SetActive(_scrollDownBtn.gameObject, false);
                NGUITools.SetActive(_scrollUpBtn.gameObject, false);
            }
        }

        GameObject buttonYes = EB.Util.GetObjectExactMatch(gameObject, "ButtonYes");
        if (buttonYes != null)
        {
            ButtonScript bs = EB.Util.FindComponent<ButtonScript>(buttonYes);
            bs.onButtonClick += new ButtonScript.buttonEventHandler(OnYes);
        }

        GameObject buttonNo = EB.Util.GetObjectExactMatch(gameObject, "ButtonNo");
        if (buttonNo != null)
        {
            ButtonScript bs = EB.Util.FindComponent<ButtonScript>(buttonNo);
            bs.onButtonClick += new ButtonScript.buttonEventHandler(OnNo);
        }
    }

    protected override void OnUpdate()
    {
        // Without sale data the last text is kept rather than calling GetSaleTime, which reads
        // SaleData directly. The label is rewritten only when the text changes.
        string currTime = SaleManager.Instance.SaleData != null ? GetSaleTime() : _timerText;

        if (_timerText != currTime)
        {
            _timerText = currTime;
            EB.UIUtils.SetLabelContents(gameObject, "LabelTimer", _timerText);
        }

        // Lifting or cancelling a single touch zeroes the delta, which stops the scroll started by
        // the scroll handlers; otherwise the panel keeps moving by the same delta every frame.
        if (TouchEnded())
        {
            _scrollDelta = 0.0f;
        }

        DoScroll(_scrollDelta);
    }

    protected override void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(_thumbnailName);

        base.OnDestroy();
    }

    private bool TouchEnded()
    {
        if (Input.touchCount == 1)
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                return true;

        return false;
    }

    private void DoScroll(float delta)
    {
        if (_draggablePanel != null)
        {
            _draggablePanel.Scroll(delta);
        }
    }

    private UIDraggablePanel _draggablePanel = null;
    /// <summary>
    /// Per-frame scroll amount: 0 at rest, -0.1 after scroll up, and 0.1 after scroll down.
    /// </summary>
    private float _scrollDelta = 0.0f;

    public UIButton _scrollUpBtn = null;
    public UIButton _scrollDownBtn = null;

    private GameObject _descObj = null;
    private UILabel _labelDesc = null;

    private void OnScrollUpPressed()
    {
        _scrollDelta = -0.1f;
    }

    private void OnScrollDownPressed()
    {
        _scrollDelta = 0.1f;
    }

    protected override void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
        // Runs after the close animation, so the store opens only once this popup has gone, only
        // if yes was chosen, and only if the store is not already open.
        if (_transitionToStore)
        {
            if (!ScreenManager.Instance.IsPopupOpen("StoreCurrencyUI"))
            {
                ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
            }
        }
    }

    private void OnYes(GameObject caller)
    {
        // Set before ClosePopup because OnTransitionOutComplete reads it later.
        _transitionToStore = true;

        PayoutSale sale = SaleManager.Instance.SaleData;

        if (sale != null)
        {
            System.Collections.Hashtable metrics = new System.Collections.Hashtable();
            metrics["title"] = sale.Title;
            metrics["uid"] = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Id;

            Telemetry.Event("custom/saleui_yes", 1, metrics);
        }

        ClosePopup();
    }

    private void OnNo(GameObject caller)
    {
        _transitionToStore = false;

        PayoutSale sale = SaleManager.Instance.SaleData;

        if (sale != null)
        {
            System.Collections.Hashtable metrics = new System.Collections.Hashtable();
            metrics["title"] = sale.Title;
            metrics["uid"] = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Id;

            Telemetry.Event("custom/saleui_no", 1, metrics);
        }

        ClosePopup();
    }

    private void OnCarTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            //find the location of the placeholder
            GameObject placeHolder = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");
            //grab the texture in the placeholder
            UITexture placeHolderTexture = EB.Util.FindComponent<UITexture>(placeHolder);

            if (placeHolderTexture != null)
            {
                //set the texture to the asset that we have loaded (which is passed in)
                placeHolderTexture.mainTexture = texture;
                placeHolderTexture.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// Formats the remaining seconds and drops leading zero units. 3725 gives hours 1, minutes 2,
    /// seconds 5 and the text 01:02:05; 65 gives 01:05; 7 gives 07. A negative value yields an
    /// empty string when EndTime is -1, and otherwise the expired-sale localisation key. Requires
    /// SaleData to be non-null.
    /// </summary>
    public static string GetSaleTime()
    {
        int t = SaleManager.Instance.SaleData.SecondsRemaining;
        if (t < 0)
        {
            if (SaleManager.Instance.SaleData.EndTime == -1)
            {
                return string.Empty;
            }

            return "ID_UI_BEGINNERSALE_EXPIRED";
        }

        int hours = (t / 3600);
        int minutes = (t / 60) % 60;
        int seconds = t % 60;

        string timeText = string.Empty;
        if (hours > 0)
        {
            timeText += string.Format("{0:00}:", hours);
        }

        // Minutes are kept whenever hours are shown, so 3605 seconds gives 01:00:05 rather than
        // 01:05.
        if (hours > 0 || minutes > 0)
        {
            timeText += string.Format("{0:00}:", minutes);
        }

        timeText += string.Format("{0:00}", seconds);

        return timeText;
    }
}
