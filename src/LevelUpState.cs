public enum LevelUpState
{
	NotAvailable = 0,
	CanShow = 1,
}
