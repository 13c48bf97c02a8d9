// Stand-in for UnityEngine.RectTransform: a Transform placed by anchors, pivot, anchoredPosition and sizeDelta inside its parent's rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Unity also names Left = 0; here that value has no name, yet
        /// SetInsetAndSizeFromParentEdge still treats (Edge)0 as the left edge, as Unity does.
        /// </summary>
        public enum Edge { Right = 1, Top = 2, Bottom = 3 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 anchoredPos;
        Vector2 sizeDeltaValue = new Vector2(100, 100);
        /// <summary>
        /// Unlike Unity, pivot and anchoredPosition have no public property here; anchoredPos
        /// changes only through localPosition, offsetMin, offsetMax, SetInsetAndSizeFromParentEdge
        /// and CopyLocal.
        /// </summary>
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => anchorMinValue; set { anchorMinValue = value; Invalidate(); } }
        public Vector2 anchorMax { get => anchorMaxValue; set { anchorMaxValue = value; Invalidate(); } }
        public Vector2 sizeDelta { get => sizeDeltaValue; set { sizeDeltaValue = value; Invalidate(); } }

        Rect ParentRect => parentRef is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        // Local-space rect: parent size times the anchor spread plus sizeDelta, placed around the pivot.
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
                float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        // Point in the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        internal override Vector3 GetLocalPosition()
        {
            var r = AnchorReference();
            return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            var r = AnchorReference();
            anchoredPos = new Vector2(v.x - r.x, v.y - r.y);
            localPos = new Vector3(0, 0, v.z);
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPos.x - sizeDeltaValue.x * pivotValue.x, anchoredPos.y - sizeDeltaValue.y * pivotValue.y);
            set
            {
                var cur = offsetMin;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x - dx, sizeDeltaValue.y - dy);
                anchoredPos = new Vector2(anchoredPos.x + dx * (1 - pivotValue.x), anchoredPos.y + dy * (1 - pivotValue.y));
                Invalidate();
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPos.x + sizeDeltaValue.x * (1 - pivotValue.x), anchoredPos.y + sizeDeltaValue.y * (1 - pivotValue.y));
            set
            {
                var cur = offsetMax;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x + dx, sizeDeltaValue.y + dy);
                anchoredPos = new Vector2(anchoredPos.x + dx * pivotValue.x, anchoredPos.y + dy * pivotValue.y);
                Invalidate();
            }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            float p = vertical ? pivotValue.y : pivotValue.x;
            float pos = end ? -inset - size * (1 - p) : inset + size * p;
            if (vertical)
            {
                anchorMinValue.y = a; anchorMaxValue.y = a;
                sizeDeltaValue.y = size; anchoredPos.y = pos;
            }
            else
            {
                anchorMinValue.x = a; anchorMaxValue.x = a;
                sizeDeltaValue.x = size; anchoredPos.x = pos;
            }
            Invalidate();
        }

        // Corners of the rect in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            // A null array or one shorter than four throws here; Unity logs an error and returns
            // without filling it.
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (!(src is RectTransform s)) return;
            anchorMinValue = s.anchorMinValue;
            anchorMaxValue = s.anchorMaxValue;
            anchoredPos = s.anchoredPos;
            sizeDeltaValue = s.sizeDeltaValue;
            pivotValue = s.pivotValue;
        }
    }
}
