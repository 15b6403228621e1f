/*
 * Lists three window loading policies, from preloading to load-then-destroy.
 */
namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public enum WindowPreloadSetting
	{
		Preload,
		LoadAndStore,
		LoadAndDestroy
	}
}
