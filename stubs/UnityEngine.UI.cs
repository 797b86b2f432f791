// Stand-in for the engine's UI packages (UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.UI) and TextMesh Pro's input field (TMPro): the members that the plug-in calls,
// with the selection, events, scrollbar values and content sizing that its jobs rest on. Nothing
// is drawn and no pointer is read: a press or release is the call that the input module makes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        // Read by the plug-in's SelectionGuardPatch through reflection.
#pragma warning disable CS0414
        private bool m_SelectionGuard;
#pragma warning restore CS0414

        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake() => current = this;

        private void OnDestroy()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Changes the selection with m_SelectionGuard set; the selectable that loses it is told so.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            m_SelectionGuard = true;
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null && previous != selected) previous.GetComponent<Selectable>()?.OnDeselect(pointer);
            m_SelectionGuard = false;
        }
    }

    public enum EventTriggerType { PointerUp, PointerDown }

    public class EventTrigger : MonoBehaviour
    {
        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public List<Entry> triggers { get; } = new List<Entry>();

        /// <summary>A press over this object.</summary>
        public void OnPointerDown(BaseEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        /// <summary>A release over this object.</summary>
        public void OnPointerUp(BaseEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(eventData);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None, Automatic }

        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, BottomToTop }

        private float currentValue;
        private float currentSize = 0.2f;

        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float size
        {
            get => currentSize;
            set => currentSize = Mathf.Clamp01(value);
        }

        /// <summary>Clamped to 0..1; a change is handed to onValueChanged.</summary>
        public float value
        {
            get => currentValue;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == currentValue) return;
                currentValue = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => currentValue = Mathf.Clamp01(input);
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public float verticalNormalizedPosition { get; set; }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        /// <summary>
        /// With a preferred vertical fit, the height becomes the layout group's top and bottom
        /// padding, plus the children's heights and the spacing between them.
        /// </summary>
        internal void Fit()
        {
            if (verticalFit != FitMode.PreferredSize || !(transform is RectTransform rt)) return;
            float height = 0f;
            for (int i = 0; i < rt.childCount; i++)
            {
                if (rt.GetChild(i) is RectTransform child) height += child.rect.height;
            }
            VerticalLayoutGroup layout = GetComponent<VerticalLayoutGroup>();
            if (layout != null)
            {
                height += layout.padding.top + layout.padding.bottom + layout.spacing * Math.Max(0, rt.childCount - 1);
            }
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + height - rt.rect.height);
        }
    }
}

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        private bool activated;
        private bool activateNextUpdate;
        private int anchor;
        private int caret;

        public string text { get; set; } = "";
        /// <summary>Setting the caret also moves the selection's anchor there, selecting nothing.</summary>
        public int caretPosition { get => caret; set => caret = anchor = value; }
        /// <summary>Where the selected text starts; equal to the caret while nothing is selected.</summary>
        public int selectionAnchorPosition => anchor;
        public bool onFocusSelectAll { get; set; } = true;

        /// <summary>True once activated, for as long as the field stays the EventSystem's selection.</summary>
        public bool isFocused => activated && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        /// <summary>Only asks for activation; the field activates in its next LateUpdate.</summary>
        public void ActivateInputField() => activateNextUpdate = true;

        /// <summary>
        /// The asked-for activation of a field not yet focused. It reads onFocusSelectAll now, and
        /// when that is set, selects the whole text.
        /// </summary>
        private void LateUpdate()
        {
            if (!activateNextUpdate) return;
            activateNextUpdate = false;
            if (isFocused) return;
            activated = true;
            if (onFocusSelectAll)
            {
                anchor = 0;
                caret = text.Length;
            }
        }

        public override void OnDeselect(BaseEventData eventData) => activated = false;
    }
}
