/*
 * Keeps one axis of a widget's or this object's local scale equal to the measured size of another
 * NGUI widget. In the editor it re-measures every frame; in play mode it re-measures only when the
 * target changes, reports HasChanged, or is a label whose text differs from the last text seen.
 * Update decides whether to measure, Resize chooses between label text size and widget bounds, and
 * ResizeToMatch applies the min, max, tile and offset rules before writing the scale. In UIWidget
 * mode the scale of resizeMe is written; in Transform mode this object's own transform is written
 * instead.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MatchUIWidgetSize: MonoBehaviour {
    public enum MatchDirection{
        Horizontal,
		Vertical 
	}

    public enum WhatToResize{
        UIWidget,
        Transform 
    }

    public UIWidget widgetToMatch;
    public MatchDirection matchDirection = MatchDirection.Horizontal;
    public WhatToResize whatToResize = WhatToResize.UIWidget;
    /// <summary>
    /// Added after clamping and tiling, so the final size can go past maxSize or below minSize by
    /// this amount.
    /// </summary>
    public int offset = 0;
    /// <summary>
    /// minSize and maxSize only apply when above zero; zero or less means no limit on that side.
    /// </summary>
    public int minSize = 0;
    public int maxSize = 0;
    /// <summary>
    /// Rounding up to tiles only happens for values above 1.
    /// </summary>
    public int tileSize = 0;

    /// <summary>
    /// Last target seen by Update; a mismatch with widgetToMatch forces a fresh label check and an
    /// immediate resize.
    /// </summary>
    UIWidget prevWidgetToMatch = null;
    UILabel labelToMatch = null;
    UIWidget resizeMe = null;

    /// <summary>
    /// Only updated in the text-comparison branch of Update, not when the target switches or when
    /// HasChanged fires.
    /// </summary>
    string lastMatchedText = string.Empty;
    
    // Use this for initialization
    void Awake()
    {
        // In play mode resizeMe is only fetched here, so switching whatToResize to UIWidget later
        // leaves it null and Update then does nothing.
        if (whatToResize == WhatToResize.UIWidget)
        {
            resizeMe = this.GetComponent<UIWidget>();
        }
    }
    
    // Update is called once per frame
    void Update () {
        //always regrab cos in editor mode its values are different
        if (!Application.isPlaying && whatToResize == WhatToResize.UIWidget)
        {
            resizeMe = this.GetComponent<UIWidget>();
        }

        //no widget
        if (whatToResize == WhatToResize.UIWidget && resizeMe == null)
        {
            return;
        }

        //nothing to match
        if (widgetToMatch == null)
        {
            return;
        }

        // Target switched: work out once whether it is a label, since Resize and the text check
        // rely on labelToMatch, then resize right away.
        if (widgetToMatch != prevWidgetToMatch)
        {
            prevWidgetToMatch = widgetToMatch;
            if (widgetToMatch is UILabel)
            {
                labelToMatch = widgetToMatch as UILabel;
            }
            else
            {
                labelToMatch = null;
            }

            Resize();
        }
        else
        {
            // Outside play mode every frame resizes; in play mode HasChanged is the main trigger.
            if (widgetToMatch.HasChanged() || !Application.isPlaying)
            {
                //KnownAfflictions: No support for volatile child widget
                Resize();
            }
            else
            {
                // optimisation for until we find the proper cause for labelToMatch.HasChanged not forcing
                // a relayout on the label

                if (labelToMatch != null)
                {
                    // Fallback trigger for labels: compares the current text with the last one
                    // recorded.
                    if (lastMatchedText != labelToMatch.text)
                    {
                        lastMatchedText = labelToMatch.text;
                        Resize();
                    }
                }
            }
        }
    }

    public void Resize()
    {
        // Labels are sized by their text rather than by their widget bounds.
        if (labelToMatch != null)
        {
            ResizeToMatchLabel();
        }
        else
        {
            ResizeToMatchWidget();
        }
    }
    
    int GetHeight(UIWidget w)
    {
        float h = 0f;

        if (w != null)
        {
            // Bounds are taken in this transform's space and rounded, so a height of 47.6 becomes
            // 48; a null widget gives 0.
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(this.transform, w.cachedTransform);
            h = b.max.y - b.min.y;
        }
        return Mathf.RoundToInt(h);
    }

    int GetWidth(UIWidget w)
    {
        float width = 0f;
        if (w != null)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(this.transform, w.cachedTransform);
            width = b.max.x - b.min.x;
        }
        return Mathf.RoundToInt(width);
    }

    void ResizeToMatchWidget()
    {
        // In Transform mode resizeMe is never fetched, so only widgetToMatch has to be present.
        if ((resizeMe != null || whatToResize == WhatToResize.Transform) && widgetToMatch != null)
        {
            // The target's bounds are measured relative to this transform, then scaled back out of its local scale.
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(this.transform, widgetToMatch.cachedTransform);
            Vector3 s = this.transform.localScale;
            // Example: bounds of 100 by 20 with a local scale of 2 by 1 give a target size of 200
            // by 20.
            Vector2 size = new Vector2((b.max.x - b.min.x) * s.x, (b.max.y - b.min.y) * s.y);
            ResizeToMatch(size);

        }
    }

    void ResizeToMatchLabel()
    {
        Vector2 size = EB.UIUtils.GetLabelTextSize(labelToMatch, true);
        ResizeToMatch(size);
    }

    void ResizeToMatch(Vector2 targetSize)
    {
        // The else branch handles Horizontal using targetSize.x; both branches apply the same
        // steps in this order: round, clamp to min, clamp to max, tile, add offset, compare,
        // write.
        if (matchDirection == MatchDirection.Vertical)
        {
            int newSize = Mathf.RoundToInt(targetSize.y);

            //limits on how small it (if defined)
            if (minSize > 0)
            {
                newSize = Mathf.Max(minSize, newSize);
            }

            //and how big it can get (if defined)
            if (maxSize > 0)
            {
                newSize = Mathf.Min(maxSize, newSize);
            }

            //tiles
            if (tileSize > 1)
            {
                // Pushes the size up to the next tile step: with tileSize 32, 70 becomes 70 + (32
                // - 6) = 96, and an exact multiple such as 64 also grows by a full tile to 96.
                newSize += (tileSize - (newSize % tileSize));
            }

            //plus a margin defined by the user
            newSize += offset;

            //will we actually change the size?
            int currentSize=0;
            // The current size comes from the widget's measured bounds in UIWidget mode but from
            // the raw local scale in Transform mode; the write only happens when it differs from
            // the new size.
            if (whatToResize == WhatToResize.UIWidget)
            {
                currentSize = GetHeight(resizeMe);
            }
            else
            {
                currentSize = Mathf.RoundToInt(this.transform.localScale.y);
            }

            if (currentSize != newSize)
            {
                if (whatToResize == WhatToResize.UIWidget)
                {
                    // Only the y scale is replaced; x and z keep their values.
                    Vector3 size = resizeMe.cachedTransform.localScale;
                    size.y = newSize;

                    resizeMe.cachedTransform.localScale = size;
                }
                else
                {
                    Vector3 size = this.transform.localScale;
                    size.y = newSize;
                    this.transform.localScale = size;
                }
               
            }
        }
        else
        {
           // Same steps as the vertical branch, applied to the x axis.
           int newSize = Mathf.RoundToInt(targetSize.x);

            //limits on how small it (if defined)
            if(minSize >0)
            {
                newSize = Mathf.Max(minSize, newSize);
            }

            //and how big it can get (if defined)
            if (maxSize>0)
            {
                newSize = Mathf.Min(maxSize, newSize);
            }

            //tiles
			if(tileSize > 1)
			{
				newSize += (tileSize - (newSize % tileSize));
			}
            
            //plus a margin defined by the user
            newSize += offset;

            //will we actually change the size?
            int currentSize=0;
            if (whatToResize == WhatToResize.UIWidget)
            {
                currentSize = GetWidth(resizeMe);
            }
            else
            {
                currentSize = Mathf.RoundToInt(this.transform.localScale.x);
            }
           
            if (currentSize != newSize)
            {
                if (whatToResize == WhatToResize.UIWidget)
                {
                    Vector3 size = resizeMe.cachedTransform.localScale;
                    size.x = newSize;

                    resizeMe.cachedTransform.localScale = size;
                }
                else
                {
                    Vector3 size = this.transform.localScale;
                    size.x = newSize;
                    this.transform.localScale = size;
                }

            }


        }
    }
}
