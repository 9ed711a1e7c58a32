// Stand-in for the Unity engine's UI and event system (not the engine itself): UI components keep
// their state, buttons call their listeners, and raycasts hit the graphics under a screen point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> persistent = new List<UnityAction>(), listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>Host member: a listener set in the inspector; Instantiate copies these only.</summary>
        public void AddPersistentListener(UnityAction call) { persistent.Add(call); }
        /// <summary>Removes the listeners added at run time.</summary>
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in persistent.Concat(listeners).ToArray()) a(); }
        internal void CopyPersistent(UnityEvent from) { persistent.AddRange(from.persistent); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public bool raycastTarget = true;
    }

    public class Text : Graphic
    {
        string _text = string.Empty;
        public Font font;
        public int fontSize = 14;
        public string text
        {
            get { return _text; }
            set { if (_text != value && Engine.Trace != null) Engine.Trace(name + ": " + value); _text = value; }
        }
        /// <summary>One line of fontSize per line of text.</summary>
        public float preferredHeight { get { return (_text.Split('\n').Length) * fontSize; } }
    }

    public class Image : Graphic { public Sprite sprite; }
    public class RawImage : Graphic { public Texture texture; }

    public class Selectable : Behaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        internal override void Cloned() { var e = new ButtonClickedEvent(); e.CopyPersistent(onClick); onClick = e; }
    }

    public class InputField : Selectable
    {
        string _text = string.Empty;
        public string text
        {
            get { return _text; }
            set { if (_text != value && Engine.Trace != null) Engine.Trace(name + ": " + value); _text = value; }
        }
    }

    public class Toggle : Selectable { public bool isOn; }
    public class Slider : Selectable { public float value; }
    public class Dropdown : Selectable { public int value; }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition;
        public Vector2 normalizedPosition;
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;
        public static EventSystem current { get { return _current; } internal set { _current = value; } }

        void Awake() { _current = this; }

        /// <summary>The enabled UI graphics (under RectTransforms) whose rectangle (position ± sizeDelta/2, times the scales
        /// above it) holds the point, topmost (drawn last) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity's EventSystem.RaycastAll clears the result list first. This stub only appends,
            // and it orders hits by draw order rather than by canvas and depth.
            var drawn = new List<Graphic>();
            foreach (GameObject root in Engine.Roots) Collect(root.transform, drawn);
            for (int i = drawn.Count - 1; i >= 0; i--)
            {
                var rt = drawn[i].transform as RectTransform;
                if (rt == null) continue;
                float sx = 1, sy = 1;
                for (Transform t = rt; t != null; t = t.parent) { sx *= t.localScale.x; sy *= t.localScale.y; }
                // The rectangle is centred on position, so pivot and anchors are ignored, and no
                // Canvas is required, unlike Unity.
                Vector3 c = rt.position;
                Vector2 p = eventData.position;
                if (Math.Abs(p.x - c.x) <= Math.Abs(rt.sizeDelta.x * sx) / 2 && Math.Abs(p.y - c.y) <= Math.Abs(rt.sizeDelta.y * sy) / 2)
                    raycastResults.Add(new RaycastResult { gameObject = drawn[i].gameObject });
            }
        }

        static void Collect(Transform t, List<Graphic> drawn)
        {
            if (!t.gameObject.activeSelf || t.parent != null && !(t is RectTransform)) return;
            foreach (Component c in t.gameObject.components)
            {
                var g = c as Graphic;
                if (g != null && g.enabled && g.raycastTarget) drawn.Add(g);
            }
            foreach (Transform child in t.children) Collect(child, drawn);
        }

        /// <summary>
        /// Unity answers this from the input module's last pointer data. This stub raycasts afresh
        /// at Input.mousePosition on each call.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }
    }
}
