// A countdown on the game time (TimeControl.gameTime): it stands still while the game is paused and is not slowed by
// slow motion.
public class GTCountdownTimer : CountdownTimer
{
	public GTCountdownTimer()
	{
	}

	public GTCountdownTimer(float duration) : base(duration)
	{
	}

	protected override float Now()
	{
		return TimeControl.gameTime;
	}
}
