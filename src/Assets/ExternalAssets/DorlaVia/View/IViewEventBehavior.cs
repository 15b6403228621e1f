namespace Assets.ExternalAssets.DorlaVia.View
{
	/// <summary>
	/// A node of the view event tree: the UI layers, the windows under them and their child windows.
	/// </summary>
	public interface IViewEventBehavior
	{
		/// <summary>
		/// The view behind the node (a window's node is its controller).
		/// </summary>
		object Context { get; }
	}
}
