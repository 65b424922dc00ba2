using UnityEngine;

public class DiscreteProgressBar : UIProgressBarWithBack
{
    /// <summary> 
    /// For discrete progress bar, fills progress bar by blocks of that width. 
    /// </summary>
    public float blockWidth = 8f;

    public override float GetBarWidth()
    {
        float rawWidth = base.GetBarWidth();
        // Rounds to the nearest whole block, so a raw width of 21 with blockWidth 8 gives 24.
        return Mathf.Round(rawWidth / blockWidth) * blockWidth;
    }
}
