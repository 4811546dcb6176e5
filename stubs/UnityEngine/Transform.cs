// Stand-in for Unity's UnityEngine.Transform, RectTransform and RectTransformUtility: 2D layout with translation and scale, no rotation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, scale and place in the hierarchy. World = parent's world transform applied to local.</summary>
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        // Rotation is not modelled: always identity.
        public Quaternion localRotation
        {
            get => Quaternion.identity;
            set { }
        }

        public Quaternion rotation
        {
            get => Quaternion.identity;
            set { }
        }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 position) => this.position + TransformVector(position);

        public Vector3 InverseTransformPoint(Vector3 position) => InverseTransformVector(position - this.position);

        public Vector3 TransformVector(Vector3 vector) => Vector3.Scale(lossyScale, vector);

        public Vector3 InverseTransformVector(Vector3 vector) => Div(vector, lossyScale);

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent is not null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount => _children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under the parent (last child); keeps world position and scale when asked, else the local values.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            Relink(parent);
            if (worldPositionStays)
            {
                _localScale = parent is null ? worldScale : Div(worldScale, parent.lossyScale);
                position = worldPosition;
            }
            gameObject.SyncTree();
        }

        public Transform GetChild(int index) => _children[index];

        public int GetSiblingIndex() => _parent is null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent is null)
            {
                return;
            }
            List<Transform> siblings = _parent._children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>True for the parent itself or any of its descendants.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is not null; t = t._parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A direct child by name, or a descendant by a "a/b/c" path.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t._children.Find(c => c.name == part);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>The direct children.</summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal virtual Vector3 GetLocalPosition() => _localPosition;

        internal virtual void SetLocalPosition(Vector3 value) => _localPosition = value;

        internal void Relink(Transform parent)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    /// <summary>
    /// A UI Transform placed by anchors: the local position is the parent rect's point at
    /// lerp(anchorMin, anchorMax, pivot) (relative to the parent's pivot) plus anchoredPosition.
    /// </summary>
    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        /// <summary>Size = parent size * (anchorMax - anchorMin) + sizeDelta, placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = _parent is RectTransform p ? p.rect.size : Vector2.zero;
                Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 delta = value - offsetMin;
                sizeDelta -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - pivot);
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 delta = value - offsetMax;
                sizeDelta += delta;
                anchoredPosition += Vector2.Scale(delta, pivot);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right corners in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference() + anchoredPosition;
            return new Vector3(p.x, p.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
            _localPosition.z = value.z;
        }

        // A parent without a RectTransform counts as a zero-size rect at its origin.
        private Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform p))
            {
                return Vector2.zero;
            }
            Rect r = p.rect;
            Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(r.x + a.x * r.width, r.y + a.y * r.height);
        }
    }

    /// <summary>Screen-space tests on RectTransforms.</summary>
    public static partial class RectTransformUtility
    {
        /// <summary>True when the point lies inside the rect's world corners (overlay canvas: world is screen, cam unused).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x
                && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
