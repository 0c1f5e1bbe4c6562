// Stand-in for the Unity engine: the frame loop and the world it runs.
// The host (the example, the tests) calls Frame once per frame and Reset between runs.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly HashSet<Object> _all = new HashSet<Object>();
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> _doomed = new List<KeyValuePair<Object, float>>();

        internal static void Register(Object o) { _all.Add(o); }
        internal static void Add(GameObject go) { _objects.Add(go); }
        internal static void Add(MonoBehaviour mb)
        {
            mb.order = mb.GetType().GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0;
            _behaviours.Add(mb);
        }
        internal static IEnumerable<GameObject> Objects { get { return _objects; } }
        internal static void Queue(Object o, float at) { if (o != null) _doomed.Add(new KeyValuePair<Object, float>(o, at)); }

        /// One frame: Start where due, Update, LateUpdate, then what Destroy queued.
        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;

            // A behaviour added during Start gets its own Start before any Update.
            List<MonoBehaviour> due;
            while ((due = Ordered().Where(b => Runs(b) && !b.started).ToList()).Count > 0)
                foreach (var b in due)
                {
                    b.started = true;
                    b.Send("Start");
                }
            // Only Start, Update and LateUpdate are sent here; this stub runs no FixedUpdate,
            // which Unity calls on its fixed physics steps.
            foreach (var b in Ordered()) if (b.started && Runs(b)) b.Send("Update");
            foreach (var b in Ordered()) if (b.started && Runs(b)) b.Send("LateUpdate");

            List<KeyValuePair<Object, float>> now;
            while ((now = _doomed.Where(d => d.Value <= Time.time).ToList()).Count > 0)
                foreach (var d in now)
                {
                    _doomed.Remove(d);
                    Kill(d.Key);
                }
        }

        /// Tears the whole world down: every object destroyed, time back to zero.
        public static void Reset()
        {
            foreach (var go in _objects.Where(g => g.transform.parent == null).ToList()) Kill(go);
            foreach (var o in _all) o.destroyed = true;
            _all.Clear();
            _objects.Clear();
            _behaviours.Clear();
            _doomed.Clear();
            Shader.ClearGlobals();
            Screen.SetResolution(1920, 1080, true);
            Time.frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static List<MonoBehaviour> Ordered()
        {
            // Ties in execution order break by instance ID here, a fixed order that Unity does not
            // promise.
            return _behaviours.Where(b => !b.destroyed)
                .OrderBy(b => b.order)
                .ThenBy(b => b.GetInstanceID()).ToList();
        }

        // OnDisable, then OnDestroy; a game object takes its children and components with it.
        static void Kill(Object o)
        {
            if (o.destroyed) return;
            // A bare Transform passed in below is silently ignored, where Unity refuses to destroy
            // it and logs an error.
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Kill(child.gameObject);
                foreach (var c in go.components.ToList()) if (!(c is Transform)) Kill(c);
                go.transform.SetParent(null, false);
                go.transform.destroyed = true;
                _objects.Remove(go);
            }
            else if (o is Transform) return;
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) mb.Send("OnDisable");
                    mb.Send("OnDestroy");
                    _behaviours.Remove(mb);
                }
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
            _all.Remove(o);
        }
    }
}
