/*
 * Reveals a label's text a piece at a time. OnPlay stores the full text and, when speed is
 * positive, sets the duration to length divided by speed. Each update reveals a rounded fraction
 * of the text, copying bracket tags whole, and shows a random letter of matching case in place of
 * the next hidden letter or digit.
 */
using UnityEngine;

public class UIAnimationTypingText : UIAnimation {
    
    /// <summary>
    /// Any value of zero or below keeps the duration that was set elsewhere.
    /// </summary>
    public float speed = -1f;

    private string _text;
    private string _readyText;
    private int _length;

    private UILabel _label;

    public UIAnimationTypingText Setup(float speed, float delay, float duration, Interpolators.EasingType easingType)
    {
        this.speed = speed;
        return Setup(delay, duration, easingType) as UIAnimationTypingText;
    }


    protected override void OnPlay()
    {
        _label = GetComponent<UILabel>();
        if (_label != null)
        {
            _text = _label.text;
            _length = _text.Length;
            _readyText = string.Empty;
        }

        if (speed > 0f)
        {
            // For example, 120 characters at speed 40 gives a duration of 3.
            duration = _length / speed;
        }
    }

    protected override void OnUpdate(float factor)
    {
        if (_label != null && _length > 0)
        {
            // For example, factor 0.5 on 10 characters reveals 5.
            var factLength = Mathf.RoundToInt(Mathf.Lerp(0, _length, factor));

            while (factLength - _readyText.Length > 0)
            {
                char c = _text[_readyText.Length];
                _readyText += c;

                if (c == '[')
                {
                    // "[-" is followed by 1 more character, "]", for 2 in total. Any other "[" is
                    // followed by 7 characters, as in a "[RRGGBB]" color tag. This copying can
                    // reveal more than factLength, and the loop condition allows for that.
                    int lenBBtags = _text[_readyText.Length] == '-' ? 2 : 7;
                    _readyText += _text.Substring(_readyText.Length, lenBBtags);
                }
            }

            string tryText = _readyText;

            // No placeholder is added before anything is revealed or after everything is.
            if (factLength < _length && factLength > 0)
            {
                if (char.IsLetterOrDigit(_text[factLength]))
                {
                    if (char.IsUpper(_text, factLength))
                    {
                        // Random.Range with int bounds excludes the maximum, so 'Z' and 'z' are
                        // never picked.
                        tryText += ((char) UnityEngine.Random.Range('A', 'Z')).ToString();
                    }
                    else
                    {
                        tryText += ((char) UnityEngine.Random.Range('a', 'z')).ToString();
                    }
                }
            }

            _label.text = tryText;
        }
    }
}
