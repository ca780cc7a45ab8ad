using UnityEngine;

/// <summary>
/// Renders an effectively infinite measurement grid at world Y=0.
/// Attach to any GameObject in the scene (e.g. Canvas) to enable the grid.
///
/// VISUAL FEATURES:
/// - Minor grid lines (configurable subdivisions within a major grid)
/// - Major grid lines (bolder)
/// - Red X-axis and blue Z-axis measurement lines
/// - Distance-based fade so far-away areas remain visible when zoomed in
///
/// USAGE:
/// 1. Create an empty GameObject: Create > Empty (in 3D scene)
/// 2. Rename it to "__InfiniteGrid__" or any name you prefer
/// 3. Add this component
/// 4. Assign the InfiniteGrid shader to the "Grid Shader" field
///    (or leave null - it will auto-find by name)
/// 5. Adjust settings in Inspector
///
/// CORE ALGORITHM:
/// - A large quad (default half-size 1000) is placed at Y=0.
/// - The fragment shader converts the world XZ position into grid line coordinates using fwidth() for anti-aliased lines.
/// - Distance-based fade dims lines as they get further from camera.
/// </summary>
[ExecuteAlways] // Works in both Edit Mode and Play Mode
public class InfiniteGridRenderer : MonoBehaviour
{
    [Header("Shader Reference")]
    [Tooltip("The InfiniteGrid shader. Auto-found by name if left null.")]
    [SerializeField] private Shader gridShader;

    // --- Grid Mesh ---
    private Mesh _gridMesh;
    private Material _gridMaterial;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    // --- Shader Property IDs ---
    private static readonly int PropGridScale          = Shader.PropertyToID("_GridScale");
    private static readonly int PropSubdivisions       = Shader.PropertyToID("_Subdivisions");
    private static readonly int PropMinorLineColor     = Shader.PropertyToID("_MinorLineColor");
    private static readonly int PropMajorLineColor     = Shader.PropertyToID("_MajorLineColor");
    private static readonly int PropMinorLineWidth     = Shader.PropertyToID("_MinorLineWidth");
    private static readonly int PropMajorLineWidth     = Shader.PropertyToID("_MajorLineWidth");
    private static readonly int PropXAxisColor         = Shader.PropertyToID("_XAxisColor");
    private static readonly int PropZAxisColor         = Shader.PropertyToID("_ZAxisColor");
    private static readonly int PropAxisLineWidth      = Shader.PropertyToID("_AxisLineWidth");
    private static readonly int PropFadeDistance       = Shader.PropertyToID("_FadeDistance");
    private static readonly int PropFadeSharpness      = Shader.PropertyToID("_FadeSharpness");

    // ==================== GRID SETTINGS ====================

    [Header("Grid Scale")]
    [Tooltip("World-space distance between minor grid lines")]
    [SerializeField] private float gridScale = 1f;

    [Tooltip("Number of minor lines between each major line")]
    [SerializeField, Range(2, 20)] private int subdivisions = 10;

    [Header("Minor Lines")]
    [SerializeField] private Color minorLineColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
    [SerializeField, Range(0.5f, 5f)] private float minorLineWidth = 1f;

    [Header("Major Lines")]
    [SerializeField] private Color majorLineColor = new Color(0.65f, 0.65f, 0.65f, 0.6f);
    [SerializeField, Range(0.5f, 5f)] private float majorLineWidth = 2f;

    [Header("Axis Lines")]
    [SerializeField] private Color xAxisColor = new Color(0.86f, 0.25f, 0.25f, 1f);
    [SerializeField] private Color zAxisColor = new Color(0.33f, 0.44f, 0.84f, 1f);
    [SerializeField, Range(1f, 10f)] private float axisLineWidth = 3f;

    [Header("Fade")]
    [Tooltip("Distance from camera where grid fully fades out")]
    [SerializeField] private float fadeDistance = 500f;
    [SerializeField, Range(0.5f, 3f)] private float fadeSharpness = 1f;

    [Header("Grid Quad")]
    [Tooltip("Half-size of the grid quad. Auto-adjusted based on camera.")]
    [SerializeField] private float gridSize = 1000f;

    // --- Lifecycle ---

    private void OnEnable()
    {
        EnsureGridSetup();
        PushAllMaterialProperties();
    }

    private void OnDisable()
    {
        CleanupGrid();
    }

    private void OnValidate()
    {
        if (_gridMaterial != null)
        {
            PushAllMaterialProperties();
        }
    }

