/*
 * Scene component exposing the TimerManagerCore that TimerController reads through Instance.
 */
using DorlaVia.Utils;

namespace DorlaVia.Timer
{
	public class TimerManager : Singleton<TimerManager>
	{
		public TimerManagerCore tm = new TimerManagerCore();
	}
}
