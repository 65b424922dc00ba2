/*
 * Opens the weapons shop screen in Awake and at once hands over to ShopScreenPart2, which waits
 * for that screen.
 */
#region Usings

using UnityEngine;

#endregion Usings

public class TutorialScript_HowToUseMenu_ShopScreenPart1 : TutorialScript
{
    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    #region Unity Methods

    private void Awake()
    {
        Singleton.nui.OpenShopScreenWeapons();

        Next<TutorialScript_HowToUseMenu_ShopScreenPart2>();
    }

    #endregion

    #endregion Methods 
}
