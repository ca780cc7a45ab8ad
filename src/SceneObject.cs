/*
 * Builds a box collider around the object's rendered children at Awake and tracks hover,
 * selection, collision and missing-ground state. Changes to these states ask a SafezoneOutline on
 * the same object to recolor. Once a product code is set, the object registers with
 * SafezoneManager and SceneObjectRegistry: through Init if it is already active, otherwise in
 * OnEnable.
 */
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

[DisallowMultipleComponent]
public class SceneObject : MonoBehaviour
{
    private BoxCollider _boxCollider;

    private bool _isHovered;
    private bool _isSelected;
    private bool _isColliding;
    private bool _isMissingGround;

    public bool IsHovered => _isHovered;
    public bool IsSelected => _isSelected;
    public string ProductCode { get; private set; }
    public string FbxUrl { get; set; }
    public string DwgUrl { get; set; }

    /// <summary>
    /// Whether this object may be picked. Defaults to true; external callers may set it to false
    /// to temporarily suppress selection.
    /// </summary>
    public bool IsPickable { get; set; } = true;

    public bool IsColliding
    {
        get => _isColliding;
        set
        {
            // Setting the same value returns early, so the outline is not refreshed again.
            if (_isColliding == value)
                return;
            _isColliding = value;
            RefreshSafezoneColor();
        }
    }

    public bool IsMissingGround
    {
        get => _isMissingGround;
        set
        {
            if (_isMissingGround == value)
                return;
            _isMissingGround = value;
            RefreshSafezoneColor();
        }
    }

    /// <summary>
    /// Before Awake adds the collider, this falls back to an empty box at the object's position.
    /// </summary>
    public Bounds Bounds => _boxCollider != null ? _boxCollider.bounds : new Bounds(transform.position, Vector3.zero);

    void Awake()
    {
        // Only renderers present at Awake are measured; children added later are not covered by
        // the collider.
        Bounds bounds = ComputeBounds();
        CreateCollider(bounds);
    }

    void OnEnable()
    {
        if (!string.IsNullOrEmpty(ProductCode))
        {
            SafezoneManager.Instance.Register(this, ProductCode);
            SceneObjectRegistry.Register(this);
        }
    }

    void OnDisable()
    {
        if (!string.IsNullOrEmpty(ProductCode))
            SafezoneManager.Instance.Unregister(this);
        SceneObjectRegistry.Unregister(this);
    }

    public void Init(string productCode)
    {
        ProductCode = productCode;
        // On an inactive object, registration waits for OnEnable, which checks the product code
        // set here.
        if (isActiveAndEnabled)
        {
            SafezoneManager.Instance.Register(this, ProductCode);
            SceneObjectRegistry.Register(this);
        }
    }

    public void SetHovered(bool hovered)
    {
        // Unlike the collision flags, hover and selection refresh the outline even when the value
        // is unchanged.
        _isHovered = hovered;
        RefreshSafezoneColor();
    }

    public void SetSelected(bool selected)
    {
        _isSelected = selected;
        RefreshSafezoneColor();
    }

    public void SetVisible(bool visible)
    {
        // Includes inactive children, so hidden parts are switched too.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            // Line renderers (debug overlays) keep their state; all other renderers
            // follow the requested visibility.
            if (r is LineRenderer)
                continue;
            r.enabled = visible;
        }
        if (_boxCollider != null)
            _boxCollider.enabled = visible;
    }

    private void RefreshSafezoneColor()
    {
        SafezoneOutline outline = GetComponent<SafezoneOutline>();
        if (outline != null)
            outline.UpdateColor();
    }

    private Bounds ComputeBounds()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        // Without active renderers the collider becomes a unit cube at the object's position.
        if (renderers.Length == 0)
            return new Bounds(transform.position, Vector3.one);

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
            bounds.Encapsulate(renderers[i].bounds);

        return bounds;
    }

    private void CreateCollider(Bounds worldBounds)
    {
        _boxCollider = gameObject.AddComponent<BoxCollider>();
        // BoxCollider center and size are local, so each world-box corner is brought into local
        // space and enclosed; with a rotated transform the local box grows to contain the whole
        // world box.
        Bounds localBounds = new Bounds(transform.InverseTransformPoint(worldBounds.center), Vector3.zero);
        for (int i = 0; i < 8; i++)
        {
            // The low three bits of i choose each axis's sign; for example, i = 5 (binary 101)
            // gives +x, -y, +z.
            Vector3 corner = worldBounds.center + Vector3.Scale(worldBounds.extents,
                new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
            localBounds.Encapsulate(transform.InverseTransformPoint(corner));
        }
        _boxCollider.center = localBounds.center;
        _boxCollider.size = localBounds.size;
    }
}
