/*
 * Stat bar that adds a change overlay to the base progress bar. Setting alternativeProgressValue
 * clamps it to 0..1 and relayouts. The main bar and its arrow hide when narrower than minBarWidth.
 * A plus bar with its arrow shows when the alternative is higher, and a minus bar with a mirrored
 * arrow shows when it is lower by at least minBarWidth's share of barMaxWidth.
 */
using UnityEngine;

public class StatsProgressBar : UIProgressBarWithBack
{
    const float minBarWidth = 19f;

    UISprite _arrow;
    UISprite _arrowPlus;
    UISprite _arrowMinus;
    UISprite _barPlus;
    UISprite _barMinus;
    [Compact]
    public Vector3 arrowOffset = Vector3.zero;

    float _alternativeProgressValue;

    public float alternativeProgressValue
    {
        get { return _alternativeProgressValue; }
        set
        {
            _alternativeProgressValue = Mathf.Clamp01(value);
            UpdateState();
        }
    }

    protected override void Awake()
    {
        this.GetComponent(out _arrow, "Arrow");
        this.GetComponent(out _arrowPlus, "ArrowPlus");
        this.GetComponent(out _arrowMinus, "ArrowMinus");
        this.GetComponent(out _barPlus, "BarPlus");
        this.GetComponent(out _barMinus, "BarMinus");
        
        base.Awake();
    }

    protected override void UpdateState()
    {
        base.UpdateState();

        float barWidth = GetBarWidth();
        var barScale = (Vector2)bar.cachedTransform.localScale;

        // Bars at or under 19 units wide are hidden along with their arrow.
        bool doBar = barWidth > minBarWidth;
        bar.gameObject.SetActive(doBar);
        _arrow.gameObject.SetActive(doBar);

        _arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth, 0f, 0f) + arrowOffset;

        // Example: with barMaxWidth 200 this is -0.095, so a drop must be at least 9.5% before the
        // minus bar shows.
        float minBarPlusMinusValue = -minBarWidth / barMaxWidth;
        const float deltaBarValue = 0.001f;

        float diffValue = alternativeProgressValue - progressValue;
        if (diffValue > deltaBarValue)
        {
            // progressValue + diffValue equals the alternative value, so the plus bar spans from
            // the bar start to the new value, never under 19 wide.
            float plusBarWidth = Mathf.Max(minBarWidth, barMaxWidth * (progressValue + diffValue));
            _barPlus.SetWidth(plusBarWidth);
            _barPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition;

            _arrowPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(plusBarWidth, 0f, 0f) + arrowOffset;
        } 
        else if (diffValue <= minBarPlusMinusValue)
        {
            // Example: barMaxWidth 200, progress 0.6, alternative 0.4. The diff is -0.2, so the
            // width is 40, placed at the main bar's end. The arrow sits 40 units back from that
            // end.
            float minusBarWidth = Mathf.Max(minBarWidth, barMaxWidth * -diffValue);
            _barMinus.SetWidth(minusBarWidth);
            _barMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth, 0f, 0f);

            var reversedArrowOffset = arrowOffset;
            // The minus arrow sits at the opposite end, so its x offset is mirrored.
            reversedArrowOffset.x = -reversedArrowOffset.x;

            _arrowMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth - minusBarWidth, 0f, 0f) + reversedArrowOffset;
        }

        _barPlus.gameObject.SetActive(diffValue >= deltaBarValue);
        _arrowPlus.gameObject.SetActive(diffValue >= deltaBarValue);

        // Differences between -minBarWidth/barMaxWidth and 0.001 show neither overlay.
        _barMinus.gameObject.SetActive(diffValue <= minBarPlusMinusValue);
        _arrowMinus.gameObject.SetActive(diffValue <= minBarPlusMinusValue);
    }
}
