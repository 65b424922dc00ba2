/*
 * Tier picker with a label and left/right arrow buttons. Every assignment to currentTier is
 * clamped into minTier..maxTier, updates the label and raises onTierChanged. The arrows simply
 * decrement or increment it.
 */
using System;
using UnityEngine;

public class HomeTierSwitcher : MonoBehaviour
{
    private UILabel _tierLabel;
    private UIBaseButton _nextTierButton;
    private UIBaseButton _prevTierButton;

    /// <summary>
    /// Stays at -1 until Awake assigns minTier.
    /// </summary>
    private int _tier = -1;
    public int minTier = 1;
    public int maxTier = 3;

    public Action<int> onTierChanged;

    public int currentTier
    {
        get
        {
            return _tier;
        }
        set
        {
            // Example: at maxTier 3, pressing the right arrow sets 4, which clamps back to 3. The
            // label and onTierChanged still fire with 3.
            _tier = Mathf.Clamp(value, minTier, maxTier);
            _tierLabel.text = "Tier " + _tier;
            if (onTierChanged != null)
                onTierChanged(_tier);
        }
    }

    void Awake()
    {
        _tierLabel = transform.Find("TierLabel").GetComponent<UILabel>();
        _nextTierButton = transform.Find("RightArrow").GetComponent<UIBaseButton>();
        _prevTierButton = transform.Find("LeftArrow").GetComponent<UIBaseButton>();

        // This raises onTierChanged during Awake, so a handler subscribed later does not see the
        // initial tier.
        currentTier = minTier;

        _prevTierButton.onClick += () => currentTier--;
        _nextTierButton.onClick += () => currentTier++;
    }
}
