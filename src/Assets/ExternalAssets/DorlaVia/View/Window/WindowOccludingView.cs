/*
 * Lists when a window counts as occluding: never, opening, opened.
 */
namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public enum WindowOccludingView
	{
		Never,
		SinceOpening,
		SinceOpened
	}
}
