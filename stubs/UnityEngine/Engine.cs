// Stand-in for the Unity engine (not the engine itself). Engine holds the few members a host
// needs that Unity has no member for: run a frame, feed input, set the screen and platform,
// load a scene, and hear what changes. Used only by example/ and tests/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> destroyQueue = new List<Object>();
        static float fixedTime;
        static Button pressed;

        /// <summary>Hears each text change and each object shown or hidden.</summary>
        public static Action<string> Trace;
        /// <summary>Builds the scene that SceneManager.LoadScene asks for, at the end of the frame.</summary>
        public static Action<string> SceneLoader;
        internal static string pendingScene;
        /// <summary>True once Application.Quit went through.</summary>
        public static bool Quitted;

        internal static bool Live(MonoBehaviour b) { return b.enabled && b.gameObject.activeInHierarchy; }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static void Call(MonoBehaviour b, string method)
        {
            var key = new KeyValuePair<Type, string>(b.GetType(), method);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
                methods[key] = m = key.Key.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        /// <summary>One frame as Unity runs it: Start, FixedUpdate once per 0.02 s, Update,
        /// coroutines, clicks, then destroys and a scene load.</summary>
        public static void Frame(float deltaTime)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && !b.started) { b.started = true; Call(b, "Start"); }
            fixedTime += deltaTime;
            Time.deltaTime = 0.02f;
            while (fixedTime >= 0.02f)
            {
                fixedTime -= 0.02f;
                foreach (MonoBehaviour b in behaviours.ToArray()) if (Live(b)) Call(b, "FixedUpdate");
            }
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Live(b)) Call(b, "Update");
            foreach (MonoBehaviour b in behaviours.ToArray())
                foreach (IEnumerator e in b.coroutines.ToArray())
                    if (Live(b) && !e.MoveNext()) b.coroutines.Remove(e);
            Click();
            Input.EndFrame();
            foreach (Object o in destroyQueue.ToArray()) Remove(o as GameObject ?? ((Component)o).gameObject);
            destroyQueue.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                Clear();
                if (SceneLoader != null) SceneLoader(scene);
            }
        }

        /// <summary>A press and release over the same interactable button invokes its onClick.</summary>
        static void Click()
        {
            if (!Input.GetMouseButtonDown(0) && !Input.mouseReleased) return;
            var hits = new List<EventSystems.RaycastResult>();
            var p = new EventSystems.PointerEventData(null) { position = Input.mousePosition };
            if (EventSystems.EventSystem.current != null) EventSystems.EventSystem.current.RaycastAll(p, hits);
            Button b = null;
            if (hits.Count > 0)
                for (Transform t = hits[0].gameObject.transform; t != null && b == null; t = t.parent) b = t.GetComponent<Button>();
            if (Input.GetMouseButtonDown(0)) pressed = b;
            else if (b != null && b == pressed && b.interactable) b.onClick.Invoke();
        }

        static void Remove(GameObject go)
        {
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            Mark(go);
        }

        static void Mark(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components) if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
            foreach (Transform t in go.transform.children) Mark(t.gameObject);
        }

        /// <summary>Unloads the scene: every object goes.</summary>
        public static void Clear()
        {
            foreach (GameObject go in objects) go.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            EventSystems.EventSystem.current = null;
            Quitted = false;
        }

        /// <summary>The roots of the scene, in the order they were made.</summary>
        public static IEnumerable<GameObject> Roots { get { return objects.Where(o => o.transform.parent == null).ToList(); } }

        public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }
        public static void PressKey(string key) { Input.keys.Add(key); }
        public static void SetMouse(float x, float y, bool down) { Input.SetMouse(new Vector3(x, y, 0), down); }
        public static void SetTouches(params Touch[] touches) { Input.touches = touches; }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void SetPlatform(RuntimePlatform platform, bool mobile, string dataPath)
        {
            Application.platform = platform;
            Application.isMobilePlatform = mobile;
            Application.dataPath = dataPath;
        }
    }
}
