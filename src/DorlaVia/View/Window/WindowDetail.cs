/*
 * Tracks one live window: its instantiated prefab root, its controller, its lifecycle state and
 * the callbacks waiting on it. LoadWindow instantiates the prefab from Resources under a parent,
 * then assigns a controller and a new ID. Assigning a controller subscribes to its close-request
 * signal; that handler stores the result, queues an optional callback and raises the shared static
 * WindowCloseRequest signal. Setting State mirrors the value to the controller and fires
 * OnStateChange, OnOpened or OnClosing, clearing one-shot callbacks after use, while
 * DispatchOnClosed fires OnClosed. Recycle and Clear reset the object for reuse.
 */
using System;
using DorlaVia.View.Window.Behaviour;
using UnityEngine;

namespace DorlaVia.View.Window
{
    [System.Serializable]
    public class WindowDetail
    {
        /// <summary>
        /// Shared by every instance; listeners receive the detail that asked to close and the
        /// immediately flag passed by its controller.
        /// </summary>
        internal static strange.extensions.signal.impl.Signal<WindowDetail, bool> WindowCloseRequest = new strange.extensions.signal.impl.Signal<WindowDetail, bool>();
        internal UnityEngine.GameObject         RootGameObject;
        internal UnityEngine.RectTransform      RootRectTransform;

        private        BaseWindowController _windowController;
        public         WindowReturnData     WindowReturnData;
        public         WindowDefinition     WindowDefinition;
        private        bool                 _hasFocus;
        private        WindowState          _state;
        /// <summary>
        /// Static, so IDs increase across all instances: the first successful load gets 1, the next
        /// 2, and Recycle puts 0 back.
        /// </summary>
        private static int                  _lastUniqueId = 0;

        public enum WindowState
        {
            Undefined,
            Closed,
            Opening,
            Opened,
            Closing,
            Pooled
        }

        public WindowDetail() { }

        public Action<WindowReturnData> OnClosing { get; set; }
        public Action<WindowReturnData> OnClosed  { get; set; }

        public Action<WindowDetail> OnOpened      { get; set; }
        public Action<WindowDetail> OnStateChange { get; set; }

        public BaseWindowController WindowController
        {
            get { return _windowController; }
            // Routed through SetController so the close-request subscription follows whichever
            // controller is attached.
            internal set { SetController(value); }
        }

        public int UniqueID { get; private set; }

        public bool HasFocus
        {
            get { return _hasFocus; }
            // Focus reaches the controller only when one is attached; otherwise just the local
            // flag changes.
            internal set
            {
                _hasFocus = value;

                if (_windowController != null)
                {
                    _windowController.HasFocus = _hasFocus;
                }
            }
        }

        public WindowState State
        {
            get { return _state; }
            set
            {
                // Re-assigning the current state is a no-op, so no callback fires twice for it.
                if (_state == value)
                {
                    return;
                }

                _state = value;

                if (_windowController != null)
                {
                    _windowController.State = _state;
                }

                if (OnStateChange != null)
                {
                    // OnStateChange runs before the state-specific callbacks and already sees the
                    // new state.
                    OnStateChange(this);
                }

                // Closed and Pooled end the state-change subscription, while OnOpened and
                // OnClosing are one-shot and cleared right after firing, so a reopened window
                // needs them assigned again.
                if (_state == WindowState.Closed || _state == WindowState.Pooled)
                {
                    OnStateChange = null;
                }
                else if (_state == WindowState.Opened && OnOpened != null)
                {
                    OnOpened(this);
                    OnOpened = null;
                }
                else if (_state == WindowState.Closing && OnClosing != null)
                {
                    OnClosing(WindowReturnData);
                    OnClosing = null;
                }
            }
        }

        /// <summary>
        /// ScaleDown hides through the controller, Deactivate deactivates it and any other
        /// PoolingBehaviour throws ArgumentException; OnWindowClosed runs only after hiding
        /// succeeds, and without a controller nothing happens.
        /// </summary>
        public void ClosedBehavior()
        {
            if (WindowController != null)
            {
                if (WindowDefinition.PoolingBehaviour == WindowHidingBehaviour.ScaleDown)
                {
                    WindowController.HideWindowInternal();
                }
                else if (WindowDefinition.PoolingBehaviour == WindowHidingBehaviour.Deactivate)
                {
                    WindowController.DeactivateWindow();
                }
                else
                {
                    throw new ArgumentException();
                }

                WindowController.OnWindowClosed();
            }
        }

