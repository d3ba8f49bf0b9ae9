// Stand-in for Unity UI's interactive components (UnityEngine.UI): Selectable with interactable,
// navigation links (explicit, or found from the positions like Unity's automatic navigation) and
// selection through the EventSystem; Button (pressed by a pointer click when active and
// interactable; hosts call Click()); Slider; the legacy InputField; ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] bool m_Interactable = true;

        /// <summary>The enabled Selectables, in the order they were enabled.</summary>
        public static List<Selectable> allSelectables
        {
            get
            {
                s_Selectables.RemoveAll(s => !s);
                return new List<Selectable>(s_Selectables);
            }
        }

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        /// <summary>Turning it off drops the selection if this object held it.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Only the stored flag counts here. Unity's IsInteractable also returns false when a
        /// parent CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected virtual void OnEnable()
        {
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
        }

        protected virtual void OnDisable() => s_Selectables.Remove(this);

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>A press selects the object (Unity's Selectable.OnPointerDown).</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, new Vector3(0, 1, 0));
        public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, new Vector3(0, -1, 0));
        public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1, 0, 0));
        public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector3(1, 0, 0));

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDirection)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) == 0) return null;
            return FindSelectable(transform.rotation * localDirection);
        }

        /// <summary>
        /// Unity's automatic navigation: among the other interactable Selectables, the one whose
        /// center lies most along dir from this one's rect edge, nearer ones scoring higher.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir / dir.magnitude;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 from = WorldPoint(transform, PointOnRectEdge(transform as RectTransform, localDir));
            float best = float.NegativeInfinity;
            Selectable pick = null;
            foreach (Selectable sel in allSelectables)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 center = sel.transform is RectTransform r ? (Vector3)r.rect.center : Vector3.zero;
                Vector3 v = WorldPoint(sel.transform, center) - from;
                float dot = dir.x * v.x + dir.y * v.y + dir.z * v.z;
                if (dot <= 0) continue;
                float score = dot / (v.x * v.x + v.y * v.y + v.z * v.z);
                if (score > best) { best = score; pick = sel; }
            }
            return pick;
        }

        static Vector3 WorldPoint(Transform t, Vector3 local) => t.position + t.rotation * Vector3.Scale(t.lossyScale, local);

        static Vector3 PointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            float m = Math.Max(Math.Abs(dir.x), Math.Abs(dir.y));
            if (m > 0) dir = dir / m;
            Rect r = rect.rect;
            return r.center + new Vector2(r.width * dir.x * 0.5f, r.height * dir.y * 0.5f);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        /// <summary>
        /// The host clicks the button with the pointer (ExecuteEvents.Click on its object: every click
        /// handler there runs; onClick only when active and interactable). True when onClick ran.
        /// </summary>
        public bool Click()
        {
            bool pressable = IsActive() && IsInteractable();
            return ExecuteEvents.Click(gameObject) && pressable;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }

        /// <summary>Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change fires onValueChanged.</summary>
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    /// <summary>The legacy UI input field: setting text fires onValueChanged.</summary>
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                // Here any text is stored as given, null becoming empty. Unity's InputField first
                // truncates it to characterLimit and validates it against the content type.
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        float m_Vertical = 1f;

        /// <summary>The scroll position: 0 is the bottom, 1 the top.</summary>
        public float verticalNormalizedPosition { get => m_Vertical; set => m_Vertical = Mathf.Clamp01(value); }
    }
}
