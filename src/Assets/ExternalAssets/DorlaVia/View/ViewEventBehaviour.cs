using System.Collections.Generic;
using DorlaVia.View.Behaviour;

namespace Assets.ExternalAssets.DorlaVia.View
{
	/// <summary>
	/// A view in the view event tree; child views are kept in the order they were added.
	/// </summary>
	public class ViewEventBehaviour : BaseParentViewBehaviour, IViewEventBehavior
	{
		ViewEventBehaviour _parentView;
		readonly List<ViewEventBehaviour> _childViews = new List<ViewEventBehaviour>();

		public object Context
		{
			get { return this; }
		}

		/// <summary>
		/// Moves child from its old parent view, if any, to the end of this view's children.
		/// </summary>
		public void AddChildView(IViewEventBehavior child)
		{
			var childView = (ViewEventBehaviour)child;
			childView.RemoveFromParent();
			childView._parentView = this;
			_childViews.Add(childView);
		}

		public void RemoveFromParent()
		{
			if (_parentView != null)
				_parentView._childViews.Remove(this);
			_parentView = null;
		}

		public int ChildCount()
		{
			return _childViews.Count;
		}

		public IViewEventBehavior GetChildAt(int i)
		{
			return _childViews[i];
		}
	}
}
