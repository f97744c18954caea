// Part of the engine stand-in: UnityEngine.EventSystems — UIBehaviour, EventSystem (the current one,
// the selected object), the event data, the handler interfaces and ExecuteEvents. Nothing raycasts:
// events reach a component only through ExecuteEvents (the start's console sends the pointer's) or a
// direct call. Stand-in control:
// EventSystem.SetPointerOverGameObject(true) makes IsPointerOverGameObject answer true.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        GameObject selected;
        bool selecting;
        bool pointerOver;

        /// <summary>The first enabled EventSystem, or null.</summary>
        public static EventSystem current {
            get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject {
            get { return selected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one, as the engine does.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting) {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == this.selected) {
                return;
            }
            selecting = true;
            try {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
            } finally {
                selecting = false;
            }
        }

        internal bool alreadySelecting {
            get { return selecting; }
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOver;
        }

        /// <summary>Stand-in control: what IsPointerOverGameObject answers (false until set).</summary>
        public void SetPointerOverGameObject(bool over)
        {
            pointerOver = over;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public InputButton button { get; set; }

        public GameObject pointerDrag { get; set; }

        public bool dragging { get; set; }

        /// <summary>The camera of the press; the stand-in's canvases overlay the screen, so there is none.</summary>
        public Camera pressEventCamera {
            get { return null; }
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, e) => h.OnSubmit(e);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
        public static readonly EventFunction<IDropHandler> dropHandler = (h, e) => h.OnDrop((PointerEventData)e);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);

        /// <summary>The first object from <paramref name="root"/> up its parents that has an active handler of <typeparamref name="T"/>, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent) {
                if (Handlers<T>(t.gameObject).Count > 0) {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>Executes the event on the first object from <paramref name="root"/> up its parents that handles it; returns that object, or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        /// <summary>Calls the handler on each active and enabled component of <paramref name="target"/> that implements <typeparamref name="T"/>; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers) {
                try {
                    functor(handler, eventData);
                } catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy) {
                return handlers;
            }
            foreach (var component in target.GetComponents<Component>()) {
                var behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled)) {
                    handlers.Add((T)(object)component);
                }
            }
            return handlers;
        }
    }
}
