/*
 * Lists responses to an occluded window: none, hide, or disable.
 */
namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public enum WindowOccludedAction
	{
		None,
		Hide,
		Disable
	}
}
