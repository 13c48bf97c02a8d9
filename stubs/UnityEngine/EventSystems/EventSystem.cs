// Stand-in for UnityEngine.EventSystems: EventSystem (pointer-over-UI hit tests in screen pixels), event data, RaycastResult, UIBehaviour, BaseRaycaster and the click handler interface.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { }

    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public override string ToString() => "Name: " + (gameObject != null ? gameObject.name : "null") + "\nscreenPosition: " + screenPosition;
    }

    // current is the most recently enabled EventSystem component, else a built-in one that needs no GameObject.
    // Hit test: an active, enabled Graphic with raycastTarget whose RectTransform's world rect (UI world units are
    // screen pixels) contains the point, under no CanvasGroup with blocksRaycasts off and no disabled Canvas.
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        static EventSystem s_Fallback, s_Current;

        public static EventSystem current
        {
            get
            {
                if (s_Current) return s_Current;
                for (int i = s_Enabled.Count - 1; i >= 0; i--) if (s_Enabled[i]) return s_Enabled[i];
                // With nothing enabled Unity returns null rather than a built-in instance, and
                // among several enabled EventSystems Unity picks the first enabled rather than the
                // latest.
                return s_Fallback ??= new EventSystem();
            }
            set => s_Current = value;
        }

        internal override void OnEngineEnable() { s_Enabled.Remove(this); s_Enabled.Add(this); }
        internal override void OnEngineDisable() { s_Enabled.Remove(this); }

        // The mouse pointer (id -1, or any negative id) is the shared touch/mouse position; other ids are touch finger ids.
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// Hit-tests Graphics at the current pointer position; Unity asks its input module instead,
        /// which answers from that pointer's last raycast and gives false when there is no module.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            if (pointerId < 0) return HitTest(Input.mousePosition, null);
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                if (t.fingerId == pointerId) return HitTest(t.position, null);
            }
            return false;
        }

        // Hits ordered topmost first: higher Canvas sortingOrder, then later in draw (hierarchy) order.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<Graphic>();
            HitTest(eventData.position, hits);
            var keys = new Dictionary<Graphic, (int order, List<int> path)>();
            foreach (var g in hits) keys[g] = (CanvasOrder(g), DrawPath(g.transform));
            hits.Sort((a, b) =>
            {
                var ka = keys[a]; var kb = keys[b];
                if (ka.order != kb.order) return kb.order.CompareTo(ka.order);
                return -ComparePaths(ka.path, kb.path);
            });
            for (int i = 0; i < hits.Count; i++)
            {
                var g = hits[i];
                raycastResults.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = g.GetComponentInParent<GraphicRaycaster>(), index = i,
                    depth = hits.Count - i, sortingOrder = keys[g].order, screenPosition = eventData.position,
                    worldPosition = new Vector3(eventData.position.x, eventData.position.y, g.transform.position.z), worldNormal = Vector3.back
                });
            }
        }

        // With a list, collects every hit graphic; without, stops at the first.
        static bool HitTest(Vector2 point, List<Graphic> hits)
        {
            bool any = false;
            var corners = new Vector3[4];
            foreach (var g in FindObjectsOfType<Graphic>())
            {
                if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                var rt = g.transform as RectTransform;
                if (rt == null) continue;
                rt.GetWorldCorners(corners);
                float x0 = Math.Min(Math.Min(corners[0].x, corners[1].x), Math.Min(corners[2].x, corners[3].x));
                float x1 = Math.Max(Math.Max(corners[0].x, corners[1].x), Math.Max(corners[2].x, corners[3].x));
                float y0 = Math.Min(Math.Min(corners[0].y, corners[1].y), Math.Min(corners[2].y, corners[3].y));
                float y1 = Math.Max(Math.Max(corners[0].y, corners[1].y), Math.Max(corners[2].y, corners[3].y));
                // Tests the axis-aligned box around the corners, so a rotated rect can also hit
                // outside its shape; Unity tests the rect itself and applies raycast filters.
                if (point.x < x0 || point.x > x1 || point.y < y0 || point.y > y1) continue;
                if (!ReceivesRaycasts(g.transform)) continue;
                any = true;
                if (hits == null) return true;
                hits.Add(g);
            }
            return any;
        }

        static bool ReceivesRaycasts(Transform t)
        {
            bool groupsDone = false, canvasSeen = false;
            for (; t != null; t = t.parent)
            {
                if (!groupsDone)
                {
                    var cg = t.GetComponent<CanvasGroup>();
                    if (cg != null && cg.enabled)
                    {
                        if (!cg.blocksRaycasts) return false;
                        if (cg.ignoreParentGroups) groupsDone = true;
                    }
                }
                if (!canvasSeen)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) { if (!c.enabled) return false; canvasSeen = true; }
                }
            }
            return true;
        }

        static int CanvasOrder(Graphic g)
        {
            for (var t = g.transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && (c.overrideSorting || c.isRootCanvas)) return c.sortingOrder;
            }
            return 0;
        }

        // Root creation order, then sibling indices down to the object.
        static List<int> DrawPath(Transform t)
        {
            var path = new List<int>();
            for (; t.parent != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            path.Insert(0, t.gameObject.GetInstanceID());
            return path;
        }

        static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }
}
