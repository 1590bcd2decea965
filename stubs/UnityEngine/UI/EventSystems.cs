// Stand-in for UnityEngine.EventSystems (and the Submit of Rewired's UI input module): selection, event data, handler interfaces, EventTrigger and the host's pointer/submit feed.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Enabled event systems register in a static list whose first live entry is current; selection
    /// changes send deselect then select, and the host helpers build event data and send pointer,
    /// submit and cancel events to the target's components, with presses, releases and clicks
    /// bubbling up to the nearest parent that handles them.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system is dropped, so this data has no selected object and no used flag,
        /// unlike Unity's.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable() => s_Systems.Add(this);
        protected override void OnDisable() => s_Systems.Remove(this);

        // The input module's part, as Rewired's UI input module does: the Menu map's Submit action submits the selected object.
        protected virtual void Update()
        {
            if (current == this && m_CurrentSelected && Rewired.ReInput.players.GetPlayer(0).GetButtonDown("Submit"))
                EventSystemHost.Submit(m_CurrentSelected);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            m_SelectionGuard = true;
            if (selected != m_CurrentSelected)
            {
                var data = new BaseEventData(this);
                EventDispatch.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(data));
                m_CurrentSelected = selected;
                EventDispatch.Execute<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            m_SelectionGuard = false;
        }
    }

    static class EventDispatch
    {
        // Calls f on every active-and-enabled component of target that implements T; true if any did.
        public static bool Execute<T>(GameObject target, Action<T> f)
        {
            if (!target) return false;
            var handlers = new List<T>();
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) handlers.Add(h);
            foreach (var h in handlers) f(h);
            return handlers.Count > 0;
        }

        // Sends to the nearest object from target up its parents that handles T, as a pointer press or click bubbles.
        public static GameObject ExecuteHierarchy<T>(GameObject target, Action<T> f)
        {
            for (var t = target ? target.transform : null; t; t = t.parent)
                if (Execute(t.gameObject, f)) return t.gameObject;
            return null;
        }
    }

    public static class EventSystemHost
    {
        static PointerEventData Pointer(PointerEventData.InputButton button) =>
            new PointerEventData(EventSystem.current) { button = button, position = HostInput.mousePosition };

        public static void Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var data = Pointer(button);
            EventDispatch.ExecuteHierarchy<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        public static void PointerDown(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var data = Pointer(button);
            EventDispatch.ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
        }

        public static void PointerUp(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var data = Pointer(button);
            EventDispatch.ExecuteHierarchy<IPointerUpHandler>(go, h => h.OnPointerUp(data));
        }

        // Entering or leaving an object enters or leaves each of its parents too.
        public static void PointerEnter(GameObject go)
        {
            // Parents the pointer is already over are entered again; Unity skips ancestors shared
            // with the object last hovered.
            var data = Pointer(PointerEventData.InputButton.Left);
            for (var t = go.transform; t; t = t.parent) EventDispatch.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
        }

        public static void PointerExit(GameObject go)
        {
            var data = Pointer(PointerEventData.InputButton.Left);
            for (var t = go.transform; t; t = t.parent) EventDispatch.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
        }

        public static void Submit(GameObject go)
        {
            var data = new BaseEventData(EventSystem.current);
            EventDispatch.Execute<ISubmitHandler>(go, h => h.OnSubmit(data));
        }

        public static void Cancel(GameObject go)
        {
            var data = new BaseEventData(EventSystem.current);
            EventDispatch.Execute<ICancelHandler>(go, h => h.OnCancel(data));
        }

        public static void Select(GameObject go) => EventSystem.current.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Only these nine of Unity's trigger types exist; drag, drop, scroll, move and the others are
    /// absent, so EventTrigger answers just these.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Select = 9, Deselect = 10, Submit = 15, Cancel = 16 }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
        public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
    }
}
