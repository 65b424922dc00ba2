/// <summary>
/// Sends OnTaskCompleted upward when a reported action matches its type and, unless argument is
/// empty, also matches that exact argument.
/// </summary>
public class WaitForAction : UnityEngine.MonoBehaviour {
	public enum Type {
		UsePowerUp,
		ChangeWeapon,
		PerformAttack,
		CollectBonus,
		CollectAmmo,
		EnterZoomMode,
	}
	public Type type;
	public string argument = string.Empty;

	void OnActivate() {
	}

	public void ReportAction(Type type_, string argument_) {
		if (type == type_) {
			if (argument == string.Empty || argument == argument_) {
				SendMessageUpwards("OnTaskCompleted");
			}
		}
	}
}
