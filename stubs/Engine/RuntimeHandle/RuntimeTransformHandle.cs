// Stand-in for NewRuntimeHandle's RuntimeTransformHandle (a runtime move/rotate/scale gizmo). It follows its target
// and carries one collider per axis (children "X", "Y", "Z": a box along each arrow; for rotation a flat ring of
// radius 1, so the ring is hit and what lies inside it is not), so raycasts find it. A left-button press on a part (the pointer ray against the arrow boxes, or passing within 10%
// of a rotation ring of radius 1; in LateUpdate after the scene's Update) starts a drag: the target moves along the axis, turns about it or scales along it with the pointer,
// snapped by positionSnap / rotationSnap / scaleSnap, and startedDraggingHandle, isDraggingHandle (each frame) and
// endedDraggingHandle fire. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace NewRuntimeHandle
{
    /// <summary>
    /// Start snaps the handle onto its target and builds the axis colliders. Each LateUpdate
    /// rebuilds those colliders whenever type or axes differ from what was last built. While the
    /// handle is idle, LateUpdate keeps it on the target and tests a new press. While a drag is
    /// active, it applies the pointer each frame until the button is released. A drag's state is
    /// dragAxis (-1 when idle) plus the start position, rotation, scale, axis parameter and plane
    /// vector, all captured at the press. Each frame's change is computed from those captured
    /// values rather than added to the previous frame's result.
    /// </summary>
    public enum HandleType
    {
        POSITION, ROTATION, SCALE
    }

    public enum HandleAxes
    {
        X, Y, Z, XY, XZ, YZ, XYZ
    }

    public enum HandleSpace
    {
        LOCAL, WORLD
    }

    public enum HandleSnappingType
    {
        RELATIVE, ABSOLUTE
    }

    public class RuntimeTransformHandle : MonoBehaviour
    {
        public Transform target;
        public HandleType type = HandleType.POSITION;
        public HandleAxes axes = HandleAxes.XYZ;
        public HandleSpace space = HandleSpace.LOCAL;
        public HandleSnappingType snappingType = HandleSnappingType.RELATIVE;
        public Vector3 positionSnap = Vector3.zero;
        public float rotationSnap = 0f;
        public Vector3 scaleSnap = Vector3.zero;
        public Camera handleCamera;

        public UnityEvent startedDraggingHandle = new UnityEvent();
        public UnityEvent isDraggingHandle = new UnityEvent();
        public UnityEvent endedDraggingHandle = new UnityEvent();

        private readonly List<(Collider collider, int axis)> parts = new List<(Collider, int)>();
        private HandleType builtType;
        private HandleAxes builtAxes;
        private bool built;
        private int dragAxis = -1;
        private Vector3 dragDirection, startPosition, startScale, startVector;
        private Quaternion startRotation;
        private float startParameter;

        public bool isDragging => dragAxis >= 0;

        public static RuntimeTransformHandle Create(Transform target, HandleType handleType)
        {
            var handle = new GameObject("RuntimeTransformHandle").AddComponent<RuntimeTransformHandle>();
            handle.target = target;
            handle.type = handleType;
            return handle;
        }

        private void Start()
        {
            if (target == null)
            {
                target = transform;
            }
            Follow();
            Build();
        }

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }
            if (!built || builtType != type || builtAxes != axes)
            {
                Build();
            }
            var camera = handleCamera != null ? handleCamera : Camera.main;
            if (!isDragging)
            {
                Follow();
                if (camera != null && Input.GetMouseButtonDown(0))
                {
                    TryBeginDrag(camera.ScreenPointToRay(Input.mousePosition));
                }
                return;
            }
            if (camera != null && Input.GetMouseButton(0))
            {
                Drag(camera.ScreenPointToRay(Input.mousePosition));
                Follow();
                isDraggingHandle.Invoke();
            }
            else
            {
                dragAxis = -1;
                Follow();
                endedDraggingHandle.Invoke();
            }
        }

        private void OnDisable()
        {
            if (isDragging)
            {
                dragAxis = -1;
                endedDraggingHandle.Invoke();
            }
        }

        private void Follow()
        {
            if (target == null || target == transform)
            {
                return;
            }
            transform.position = target.position;
            transform.rotation = space == HandleSpace.LOCAL ? target.rotation : Quaternion.identity;
        }

        private void Build()
        {
            foreach (var part in parts)
            {
                if (part.collider != null)
                {
                    Destroy(part.collider.gameObject);
                }
            }
            parts.Clear();
            var names = axes.ToString();
            for (var axis = 0; axis < 3; axis++)
            {
                if (!names.Contains("XYZ"[axis]))
                {
                    continue;
                }
                var child = new GameObject("XYZ"[axis].ToString());
                child.layer = gameObject.layer;
                child.tag = gameObject.tag;
                child.transform.SetParent(transform, false);
                var along = Vector3.zero;
                along[axis] = 1f;
                if (type == HandleType.ROTATION)
                {
                    parts.Add((Ring(child, axis), axis));
                    continue;
                }
                var box = child.AddComponent<BoxCollider>();
                box.center = along * 0.55f;
                box.size = Vector3.one * 0.2f + along * 0.9f;
                parts.Add((box, axis));
            }
            builtType = type;
            builtAxes = axes;
            built = true;
        }

        // The rotation part's collider: a ring from radius 0.9 to 1.1 about the axis, 0.1 thick (its two faces).
        private static MeshCollider Ring(GameObject part, int axis)
        {
            const int segments = 32;
            var vertices = new Vector3[segments * 4];
            var triangles = new int[segments * 12];
            var along = Vector3.zero;
            along[axis] = 0.05f;
            for (var i = 0; i < segments * 2; i++)
            {
                var angle = (i % segments) * 2f * Mathf.PI / segments;
                var direction = Vector3.zero;
                direction[(axis + 1) % 3] = Mathf.Cos(angle);
                direction[(axis + 2) % 3] = Mathf.Sin(angle);
                var face = i < segments ? along : -along;
                vertices[i * 2] = direction * 0.9f + face;
                vertices[i * 2 + 1] = direction * 1.1f + face;
                int first = i < segments ? 0 : segments * 2;
                int a = i * 2, b = a + 1, c = first + (a + 2 - first) % (segments * 2), d = c + 1;
                new[] { a, b, c, c, b, d }.CopyTo(triangles, i * 6);
            }
            var mesh = new Mesh { name = "RotationRing", vertices = vertices, triangles = triangles };
            mesh.RecalculateBounds();
            var collider = part.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            return collider;
        }

        private void TryBeginDrag(Ray ray)
        {
            var best = float.MaxValue;
            foreach (var (collider, axis) in parts)
            {
                if (collider == null || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type == HandleType.ROTATION)
                {
                    // A ring of radius 1 (handle scale) about the axis: the pointer must pass near the ring itself.
                    var normal = Vector3.zero;
                    normal[axis] = 1f;
                    var plane = new Plane(transform.TransformDirection(normal).normalized, transform.position);
                    var radius = Mathf.Max(transform.lossyScale[axis == 0 ? 1 : 0], 1e-4f);
                    if (plane.Raycast(ray, out var enter) && enter < best
                        && Mathf.Abs((ray.GetPoint(enter) - transform.position).magnitude / radius - 1f) < 0.1f)
                    {
                        best = enter;
                        dragAxis = axis;
                    }
                }
                else if (collider.Raycast(ray, out var hit, 100000f) && hit.distance < best)
                {
                    best = hit.distance;
                    dragAxis = axis;
                }
            }
            if (!isDragging)
            {
                return;
            }
            var along = Vector3.zero;
            along[dragAxis] = 1f;
            dragDirection = (space == HandleSpace.LOCAL ? target.rotation * along : along).normalized;
            startPosition = target.position;
            startRotation = target.rotation;
            startScale = target.localScale;
            startParameter = AxisParameter(ray);
            startVector = PlaneVector(ray);
            startedDraggingHandle.Invoke();
        }

        private void Drag(Ray ray)
        {
            switch (type)
            {
                case HandleType.POSITION:
                    var move = Snap(AxisParameter(ray) - startParameter, positionSnap[dragAxis]);
                    if (snappingType == HandleSnappingType.ABSOLUTE && positionSnap[dragAxis] > 0f && space == HandleSpace.WORLD)
                    {
                        var position = startPosition + dragDirection * (AxisParameter(ray) - startParameter);
                        position[dragAxis] = Snap(position[dragAxis], positionSnap[dragAxis]);
                        target.position = position;
                    }
                    else
                    {
                        target.position = startPosition + dragDirection * move;
                    }
                    break;
                case HandleType.ROTATION:
                    var now = PlaneVector(ray);
                    if (now != Vector3.zero && startVector != Vector3.zero)
                    {
                        var angle = Snap(Vector3.SignedAngle(startVector, now, dragDirection), rotationSnap);
                        target.rotation = Quaternion.AngleAxis(angle, dragDirection) * startRotation;
                    }
                    break;
                case HandleType.SCALE:
                    var size = Mathf.Max(transform.lossyScale[dragAxis], 1e-4f);
                    var factor = Snap((AxisParameter(ray) - startParameter) / size, scaleSnap[dragAxis]);
                    var scale = startScale;
                    scale[dragAxis] = startScale[dragAxis] * (1f + factor);
                    target.localScale = scale;
                    break;
            }
        }

        private static float Snap(float value, float step) => step > 0f ? Mathf.Round(value / step) * step : value;

        // Where along the drag axis (through the start position) the pointer ray passes closest.
        private float AxisParameter(Ray ray)
        {
            var w = startPosition - ray.origin;
            var b = Vector3.Dot(dragDirection, ray.direction);
            var denominator = 1f - b * b;
            if (denominator < 1e-6f)
            {
                return startParameter;
            }
            return (b * Vector3.Dot(ray.direction, w) - Vector3.Dot(dragDirection, w)) / denominator;
        }

        // The pointer's position on the rotation plane, from the centre.
        private Vector3 PlaneVector(Ray ray)
        {
            var plane = new Plane(dragDirection, startPosition);
            return plane.Raycast(ray, out var enter) ? ray.GetPoint(enter) - startPosition : Vector3.zero;
        }
    }
}
