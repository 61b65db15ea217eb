// Stand-in for Unity's Transform and RectTransform (UnityEngine): the hierarchy (parent, children,
// sibling order, Find by path) and position, rotation and scale as plain values with plain maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;
        private Vector3 _localEuler;
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        internal void CopyFrom(Transform other)
        {
            _parent = other._parent;
            children.AddRange(other.children);
            _localPosition = other._localPosition;
            _localEuler = other._localEuler;
            _localScale = other._localScale;
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (Transform t = p; t != null; t = t._parent)
                if (t == this) { Debug.LogError("Cannot make " + name + " a child of itself"); return; }
            Vector3 pos = position, euler = eulerAngles, scale = lossyScale;
            bool wasActive = go.activeInHierarchy;
            Transform oldRoot = root;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            else go.kept = oldRoot.go.kept;
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = euler;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive) EngineLoop.Activate(go);
            else if (wasActive && !nowActive) EngineLoop.Deactivate(go);
        }

        /// <summary>
        /// A root transform always gives 0 here, and SetSiblingIndex on a root does nothing (the
        /// return below); Unity keeps root objects in an order within their scene, which these
        /// calls read and change.
        /// </summary>
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>A child by name, or a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.children)
                    if (c.name == part) { next = c; break; }
                if (next == null && current.go.placeholder) next = Placeholders.Child(current.go, part).transform;
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string path) { return Find(path); }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        /// <summary>
        /// The Euler angles are stored and given back exactly as set, so -90 reads back as -90 (on
        /// a root, eulerAngles does the same); Unity stores a rotation and reads angles back in [0,
        /// 360), so -90 comes back as 270.
        /// </summary>
        public Vector3 localEulerAngles { get { return _localEuler; } set { _localEuler = value; } }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(_localEuler); }
            set { _localEuler = value.eulerAngles; }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return _parent == null ? _localEuler : rotation.eulerAngles; }
            set
            {
                if (_parent == null) _localEuler = value;
                else rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (_parent == null) return _localScale;
                Vector3 p = _parent.lossyScale;
                return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 s = new Vector3(point.x * _localScale.x, point.y * _localScale.y, point.z * _localScale.z);
            Vector3 inParent = _localPosition + localRotation * s;
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 r = Quaternion.Inverse(localRotation) * (inParent - _localPosition);
            return new Vector3(Div(r.x, _localScale.x), Div(r.y, _localScale.y), Div(r.z, _localScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Translate(float x, float y, float z) { position = position + rotation * new Vector3(x, y, z); }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Plainly the x and y of localPosition.</summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Always centred on the transform, from sizeDelta alone: a sizeDelta of (100, 100) gives x
        /// and y of -50. Unity derives rect from the anchors and pivot as well, and agrees with
        /// this only for a centred pivot.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }
    }
}
