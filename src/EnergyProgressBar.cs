using UnityEngine;

public class EnergyProgressBar : UIProgressBarWithBack
{
    /// <summary> 
    /// For energy progress bar, fills progress bar by blocks of that width. 
    /// </summary>
    public float energyBlockWidth = 10f;

    public override float GetBarWidth()
    {
        float rawWidth = base.GetBarWidth();
        // Rounds to the nearest whole block, so a raw width of 24 with energyBlockWidth 10 gives
        // 20.
        return Mathf.Round(rawWidth / energyBlockWidth) * energyBlockWidth;
    }
}
