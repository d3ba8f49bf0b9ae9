// Stand-in for UnityEngine.EventSystems (Unity UI's event system): EventSystem with `current` and
// the selected object, pointer event data, the handler interfaces, and ExecuteEvents, through which
// the host delivers pointer events (Click, Down, Up) to an object's handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        /// <summary>The enabled EventSystem, set when one becomes enabled (as in Unity).</summary>
        public static EventSystem current => systems.FirstOrDefault(s => s);

        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject => selected ? selected : null;

        protected virtual void OnEnable()
        {
            systems.RemoveAll(s => !s);
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected virtual void OnDisable() => systems.Remove(this);

        /// <summary>Makes selected the selected object (null for none).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null)
        {
            if (alreadySelecting) throw new Exception("Attempting to select " + selected + " while already selecting an object.");
            alreadySelecting = true;
            try { this.selected = selected; }
            finally { alreadySelecting = false; }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; } = InputButton.Left;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerClick { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    /// <summary>
    /// Sends events to the handlers on an object, as Unity's ExecuteEvents does, plus the host's way
    /// to act as the pointer: Click/Down/Up/Enter/Exit reach the first object up the hierarchy that
    /// handles the event, and only when the object is active and its canvas's GraphicRaycaster (if
    /// any) is enabled.
    /// </summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));

        public static T ValidateEventData<T>(BaseEventData data) where T : class =>
            data as T ?? throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");

        /// <summary>Calls the handler on every enabled component of target that implements T; true if one did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Player.Report(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>The first object from root up its parents that handles T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler =>
            go.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled);

        /// <summary>Executes on the first object up the hierarchy that handles T; returns it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            return handler != null && Execute(handler, eventData, functor) ? handler : null;
        }

        /// <summary>Whether the pointer can reach target: active, and the nearest GraphicRaycaster up its parents (if any) enabled.</summary>
        public static bool IsReachable(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            GraphicRaycaster raycaster = target.GetComponentInParent<GraphicRaycaster>();
            return raycaster == null || raycaster.enabled;
        }

        static PointerEventData Pointer(GameObject target) =>
            new PointerEventData(EventSystem.current) { pointerEnter = target };

        /// <summary>
        /// The host clicks target as the input module does: pointer down on the first handler up the
        /// hierarchy (or else the click handler) becomes the pressed object; pointer up goes to it;
        /// the click goes to it when it is also the click handler for target (a Button presses).
        /// Returns false when the pointer cannot reach target.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (!IsReachable(target)) return false;
            PointerEventData data = Pointer(target);
            data.pointerPress = ExecuteHierarchy(target, data, pointerDownHandler) ?? GetEventHandler<IPointerClickHandler>(target);
            Execute(data.pointerPress, data, pointerUpHandler);
            GameObject clickHandler = GetEventHandler<IPointerClickHandler>(target);
            if (clickHandler != null && clickHandler == data.pointerPress)
            {
                data.pointerClick = clickHandler;
                Execute(clickHandler, data, pointerClickHandler);
            }
            return true;
        }

        /// <summary>Clicks the GameObject of a component (a Button, a CustomButton...).</summary>
        public static bool Click(Component target) => target != null && Click(target.gameObject);

        /// <summary>The host presses the pointer on target (and holds it until PointerUp).</summary>
        public static bool PointerDown(GameObject target) =>
            IsReachable(target) && ExecuteHierarchy(target, Pointer(target), pointerDownHandler) != null;

        public static bool PointerUp(GameObject target) =>
            target != null && ExecuteHierarchy(target, Pointer(target), pointerUpHandler) != null;
    }
}
