/*
 * Tracks which imported drawing shape is picked, and links shape keys to the ground areas made
 * from them. HitTest turns a screen point into a shape key through the active fill renderer.
 * Select either stores that key or, when the shape already has an area, passes the pick to the
 * ground-area manager. SetFill recolours or creates that area. The map is the only link from
 * shapes to areas: RebuildAreaMapFromScene restores it from the keys stored on the areas, and
 * ResetForNewDrawing destroys every linked area and drops the pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UIOverhaul.GroundArea;
using Unity.Mathematics;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
        public class DwgShapeManager : MonoBehaviour
        {
                /// <summary>
                /// Only one instance stays live. Awake destroys later duplicates, and OnDestroy
                /// clears the slot so the next Instance read creates a fresh one.
                /// </summary>
                private static DwgShapeManager _instance;

                private string _selectedId;
                /// <summary>
                /// An entry's value becomes null in Unity's sense once its area object is destroyed
                /// elsewhere; HasArea drops such entries when it meets them.
                /// </summary>
                private readonly Dictionary<string, GroundArea.GroundArea> _areaByShapeId = new Dictionary<string, GroundArea.GroundArea>();

                public event Action OnSelectionChanged;

                public static bool Exists => _instance != null;

                public static DwgShapeManager Instance
                {
                        get
                        {
                                if (_instance == null)
                                {
                                        GameObject go = new GameObject("[DwgShapeManager]");
                                        _instance = go.AddComponent<DwgShapeManager>();
                                }
                                return _instance;
                        }
                }

                public string SelectedId => _selectedId;

                /// <summary>
                /// Looked up on every read rather than stored, so it is null while no fill renderer
                /// is active.
                /// </summary>
                public DwgShape SelectedShape
                {
                        get
                        {
                                DwgFillRenderer dwgFillRenderer = DwgImportManager.Instance.ActiveFills;
                                return dwgFillRenderer != null ? dwgFillRenderer.TryGetShape(_selectedId) : null;
                        }
                }

                private void Awake()
                {
                        if (_instance != null && _instance != this)
                        {
                                Destroy(gameObject);
                                return;
                        }

                        _instance = this;
                }

                private void OnDestroy()
                {
                        if (_instance == this)
                        {
                                _instance = null;
                        }
                }

                public bool HasArea(string id)
                {
                        if (string.IsNullOrEmpty(id))
                        {
                                return false;
                        }

                        if (!_areaByShapeId.TryGetValue(id, out GroundArea.GroundArea area))
                        {
                                return false;
                        }

                        // Unity's null check is true for a destroyed area, so the stale entry is
                        // removed and the shape counts as having no area again.
                        if (area == null)
                        {
                                _areaByShapeId.Remove(id);
                                return false;
                        }

                        return true;
                }

                public GroundArea.GroundArea GetArea(string id)
                {
                        return !HasArea(id) ? null : _areaByShapeId[id];
                }

                /// <summary>
                /// A null or empty key clears the pick. A shape that already has an area is not
                /// picked itself: its area is selected in the ground-area manager instead and any
                /// shape pick is dropped. OnSelectionChanged fires only when _selectedId actually
                /// changes.
                /// </summary>
                public void Select(string id)
                {
                        if (string.IsNullOrEmpty(id))
                        {
                                id = null;
                        }

                        if (id != null && HasArea(id))
                        {
                                GroundAreaManager.Instance.Select(_areaByShapeId[id]);

                                if (_selectedId != null)
                                {
                                        _selectedId = null;
                                        OnSelectionChanged?.Invoke();
                                }

                                return;
                        }

                        // Picking the same key again, or deselecting with nothing picked, ends
                        // here without raising the event.
                        if (_selectedId == id)
                        {
                                return;
                        }

                        _selectedId = id;
                        OnSelectionChanged?.Invoke();
                }

                public void Deselect()
                {
                        Select(null);
                }

                /// <summary>
                /// Returns the key of the filled shape under a screen point. Returns null when
                /// there is no fill renderer or main camera, or when the ray misses the ground
                /// plane.
                /// </summary>
                public string HitTest(Vector2 screenPos)
                {
                        DwgFillRenderer dwgFillRenderer = DwgImportManager.Instance.ActiveFills;

                        if (dwgFillRenderer == null)
                        {
                                return null;
                        }

                        UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
                        if (mainCamera == null)
                        {
                                return null;
                        }

                        Ray ray = mainCamera.ScreenPointToRay(screenPos);

                        // A ray parallel to the ground never meets the plane y = 0, and the
                        // division below would blow up.
                        if (Mathf.Abs(ray.direction.y) < 1e-6f)
                        {
                                return null;
                        }

                        // Solves origin.y + t·direction.y = 0 for the ground plane. For example, a
                        // camera at height 10 with direction.y = -0.5 gives t = 20. A negative t
                        // means the plane lies behind the camera.
                        float t = -ray.origin.y / ray.direction.y;
                        if (t < 0f)
                        {
                                return null;
                        }

                        Vector3 hit = ray.origin + ray.direction * t;
                        return dwgFillRenderer.HitTestWorldXZ(new Vector2(hit.x, hit.z));
                }

                /// <summary>
                /// Gives a shape a ground material. An area already linked to the shape is only
                /// recoloured. Otherwise a new area is built from the shape's polygon, linked in
                /// the map, and selected in place of the shape.
                /// </summary>
                public void SetFill(string id, GroundArea.GroundMaterialType type)
                {
                        if (string.IsNullOrEmpty(id))
                        {
                                return;
                        }

                        if (HasArea(id))
                        {
                                _areaByShapeId[id].SetMaterial(type, null);
                                return;
                        }

                        DwgFillRenderer dwgFillRenderer = DwgImportManager.Instance.ActiveFills;

                        if (dwgFillRenderer == null)
                        {
                                return;
                        }

                        IReadOnlyList<Vector2> polygon = dwgFillRenderer.TryGetPolygonXZ(id);
                        DwgShape shape = dwgFillRenderer.TryGetShape(id);

                        if (polygon == null || shape == null)
                        {
                                return;
                        }

                        // A shape without a layer gets "?", so a shape on layer "Walls" makes an
                        // area named "DWG · Walls".
                        string layer = string.IsNullOrEmpty(shape.LayerName) ? "?" : shape.LayerName;
                        string name = "DWG · " + layer;

                        GroundArea.GroundArea area = GroundAreaManager.Instance.CreateArea(polygon.ToList(), type, name, false, false, null);
                        if (area == null)
                        {
                                return;
                        }

                        // Storing the key on the area lets RebuildAreaMapFromScene find the link
                        // again after the map is cleared.
                        area.DwgShapeId = id;
                        _areaByShapeId[id] = area;

                        // The shape pick is dropped because the new area now stands for the shape;
                        // listeners are told before the area is selected.
                        _selectedId = null;
                        OnSelectionChanged?.Invoke();

                        GroundAreaManager.Instance.Select(area);
                }

                public void RebuildAreaMapFromScene()
                {
                        // Starting from empty removes links to areas that are no longer in the
                        // manager's list.
                        _areaByShapeId.Clear();

                        if (!GroundAreaManager.Exists)
                        {
                                return;
                        }

                        foreach (GroundArea.GroundArea area in GroundAreaManager.Instance.Areas)
                        {
                                if (area != null && !string.IsNullOrEmpty(area.DwgShapeId))
                                {
                                        _areaByShapeId[area.DwgShapeId] = area;
                                }
                        }
                }

                /// <summary>
                /// Destroys every area linked to a shape and forgets all links and the pick; areas
                /// that are not in the map are left alone.
                /// </summary>
                public void ResetForNewDrawing()
                {
                        // Captured before clearing so the event fires only if a shape was actually
                        // picked.
                        bool hadSelection = _selectedId != null;

                        foreach (KeyValuePair<string, GroundArea.GroundArea> kvp in _areaByShapeId)
                        {
                                GroundArea.GroundArea area = kvp.Value;

                                if (area == null)
                                {
                                        continue;
                                }

                                Destroy(area.gameObject);
                        }

                        _areaByShapeId.Clear();
                        _selectedId = null;

                        if (hadSelection)
                        {
                                OnSelectionChanged?.Invoke();
                        }
                }
        }
}
