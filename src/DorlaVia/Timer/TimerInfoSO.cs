namespace DorlaVia.Timer
{
	/// <summary>
	/// A started timer: its id and when it ends on the engine's unscaled clock.
	/// </summary>
	public class TimerInfoSO
	{
		public string ID;
		public double EndTime;
	}
}