        /// <summary>
        /// Counterpart of ClosedBehavior for showing, with no notification to the controller
        /// afterwards.
        /// </summary>
        public void OpenBehavior()
        {
            if (WindowController != null)
            {
                if (WindowDefinition.PoolingBehaviour == WindowHidingBehaviour.ScaleDown)
                {
                    WindowController.ShowWindowInternal();
                }
                else if (WindowDefinition.PoolingBehaviour == WindowHidingBehaviour.Deactivate)
                {
                    WindowController.ActivateWindow();
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Because the controller is detached before HasFocus is reset, the false focus value never
        /// reaches it; _state is written directly, bypassing the setter, so no callbacks fire.
        /// </summary>
        public WindowDetail Recycle()
        {
            OnClosing            = null;
            OnClosed             = null;
            OnOpened             = null;
            OnStateChange        = null;
            RootRectTransform    = null;
            WindowReturnData     = null;
            RootGameObject       = null;
            WindowController     = null;
            HasFocus             = false;
            UniqueID             = 0;
            WindowDefinition     = null;
            _state               = WindowState.Undefined;
            return this;
        }

        /// <summary>
        /// Lighter reset that keeps callbacks, return data, UniqueID and definition.
        /// </summary>
        public WindowDetail Clear()
        {
            RootRectTransform = null;
            RootGameObject    = null;
            WindowController  = null;
            _state            = WindowState.Undefined;
            return this;
        }

        /// <summary>
        /// Returns false and logs an error when nothing loads at the path or the root lacks a
        /// BaseWindowController; in that case the instance is destroyed, roots are cleared and no
        /// ID is consumed.
        /// </summary>
        internal bool LoadWindow(WindowDefinition windowDefinition, Transform parent)
        {
            UnityEngine.Object prefabPrototype = Resources.Load(windowDefinition.ResourcePath);

            if (prefabPrototype == null)
            {
                Debug.LogErrorFormat("[WindowDetail] \"{0}\" at \"{1}\" Is not a valid path!", windowDefinition.ID, windowDefinition.ResourcePath);
                return false;
            }

            // The cast throws InvalidCastException if the loaded resource is not a GameObject.
            var gameObj = (GameObject) prefabPrototype;

			// Instantiate copies the active flag, so the new instance starts inactive.
			if (gameObj.activeSelf)
				gameObj.SetActive(false);

			RootGameObject    = UnityEngine.Object.Instantiate(gameObj, parent, false);
            RootRectTransform = RootGameObject.GetComponent<RectTransform>();
            // Only the root object is searched, so a controller on a child is not found.
            WindowController  = RootRectTransform.GetComponent<BaseWindowController>();

            if (WindowController == null)
            {
              Debug.LogErrorFormat("[WindowDetail] \"{0}\" at \"{1}\" does not contain WindowController - window will not load!",
                windowDefinition.ID, windowDefinition.ResourcePath);
                UnityEngine.Object.Destroy(RootGameObject);
                RootGameObject    = null;
                RootRectTransform = null;
                return false;
            }

            // Pre-increments the shared counter and stores the same value here and on the
            // controller.
            UniqueID                 = _lastUniqueId = _lastUniqueId + 1;
            this.WindowDefinition            = windowDefinition;
            WindowController.UniqueWindowID = UniqueID;

            // activate here because for animation'd window it is needed ASAP
            if (WindowDefinition.PoolingBehaviour == WindowHidingBehaviour.ScaleDown && RootGameObject.activeSelf == false)
            {
                RootGameObject.SetActive(true);
            }

            return true;
        }

        /// <summary>
        /// Fires OnClosed once; when no result was set it first builds return data with a null
        /// Result. The return data is always dropped afterwards, so a later close starts without a
        /// stale result.
        /// </summary>
        internal void DispatchOnClosed()
        {
            if (OnClosed != null)
            {
                if (WindowReturnData == null)
                {
                    WindowReturnData = new WindowReturnData(WindowDefinition, UniqueID, null);
                }

                OnClosed(WindowReturnData);
                OnClosed = null;
            }

            WindowReturnData = null;
        }

        /// <summary>
        /// Moves the close-request listener from the old controller to the new one; reassigning the
        /// same controller is ignored, so the listener is never added twice.
        /// </summary>
        private void SetController(BaseWindowController controller)
        {
            if (_windowController == controller)
            {
                return;
            }

            if (_windowController != null)
            {
                _windowController.OnCloseRequestSignal.RemoveListener(OnCloseRequest);
            }

            _windowController = controller;

            if (_windowController != null)
            {
                _windowController.OnCloseRequestSignal.AddListener(OnCloseRequest);
            }
        }

        internal void SetWindowResult(object result)
        {
            WindowReturnData = new WindowReturnData(WindowDefinition, UniqueID, result);
        }

        /// <summary>
        /// Stores the result before dispatching, so listeners that close immediately already see
        /// it.
        /// </summary>
        private void OnCloseRequest(bool immediately, object result, Action<WindowReturnData> onClosedCallback)
        {
            SetWindowResult(result);

            if (onClosedCallback != null)
            {
                // Uses += so repeated requests stack callbacks, and all of them run on the next
                // DispatchOnClosed.
                OnClosed += onClosedCallback;
            }

            WindowCloseRequest.Dispatch(this, immediately);
        }
    }
}
