// Replacement for the studio's EB framework: EB.UIUtils, label and widget helpers over the NGUI replacement.
using UnityEngine;

namespace EB
{
    public static partial class UIUtils
    {
        // Sets the text of the first label at or under go; string ids are localized.
        public static GameObject SetLabelContents(this GameObject go, object contents)
        {
            UILabel label = Util.FindComponent<UILabel>(go);
            if (label == null)
            {
                Debug.LogWarning("SetLabelContents: no label under " + (go != null ? go.name : "null"));
                return null;
            }
            label.text = Localizer.GetString(contents == null ? "" : contents.ToString());
            return label.gameObject;
        }

        public static GameObject SetLabelContents(this GameObject go, string childName, object contents)
        {
            return SetLabelContents(Util.GetObjectExactMatch(go, childName), contents);
        }

        public static void SetWidgetColor(GameObject go, Color color)
        {
            UIWidget widget = Util.FindComponent<UIWidget>(go);
            if (widget != null)
            {
                widget.color = color;
            }
        }

        public static void SetWidgetColor(GameObject go, string childName, Color color)
        {
            SetWidgetColor(Util.GetObjectExactMatch(go, childName), color);
        }

        public static Vector2 GetLabelTextSize(UILabel label, bool scaled)
        {
            Vector2 size = label.relativeSize;
            Vector3 s = label.transform.localScale;
            return scaled ? new Vector2(size.x * s.x, size.y * s.y) : size;
        }

        // Shrinks the label's scale until its text fits on one line of lineWidth.
        public static void ResizeLabelForText(UILabel label)
        {
            int lineWidth = label.lineWidth;
            if (lineWidth <= 0)
            {
                return;
            }
            label.lineWidth = 0;
            float width = GetLabelTextSize(label, true).x;
            label.lineWidth = lineWidth;
            if (width > lineWidth)
            {
                label.transform.localScale *= lineWidth / width;
            }
        }

        public static void AssignTextAndResize(UILabel label, string text, Vector3 originalScale)
        {
            label.text = text;
            label.transform.localScale = originalScale;
            ResizeLabelForText(label);
        }

        // Lays the sprite and the label out side by side (keeping the gap between them), centred on the parent's x = 0.
        public static void CenterSpriteAndLabel(GameObject go, string spriteName, string labelName)
        {
            UIWidget sprite = Util.FindComponent<UIWidget>(Util.GetObjectExactMatch(go, spriteName));
            UIWidget label = Util.FindComponent<UIWidget>(Util.GetObjectExactMatch(go, labelName));
            if (sprite == null || label == null)
            {
                return;
            }
            float spriteWidth = Width(sprite), labelWidth = Width(label);
            float gap = Mathf.Max(0f, Left(label) - (Left(sprite) + spriteWidth));
            float left = -(spriteWidth + gap + labelWidth) / 2f;
            SetLeft(sprite, left);
            SetLeft(label, left + spriteWidth + gap);
        }

        static float Width(UIWidget w)
        {
            return w.relativeSize.x * w.transform.localScale.x;
        }

        static float Left(UIWidget w)
        {
            return w.transform.localPosition.x + w.pivotOffset.x * Width(w);
        }

        static void SetLeft(UIWidget w, float left)
        {
            Vector3 p = w.transform.localPosition;
            w.transform.localPosition = new Vector3(left - w.pivotOffset.x * Width(w), p.y, p.z);
        }

        public static UIInput.Validator TextValidatorForEmail
        {
            get { return (text, c) => char.IsLetterOrDigit(c) || "._-+".IndexOf(c) >= 0 || c == '@' && text.IndexOf('@') < 0 ? c : (char)0; }
        }

        public static UIInput.Validator TextValidatorForPassword
        {
            get { return (text, c) => c > ' ' && c < 127 ? c : (char)0; }
        }

        public static UIInput.Validator TextValidatorForName
        {
            get { return (text, c) => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == ' ' && text.Length > 0 && !text.EndsWith(" ") ? c : (char)0; }
        }
    }
}
