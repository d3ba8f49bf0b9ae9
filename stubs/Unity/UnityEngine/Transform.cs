// Stand-in for UnityEngine.Transform and RectTransform: parent, children in sibling order, local
// position, rotation and scale (world values composed from the parents), RectTransform sizes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value : Inverse(_parent, value);
        }

        static Vector3 Inverse(Transform p, Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(p.rotation) * (world - p.position);
            Vector3 s = p.lossyScale;
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentInternal(newParent, -1);
            // A RectTransform keeps its local values, not its world position, whereas Unity keeps
            // a RectTransform in place when worldPositionStays is true.
            if (worldPositionStays && !(this is RectTransform)) { position = pos; rotation = rot; }
            GameObject go = gameObject;
            if (newParent != null)
            {
                if (newParent.gameObject.prefab && !go.prefab) Prefab.Mark(go, true);
                go.SetScene(newParent.gameObject.scene);
            }
            else if (!go.prefab) go.SetScene(SceneManager.activeScene);
            if (go.prefab) return;
            bool isActive = go.activeInHierarchy;
            if (wasActive && !isActive) { go.activeSelfValue = true; Player.DeactivateTree(go); }
            else if (!wasActive && isActive) go.PropagateActivation();
        }

        internal void SetParentInternal(Transform newParent, int index)
        {
            _parent?.children.Remove(this);
            _parent = newParent;
            if (newParent == null) return;
            if (index < 0 || index > newParent.children.Count) newParent.children.Add(this);
            else newParent.children.Insert(index, this);
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            Transform p = _parent;
            p.children.Remove(this);
            p.children.Insert(Math.Max(0, Math.Min(index, p.children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Stored apart from sizeDelta and anchoredPosition, whereas in Unity offsetMin and
        /// offsetMax are derived from those values and setting them changes those values.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>
        /// Built from sizeDelta and pivot only, ignoring anchors and parent size, whereas Unity's
        /// rect adds the stretched anchor span to sizeDelta. SetSizeWithCurrentAnchors likewise
        /// writes sizeDelta directly here.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public enum Axis { Horizontal = 0, Vertical = 1 }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                offsetMin = r.offsetMin;
                offsetMax = r.offsetMax;
            }
        }
    }
}
