/*
 * A main button whose arrow, made of sprite parts, shimmers as a blob sweeps across it and dims
 * and shifts each nearby part. SetText places the arrow after the first label and disables the
 * collider; Update re-enables the collider once IsPlaying is false.
 */
using System;
using UnityEngine;

public class MissionStartButton : UIMainButton
{
    public Transform arrow;

    public float animDuration = 1f;
    public float animAlphaFrom = 0.5f;
    public float animAlphaFromPressed = 0.75f;
    public float animShiftX = 20f;
    public float animAlphaTo = 1f;
    public float animBlobSize = 100f;
    public float animBlobDistance = 200f;

    public float animDelay;

    public bool arrowEnabled = true;

    private UISprite[] _arrowParts;
    protected override void Awake()
    {
        base.Awake();

        _arrowParts = arrow.gameObject.GetComponentsInChildren<UISprite>();
        Array.Sort(_arrowParts, (b1, b2) => b1.transform.localPosition.x.CompareTo(b2.transform.localPosition.x));
    }

    public override void SetText(string text1, string text2)
    {
        base.SetText(text1, text2);
        if (arrowEnabled)
        {
            // Moves the label 40 left to leave room for the arrow.
            Util.SetLocalX(label1.cachedTransform, label1.cachedTransform.localPosition.x - 40); //so arrow can fit
            // Puts the arrow half the text width plus 30 beyond the label's x.
            Util.SetLocalX(arrow, label1.cachedTransform.localPosition.x + label1.GetTextSize().x / 2 + 30);
        }

        arrow.gameObject.SetActive(arrowEnabled);

        boxCollider.enabled = false;
    }

    void Update()
    {
		boxCollider.enabled = !IsPlaying();

        if (!arrow.gameObject.activeSelf)
            return;

        float t = TimeControl.realTime;
        // A cycle lasts animDuration, plus animDelay when not pressed. During the delay the blob
        // sits at infinity, so every part rests at animAlphaTo.
        t = Mathf.Repeat(t, animDuration + (isPressed ? 0 : animDelay));

        // With default values, the blob moves from -100 to +100 over animDuration.
        float blobPos = t < animDuration ? Mathf.Lerp(-animBlobDistance / 2, animBlobDistance / 2, t / animDuration) : float.PositiveInfinity;
        for (int i = 0; i < _arrowParts.Length; ++i)
        {
            UISprite part = _arrowParts[i];
            // Parts sit 14 apart. Example: part 2 sits at 28; with the blob also at 28 it gets
            // scale 1, alpha animAlphaFrom and x 48. When the blob is 100 or more away, the part
            // keeps alpha animAlphaTo and x 28. A disabled button multiplies alpha by 0.33.
            float partPos = i * 14;
            float opacityScale = 1 - Mathf.Clamp01(Mathf.Abs(partPos - blobPos) / animBlobSize);
            part.alpha = Mathf.Lerp(animAlphaTo, isPressed ? animAlphaFromPressed : animAlphaFrom, opacityScale) * (isDisabled ? 0.33f : 1f);
            Util.SetLocalX(part.cachedTransform, partPos + animShiftX * opacityScale);
        }
    }
}
