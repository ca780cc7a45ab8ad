// Stand-in for Unity's UnityEngine.Transform (hierarchy and real world/local maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected Transform() { }

        // Called after the parent changed (RectTransform etc.).
        internal virtual void CoreParentChanged() { }

        public bool hasChanged { get; set; } = true;

        /// <summary>
        /// Only this transform is flagged, so moving a parent leaves its descendants' hasChanged as
        /// it was; Unity also sets hasChanged on every descendant when a transform changes.
        /// </summary>
        void Changed() => hasChanged = true;

        // ---- hierarchy ----

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent is not null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount => m_children.Count;

        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && !p.CoreAlive)
            {
                p = null;
            }
            if (p == (object)m_parent)
            {
                return;
            }
            if (p is not null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                return;
            }
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            bool was = m_gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                m_localRotation = p is null ? wr : Quaternion.Inverse(p.rotation) * wr;
                m_localPosition = p is null ? wp : p.InverseTransformPoint(wp);
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Changed();
            CoreParentChanged();
            bool now = m_gameObject.activeInHierarchy;
            if (was != now)
            {
                CoreLoop.PropagateActive(m_gameObject, now);
            }
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        // Moves this transform under p (or to the root of its scene) with no maths and no messages.
        internal void SetParentRaw(Transform p)
        {
            SceneManagement.SceneData scene = root.m_gameObject.m_scene ?? SceneManagement.SceneData.Active;
            if (m_parent is not null)
            {
                m_parent.m_children.Remove(this);
            }
            else
            {
                m_gameObject.m_scene?.roots.Remove(m_gameObject);
            }
            m_gameObject.m_scene = null;
            m_parent = p;
            if (p is not null)
            {
                p.m_children.Add(this);
            }
            else
            {
                m_gameObject.m_scene = scene;
                scene.roots.Add(m_gameObject);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is not null; t = t.m_parent)
            {
                if (t == (object)parent)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                if (part == "..")
                {
                    t = t.m_parent;
                }
                else
                {
                    t = t.m_children.Find(c => c.name == part);
                }
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        public void DetachChildren()
        {
            while (m_children.Count > 0)
            {
                m_children[m_children.Count - 1].SetParent(null, true);
            }
        }

        public int GetSiblingIndex()
        {
            if (m_parent is not null)
            {
                return m_parent.m_children.IndexOf(this);
            }
            return m_gameObject.m_scene?.roots.IndexOf(m_gameObject) ?? 0;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent is not null)
            {
                Move(m_parent.m_children, this, index);
            }
            else if (m_gameObject.m_scene is not null)
            {
                Move(m_gameObject.m_scene.roots, m_gameObject, index);
            }
        }

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(index < 0 ? 0 : index > list.Count ? list.Count : index, item);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator()
        {
            // Index-based like Unity's: children moved away during the loop shift the ones after them.
            for (int i = 0; i < m_children.Count; i++)
            {
                yield return m_children[i];
            }
        }

        // ---- local ----

        public Vector3 localPosition
        {
            get => m_localPosition;
            set
            {
                m_localPosition = value;
                Changed();
            }
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set
            {
                m_localRotation = value;
                Changed();
            }
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set
            {
                m_localScale = value;
                Changed();
            }
        }

        public Vector3 localEulerAngles
        {
            get => m_localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---- world ----

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent is null ? m : m_parent.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => m_parent is null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition);
            set
            {
                m_localPosition = m_parent is null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value);
                Changed();
            }
        }

        public Quaternion rotation
        {
            get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
            set
            {
                m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
                Changed();
            }
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                if (m_parent is null)
                {
                    return m_localScale;
                }
                Matrix4x4 m = localToWorldMatrix;
                Quaternion inv = Quaternion.Inverse(rotation);
                Vector3 x = inv * m.MultiplyVector(Vector3.right);
                Vector3 y = inv * m.MultiplyVector(Vector3.up);
                Vector3 z = inv * m.MultiplyVector(Vector3.forward);
                return new Vector3(x.x, y.y, z.z);
            }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            m_localPosition = localPosition;
            m_localRotation = localRotation;
            Changed();
        }

        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation)
        {
            position = this.position;
            rotation = this.rotation;
        }

        public void GetLocalPositionAndRotation(out Vector3 localPosition, out Quaternion localRotation)
        {
            localPosition = m_localPosition;
            localRotation = m_localRotation;
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));

        public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);

        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));

        public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

        public Vector3 InverseTransformVector(float x, float y, float z) => InverseTransformVector(new Vector3(x, y, z));

        // ---- motion ----

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);

        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo is not null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z, Transform relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = m_localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
            {
                localRotation = m_localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }
    }
}