    private void LateUpdate()
    {
        if (_gridObject == null) return;

        Camera cam = Camera.main;
        if (cam == null) return;

        // Follow camera in XZ, stay at Y=0
        Vector3 camPos = cam.transform.position;

        // Snap to grid in view space to avoid shimmering
        // Follow camera but snap to grid unit
        float xPos = Mathf.Round(camPos.x / gridScale) * gridScale;
        float zPos = Mathf.Round(camPos.z / gridScale) * gridScale;
        _gridObject.transform.position = new Vector3(xPos, 0f, zPos);

        // Adjust grid size based on camera orthographic size or far clip plane
        AdjustGridSizeToCamera(cam);
    }
    
    private GameObject _gridObject;

    // ==================== GRID SETUP ====================

    /// <summary>
    /// Ensures the grid mesh + material are created and attached.
    /// Called on OnEnable.
    /// </summary>
    private void EnsureGridSetup()
    {
        // Check if we already have a child grid
        Transform existingChild = transform.Find("__InfiniteGrid__");
        if (existingChild != null)
        {
            _gridObject = existingChild.gameObject;
        }
        else
        {
            // Create a child grid object so it doesn't pollute the scene tree
            // and doesn't get accidentally duplicated/skipped by batching plugins.
            _gridObject = new GameObject("__InfiniteGrid__");
            _gridObject.transform.SetParent(transform, false);
            _gridObject.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
        }

        // Mesh filter on child
        _meshFilter = _gridObject.GetComponent<MeshFilter>();
        if (_meshFilter == null) _meshFilter = _gridObject.AddComponent<MeshFilter>();

        // Mesh renderer on child
        _meshRenderer = _gridObject.GetComponent<MeshRenderer>();
        if (_meshRenderer == null) _meshRenderer = _gridObject.AddComponent<MeshRenderer>();

        // Build mesh
        if (_gridMesh == null)
            RebuildMesh();

        _meshFilter.sharedMesh = _gridMesh;

        // Create material
        if (_gridMaterial == null)
        {
            if (gridShader == null)
            {
                gridShader = Shader.Find("Custom/InfiniteGrid");
            }
        
            if (gridShader != null)
            {
                _gridMaterial = new Material(gridShader);
                _gridMaterial.hideFlags = HideFlags.DontSave;
            }
        }
        
        if (_gridMaterial != null)
        {
            _meshRenderer.sharedMaterial = _gridMaterial;
        }

        // Disable shadow casting on grid
        _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _meshRenderer.receiveShadows = false;
    }
    
    private void CleanupGrid()
    {
        if (_gridMesh != null)
        {
            if (Application.isPlaying)
                Destroy(_gridMesh);
            else
                DestroyImmediate(_gridMesh);
            _gridMesh = null;
        }

        if (_gridMaterial != null)
        {
            if (Application.isPlaying)
                Destroy(_gridMaterial);
            else
                DestroyImmediate(_gridMaterial);
            _gridMaterial = null;
        }

        if (_gridObject != null)
        {
            if (Application.isPlaying)
                Destroy(_gridObject);
            else
                DestroyImmediate(_gridObject);
            _gridObject = null;
        }
    }

    // ==================== MESH ====================

    /// <summary>
    /// Builds a large ground quad at Y=0 spanning XZ.
    /// </summary>
    private void RebuildMesh()
    {
        if (_gridMesh != null)
        {
            if (Application.isPlaying)
                Destroy(_gridMesh);
            else
                DestroyImmediate(_gridMesh);
        }

        _gridMesh = new Mesh { name = "InfiniteGridQuad", hideFlags = HideFlags.DontSave };

        float s = gridSize;

        // Four corners of the quad (local space, before transform)
        _gridMesh.vertices = new Vector3[]
        {
            new Vector3(-s, 0, -s),  // Bottom-left
            new Vector3(-s, 0,  s),  // Top-left
            new Vector3( s, 0,  s),  // Top-right
            new Vector3( s, 0, -s),  // Bottom-right
        };

        _gridMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };

