// Stand-in for UnityEngine.EventSystems: the handler interfaces, the event data, the EventSystem's
// raycast over the UI Graphics, ExecuteEvents dispatch, and a pointer input module that the host and
// tests drive through Loop.Click and Loop.Drag.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        internal bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class BaseEventData
    {
        internal BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        internal GameObject selected;

        /// <summary>The enabled EventSystem (the first one enabled, unless set).</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        void OnDisable() => systems.Remove(this);
        internal static void Reset() => systems.Clear();

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => this.selected = selected;

        /// <summary>The raycast-target Graphics under eventData.position, top-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Raycast(eventData.position).Select(go => new RaycastResult { gameObject = go }));
        }

        /// <summary>
        /// Every Canvas draws its Graphics in hierarchy order, later ones on top; overlay canvases are
        /// above the others, then a higher sortingOrder is on top. An overlay canvas is in screen pixels;
        /// any other is seen through its own camera (worldCamera), else the main camera.
        /// </summary>
        internal static List<GameObject> Raycast(Vector2 position)
        {
            var roots = Loop.SceneObjects().Where(o => o.transform.parent == null);
            var hits = new List<(GameObject go, bool overlay, int order, int index)>();
            int index = 0;
            foreach (var g in roots.SelectMany(r => r.GetComponentsInChildren<Graphic>(false)))
            {
                index++;
                if (!g.raycastTarget || !g.IsActive()) continue;
                var canvases = new List<Canvas>();
                for (var t = g.transform; t != null; t = t.parent) canvases.AddRange(t.gameObject.GetComponents<Canvas>());
                if (canvases.Count == 0 || canvases.Any(c => !c.enabled)) continue;
                var canvas = canvases[canvases.Count - 1];
                bool overlay = canvas.renderMode == RenderMode.ScreenSpaceOverlay;
                var camera = overlay ? null : canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, position, camera)) continue;
                hits.Add((g.gameObject, overlay, canvas.sortingOrder, index));
            }
            return hits.OrderByDescending(h => h.overlay).ThenByDescending(h => h.order).ThenByDescending(h => h.index)
                .Select(h => h.go).ToList();
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static PointerEventData Pointer(BaseEventData data) =>
            data as PointerEventData ?? throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting PointerEventData");

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(Pointer(d));
        internal static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(Pointer(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(Pointer(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(Pointer(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(Pointer(d));

        static Component[] Handlers<T>(GameObject target) =>
            target == null || !target.activeInHierarchy ? new Component[0]
                : target.components.Where(c => c is T && !c.destroyed && (!(c is Behaviour b) || b.enabled)).ToArray();

        /// <summary>Calls the function on every active component of the target that handles T; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var c in handlers)
            {
                try { functor((T)(object)c, eventData); }
                catch (Exception e) { Loop.Report(e); }
            }
            return handlers.Length > 0;
        }

        /// <summary>Executes on the object or the first of its parents that handles T; returns that object.</summary>
        internal static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, functor)) return t.gameObject;
            return null;
        }

        /// <summary>The object or the first of its parents that handles T.</summary>
        internal static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// The pointer input module's part, as Unity's standalone module does it: press on the top-most
    /// UI object under the pointer, bubbling to the first handler; a drag begins once the pointer has
    /// moved the drag threshold; a click on release over the same handler when no drag began. Where no
    /// UI is under the pointer, the mouse button goes down and up through Input instead (OnMouse*).
    /// One frame passes between steps.
    /// </summary>
    internal static class PointerInput
    {
        const float Frame = 1f / 30f;
        const float DragThreshold = 10f;

        static GameObject TopHit(Vector2 position)
        {
            if (EventSystem.current == null) return null;
            return EventSystem.Raycast(position).FirstOrDefault();
        }

        internal static void Click(Vector2 point) => Drag(point, point, 0);

        internal static void Drag(Vector2 from, Vector2 to, int steps)
        {
            // As on a device: a pointer that starts off the screen reaches nothing.
            if (from.x < 0 || from.x > Screen.width || from.y < 0 || from.y > Screen.height) return;
            Input.Set(from, false);
            var hit = TopHit(from);
            if (hit == null)
            {
                Input.Set(from, true);
                Loop.Tick(Frame);
                for (int i = 1; i <= steps; i++)
                {
                    Input.Set(Vector2.Lerp(from, to, (float)i / steps), true);
                    Loop.Tick(Frame);
                }
                Input.Set(to, false);
                Loop.Tick(Frame);
                return;
            }

            var data = new PointerEventData(EventSystem.current) { position = from };
            var press = ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler)
                        ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            var dragTarget = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
            bool dragging = false;
            Loop.Tick(Frame);
            for (int i = 1; i <= steps; i++)
            {
                Input.Set(Vector2.Lerp(from, to, (float)i / steps), false);
                data.position = Input.mousePosition;
                if (dragTarget == null) { Loop.Tick(Frame); continue; }
                if (!dragging && (data.position - from).sqrMagnitude >= DragThreshold * DragThreshold)
                {
                    dragging = true;
                    ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.beginDragHandler);
                }
                if (dragging) ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.dragHandler);
                Loop.Tick(Frame);
            }
            data.position = to;
            if (!dragging && press != null && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(TopHit(to)))
                ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
            if (dragging) ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.endDragHandler);
        }
    }
}
