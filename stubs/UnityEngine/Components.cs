// Stand-in for Unity's built-in components: Animator (host-given controller parameters, values and current state reset on deactivation, animation events), Rigidbody, SpriteRenderer, CanvasGroup, Canvas, Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public partial struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    /// <summary>No animation runs: parameter values are stored; the host gives the controller's parameters
    /// (<see cref="SetParameters"/>), sets the current state (<see cref="SetState"/>) and fires animation events (<see cref="FireEvent"/>).</summary>
    public partial class Animator : Behaviour
    {
        List<AnimatorControllerParameter> controllerParameters = new List<AnimatorControllerParameter>();
        [NonSerialized] string state = "";
        [NonSerialized] Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>Host side: every trigger name set, in order.</summary>
        [NonSerialized] public List<string> TriggersSet = new List<string>();

        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters => controllerParameters.ToArray();

        /// <summary>Host side: the parameters that the Animator's controller defines (as its asset would).</summary>
        public void SetParameters(params string[] names) =>
            controllerParameters = new List<AnimatorControllerParameter>(Array.ConvertAll(names, n => new AnimatorControllerParameter { name = n }));

        /// <summary>Host side: an animation event of the playing clip (e.g. at its end): like the engine, calls the named
        /// method on every script of the Animator's object; nothing plays while the Animator is inactive or disabled.</summary>
        public void FireEvent(string functionName)
        {
            if (!enabled || !go.activeInHierarchy) return;
            foreach (var script in go.GetComponents<MonoBehaviour>()) Host.Call(script, functionName);
        }

        /// <summary>Host side: sets the current state (e.g. when an animation ends).</summary>
        public void SetState(string stateName) => state = stateName;

        public void Play(string stateName) => SetState(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { state = state };

        public void SetTrigger(string name)
        {
            values[name] = true;
            TriggersSet.Add(name);
        }

        /// <summary>Like Unity, leaving active-and-enabled resets the current state and the parameters.</summary>
        internal override void Refresh()
        {
            if (enabled && go.activeInHierarchy) return;
            state = "";
            values.Clear();
        }

        public void ResetTrigger(string name) => values[name] = false;
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
    }

    /// <summary>Moves on fixed steps (Host.Step): position += velocity*dt, velocity *= 1 - drag*dt; no gravity or collisions.</summary>
    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void Sleep()
        {
            velocity = Vector3.zero;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            position += velocity * dt;
            velocity *= Mathf.Max(0f, 1f - drag * dt);
        }
    }

    public partial class SpriteRenderer : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public enum RenderMode { ScreenSpaceCamera }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        /// <summary>Layout is not modelled; nothing to update.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public partial class Camera : Behaviour { }
}
