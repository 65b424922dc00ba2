/*
 * Promo code entry popup. On activation it builds a title, an input field that uppercases every
 * typed character and an ENTER button, and takes the code list from the game data. On ENTER the
 * text is matched against the code ids ignoring case, and codes the player already redeemed are
 * rejected. On success it shows the rewards, records the code and credits each positive amount.
 * Empty input, unknown codes and reused codes all get the same "wrong code" message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Zenmetor.Localization;

public class MGMCodePopup : BasePopup {

	private UIInput _input;
	private List<MGMCode> _allCodes;

	public static MGMCodePopup Open()
	{
		return Open<MGMCodePopup>();
	}

	protected override void OnActivate ()
	{
		base.OnActivate ();

		// Moves the whole popup to local y 91.
		Util.SetLocalY(transform, 91);
		
		UIUtil.SetSize(_background, 1100, 600);
		
        UILabel title = AttachLabel(46, 900);
        SetZOrder(title, -1);
        LayoutAbsolute(title, UIAnchorCustom.Side.Top, 0, -100, _background);
        title.text = Strings.GetString("ENTER THE PROMO CODE");

        _input = AttachPrefab<UIInput>("InputText");
        SetZOrder(_input, -2);
        LayoutAbsolute(_input, UIAnchorCustom.Side.Top, 0, -250, _background);

        _input.validator = InputValidator;

		_input.selected = true;

        UISimpleButton button = AttachPrefab<UISimpleButton>("PopupButton");
        SetZOrder(button, -1);
        LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, 0, 150, _background);
        button.onClick = CheckEnterCode;
        button.SetText(Strings.GetString("ENTER"));
        
        _allCodes = Singleton.data.mgmCodes.codes;
	}
    
    char InputValidator(string currentText, char nextChar) {
        // The returned character replaces the typed one, so "a" is entered as "A".
        return nextChar.ToString().ToUpper().ToCharArray()[0];   
    }

	protected override void OnDeactivate ()
	{
		base.OnDeactivate ();
	}

    private void CheckEnterCode() {
        // The whole text is uppercased too, so it can be compared with the uppercased ids below.
        _input.text = _input.text.ToUpper();
        bool codeOk = false;
        MGMCode codeAccepted = null;
        // A null code list or empty input leaves codeOk false. Find returns the first code whose
        // id matches, so with duplicate ids the first entry wins.
        if(_allCodes != null && _input.text != string.Empty) {
            codeAccepted = _allCodes.Find(delegate(MGMCode code) { return code.id.ToUpper() == _input.text; });            
            // Codes already in the player's redeemed list fail here, so they give the same message
            // as an unknown code.
            if(codeAccepted != null && !Singleton.playerInfo.mgmCodes.HasCode(codeAccepted.id.ToUpper())) {
                codeOk = true;
            }
        }
        
        if(codeOk) {            
            // A line is added only for each positive amount, e.g. sc 500, hc 0, rp 20 gives the
            // heading, then the soft line, then the RP line.
            string rewardsText = Strings.GetString("YOU HAVE RECIEVED:");
            if(codeAccepted.sc > 0) {
                string s = UIUtil.FormatScCurrencyString(codeAccepted.sc, true);
                rewardsText += "\n" + s;
            }
            if(codeAccepted.hc > 0) {
                string s = UIUtil.FormatHcCurrencyString(codeAccepted.hc, true);
                rewardsText += "\n" + s;
            }
            if (codeAccepted.rp > 0) {
                string s = UIUtil.FormatRpCurrencyString(codeAccepted.rp, true);
                rewardsText += "\n" + s;
            }

            Singleton.nui.ShowInfoPopup(Strings.GetString("CONGRATULATIONS!"), rewardsText);
            // Stored uppercased, matching the HasCode check above, so the same code cannot be
            // redeemed again in any letter case.
            Singleton.playerInfo.mgmCodes.AddCode(codeAccepted.id.ToUpper());

            StatsSave.Controller stats = Singleton.playerInfo.stats;
            // Credits are granted in the order RP, soft, then hard, each only when positive.
            if (codeAccepted.rp > 0) {
                stats.EarnRP(codeAccepted.rp, "MGMCode", "Reward");
            }
            if(codeAccepted.sc > 0) {
                stats.EarnMoney("soft", codeAccepted.sc, "MGMCode", "Reward", "CREDIT_IN_GAME_AWARD");
            }
            if(codeAccepted.hc > 0) {
                stats.EarnMoney("hard", codeAccepted.hc, "MGMCode", "Reward", "CREDIT_IN_GAME_AWARD");
            }
            
        } else {
            Singleton.nui.ShowInfoPopup(string.Empty, Strings.GetString("THE CODE IS WRONG!"));
        }
    }
}
