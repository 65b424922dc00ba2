// Stand-in for the GWallet plug-in's helper (the player's hard-currency wallet kept by the wallet service): the
// balance starts at zero, changes only by the credits and debits the game asks for, and is kept in PlayerPrefs as the
// service would keep it between runs. Soft-currency moves are only reported to the service: written to the log.
using UnityEngine;

public static class GWalletHelper
{
	const string BalanceKey = "GWalletHelper.balance";

	public static void Init(GameObject receiver)
	{
	}

	public static int GetBalance()
	{
		return PlayerPrefs.GetInt(BalanceKey, 0);
	}

	public static void AddCurrency(int amount, string type, string source)
	{
		PlayerPrefs.SetInt(BalanceKey, GetBalance() + amount);
		Debug.Log("GWallet: +" + amount + " " + type + " (" + source + ")");
	}

	public static void SubtractCurrency(int amount, string type, string item)
	{
		PlayerPrefs.SetInt(BalanceKey, GetBalance() - amount);
		Debug.Log("GWallet: -" + amount + " " + type + " (" + item + ")");
	}

	public static void AddSoftCurrency(int amount, string type, string source)
	{
		Debug.Log("GWallet: soft +" + amount + " " + type + " (" + source + ")");
	}

	public static void SubtractSoftCurrency(int amount, string type, string item)
	{
		Debug.Log("GWallet: soft -" + amount + " " + type + " (" + item + ")");
	}
}
