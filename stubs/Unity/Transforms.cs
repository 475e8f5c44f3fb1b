// Stand-in for UnityEngine's Transform and RectTransform: a tree with sibling order, and RectTransform geometry from
// anchors, pivot, sizeDelta and anchoredPosition through the parents (no rotation or scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 local;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public virtual Vector3 localPosition { get => local; set => local = value; }
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.Children.Remove(this);
            parentTransform = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void SetSiblingIndex(int index)
        {
            // A transform without a parent keeps its place here, unlike Unity, which reorders root
            // objects among the others in their scene.
            if (parentTransform == null) return;
            parentTransform.Children.Remove(this);
            parentTransform.Children.Insert(Mathf.Clamp(index, 0, parentTransform.Children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// Only the parents' positions are added up, unlike Unity, which also applies each parent's
        /// rotation and scale to the point.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + point;
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 inParent = parentTransform == null ? world : parentTransform.InverseTransformPoint(world);
            return inParent - localPosition;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }

        // The parent's rect, or, at the top, an area as large as the size given.
        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0, 0, 0, 0);

        public Vector2 size
        {
            get
            {
                Rect area = ParentRect;
                return new Vector2((anchorMax.x - anchorMin.x) * area.width + sizeDelta.x, (anchorMax.y - anchorMin.y) * area.height + sizeDelta.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 whole = size;
                return new Rect(-pivot.x * whole.x, -pivot.y * whole.y, whole.x, whole.y);
            }
        }

        // Where the pivot sits in the parent's space when anchoredPosition is zero.
        private Vector2 AnchorPoint
        {
            get
            {
                Rect area = ParentRect;
                Vector2 min = new Vector2(area.xMin + anchorMin.x * area.width, area.yMin + anchorMin.y * area.height);
                Vector2 max = new Vector2(area.xMin + anchorMax.x * area.width, area.yMin + anchorMax.y * area.height);
                return new Vector2(Mathf.LerpUnclamped(min.x, max.x, pivot.x), Mathf.LerpUnclamped(min.y, max.y, pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 at = AnchorPoint + anchoredPosition; return new Vector3(at.x, at.y, 0); }
            set => anchoredPosition = (Vector2)value - AnchorPoint;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // An array shorter than four throws here, unlike Unity, which logs an error and leaves
            // the array unfilled.
            Rect area = rect;
            corners[0] = TransformPoint(new Vector3(area.xMin, area.yMin));
            corners[1] = TransformPoint(new Vector3(area.xMin, area.yMax));
            corners[2] = TransformPoint(new Vector3(area.xMax, area.yMax));
            corners[3] = TransformPoint(new Vector3(area.xMax, area.yMin));
        }
    }
}