        _gridMesh.uv = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(1, 0),
        };

        _gridMesh.RecalculateNormals();
        _gridMesh.RecalculateBounds();

        // Ensure large bounds so Unity doesn't cull the grid
        _gridMesh.bounds = new Bounds(Vector3.zero, Vector3.one * gridSize * 4f);
    }
    
    // ==================== MATERIAL UPDATE ====================

    /// <summary>
    /// Pushes all current inspector settings to the material.
    /// </summary>
    private void PushAllMaterialProperties()
    {
        if (_gridMaterial == null) return;

        _gridMaterial.SetFloat(PropGridScale, gridScale);
        _gridMaterial.SetFloat(PropSubdivisions, subdivisions);
        _gridMaterial.SetColor(PropMinorLineColor, minorLineColor);
        _gridMaterial.SetColor(PropMajorLineColor, majorLineColor);
        _gridMaterial.SetFloat(PropMinorLineWidth, minorLineWidth);
        _gridMaterial.SetFloat(PropMajorLineWidth, majorLineWidth);
        _gridMaterial.SetColor(PropXAxisColor, xAxisColor);
        _gridMaterial.SetColor(PropZAxisColor, zAxisColor);
        _gridMaterial.SetFloat(PropAxisLineWidth, axisLineWidth);
        _gridMaterial.SetFloat(PropFadeDistance, fadeDistance);
        _gridMaterial.SetFloat(PropFadeSharpness, fadeSharpness);
    }
    
    // ==================== CAMERA ADAPTATION ====================

    /// <summary>
    /// Adjusts grid size to stay visible even when camera is zoomed out.
    /// </summary>
    private void AdjustGridSizeToCamera(Camera cam)
    {
        float requiredSize;

        if (cam.orthographic)
        {
            // In ortho, the frustum height determines how much we need to cover
            requiredSize = cam.orthographicSize * 4f;
        }
        else
        {
            // In perspective, use far clip plane as an approximation
            requiredSize = cam.farClipPlane * 0.8f;
        }

        float targetSize = Mathf.Max(requiredSize, 100f);

        // Only resize if significantly different to avoid constant rebuilds
        if (Mathf.Abs(targetSize - gridSize) > gridSize * 0.5f)
        {
            gridSize = targetSize;
            RebuildMesh();
            if (_meshFilter != null)
                _meshFilter.sharedMesh = _gridMesh;
        }
    }

    // ==================== PUBLIC API ====================

    /// <summary>Changes the world-space distance between minor grid lines.</summary>
    public void SetGridScale(float newScale)
    {
        gridScale = Mathf.Max(0.01f, newScale);
        if (_gridMaterial != null)
            _gridMaterial.SetFloat(PropGridScale, gridScale);
    }

    /// <summary>Changes the distance at which grid fades out.</summary>
    public void SetFadeDistance(float distance)
    {
        fadeDistance = Mathf.Max(10f, distance);
        if (_gridMaterial != null)
            _gridMaterial.SetFloat(PropFadeDistance, fadeDistance);
    }

    /// <summary>
    /// Performs a ray-plane intersection with the Y=0 plane.
    /// Returns true if the ray hits the grid plane.
    /// </summary>
    public bool Raycast(Vector2 screenPosition, out Vector3 worldPoint)
    {
        worldPoint = Vector3.zero;

        Camera cam = Camera.main;
        if (cam == null) return false;

        Ray ray = cam.ScreenPointToRay(screenPosition);
        
        // Ray-plane intersection: Plane is Y=0, so normal = (0, 1, 0)
        // t = -ray.origin.y / ray.direction.y
        if (Mathf.Abs(ray.direction.y) < 0.000001f) return false;

        float t = -ray.origin.y / ray.direction.y;
        if (t < 0) return false;

        worldPoint = ray.origin + ray.direction * t;
        return true;
    }

    /// <summary>
    /// Snap a world position to the nearest grid point.
    /// </summary>
    public bool RaycastSnapped(Vector2 screenPosition, out Vector3 snappedPoint)
    {
        snappedPoint = Vector3.zero;
        
        if (!Raycast(screenPosition, out Vector3 rawPoint))
            return false;
        
        snappedPoint = SnapToGrid(rawPoint);
        return true;
    }

    /// <summary>
    /// Snap a world point to the nearest grid intersection.
    /// </summary>
    public Vector3 SnapToGrid(Vector3 worldPoint, bool useMajorGrid = false)
    {
        float size = useMajorGrid ? gridScale * subdivisions : gridScale;
        
        float x = Mathf.Round(worldPoint.x / size) * size;
        float z = Mathf.Round(worldPoint.z / size) * size;
        
        return new Vector3(x, 0f, z);
    }

    /// <summary>Current effective grid scale.</summary>
    public float GridScale => gridScale;

    /// <summary>Current effective major grid scale (gridScale * subdivisions).</summary>
    public float MajorGridScale => gridScale * subdivisions;

    /// <summary>Whether the grid is currently visible.</summary>
    public bool IsVisible => _meshRenderer != null && _meshRenderer.enabled;

    /// <summary>Enable or disable grid rendering.</summary>
    public void SetVisible(bool visible)
    {
        if (_meshRenderer != null)
            _meshRenderer.enabled = visible;
    }
}
