/*
 * Colors the object red or green to show whether it is clear. Two sources set the color. The first
 * is contact with another SafeZone, on the other collider or its parent, counted in
 * collisionCount. The second applies only while the camera is orthographic: crossings of colliders
 * tagged ZoneBound, where the exit uses a downward raycast, then a comparison of distances to the
 * zone center, to decide whether the object ended inside. Hovering opens or closes the product
 * detail panel for the ParkEquipment on the topmost ancestor when its gotAllData flag and the
 * details toggle are both set.
 */
using UnityEngine;
using LandaDex;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public class SafeZone : MonoBehaviour
{
    public bool isColliding = false;
    public int collisionCount;
    public SafeZoneType zoneType;
    public float enterDistanceToCenter;
    public float exitDistanceToCenter;

    bool isInsideZone;


    GameObject safezoneParent;
    ParkEquipment parkEquipment;

    Renderer renderer;

    void Awake()
    {
        renderer = GetComponent<Renderer>();
        collisionCount = 0;
        TurnMaterialGreen();
        // The topmost ancestor is found once here, so reparenting the object later does not change
        // parkEquipment.
        safezoneParent = FindTopParent(this.transform);
        parkEquipment = safezoneParent.GetComponent<ParkEquipment>();
    }

    private void OnMouseEnter()
    {
        if (parkEquipment.gotAllData && SingletonMonoBehaviour<CatalogModelImport>.instance.GetShowDetailsToggleValue())
        {
            MouseRaycast.Instance.productDetailUIController.OpenPanel(parkEquipment);
        }
    }

    private void OnMouseExit()
    {
        if (parkEquipment.gotAllData && SingletonMonoBehaviour<CatalogModelImport>.instance.GetShowDetailsToggleValue())
        {
            MouseRaycast.Instance.productDetailUIController.ClosePanel();
        }
    }

    /// <summary>
    /// Walks up the parents recursively until it reaches a transform with no parent. A root object
    /// returns itself.
    /// </summary>
    public GameObject FindTopParent(Transform child)
    {
        if (child.parent == null)
        {
            return child.gameObject;
        }
        return FindTopParent(child.parent);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("ZoneBound") &&
            Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
        {
            // The ZoneBound collider sits on a child of the Zone object. The entry distance is
            // recorded and the exit distance is reset so an older value does not carry over.
            var zone = other.transform.parent.gameObject.GetComponent<Zone>();
            exitDistanceToCenter = 0;
            enterDistanceToCenter = Vector3.Distance(zone.centerPoint, this.transform.position);
            TurnMaterialRed();
        }
        // This is not an else branch, so a collider that passed the ZoneBound check is still
        // counted as a contact if it or its parent has a SafeZone.
        if (other.TryGetComponent<SafeZone>(out SafeZone safeZone))
        {
            EnterCollider();
        }
        else
        {
            if (other.transform.parent != null)
            {
                if (other.transform.parent.TryGetComponent<SafeZone>(out SafeZone safeZone1))
                {
                    EnterCollider();
                }
            }
        }
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("ZoneBound") &&
            Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
        {
            TurnMaterialRed();
        }

    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("ZoneBound") &&
            Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
        {
            var zone = other.transform.parent.gameObject.GetComponent<Zone>();
            exitDistanceToCenter = Vector3.Distance(zone.centerPoint, this.transform.position);

            // The raycast check comes first and overrides the distance test. Without a hit,
            // entering 5 units from the center and leaving at 3 counts as inside, while leaving at
            // 7 counts as outside.
            if (IsSafeZoneOnZone())
            {
                TurnMaterialGreen();
                isInsideZone = true;
            }
            else
            {

                if (exitDistanceToCenter < enterDistanceToCenter)
                {
                    isInsideZone = true;
                    TurnMaterialGreen();

                }
                else
                {
                    isInsideZone = false;
                    TurnMaterialRed();

                }
            }
            // Returning here means a ZoneBound exit never reaches the contact counting below.
            return;
        }
        if (other.TryGetComponent<SafeZone>(out SafeZone safeZone))
        {
            ExitCollider();
        }
        else
        {
            if (other.transform.parent != null)
            {
                if (other.transform.parent.TryGetComponent<SafeZone>(out SafeZone safeZone1))
                {
                    ExitCollider();
                }
            }
        }
    }

    private void ExitCollider()
    {

        collisionCount--;


        // The count is clamped at zero, and reaching it turns the color green even if a ZoneBound
        // crossing had turned it red.
        if (collisionCount <= 0)
        {
            TurnMaterialGreen();
            collisionCount = 0;
            isColliding = false;

        }
    }
    private void EnterCollider()
    {
        // Only the first contact recolors the object. With two overlapping neighbors the count is
        // 2, and after one exit it is 1 and the object stays red.
        if (collisionCount == 0)
        {
            TurnMaterialRed();
        }
        collisionCount++;
        isColliding = true;
    }

    private void TurnMaterialRed()
    {
        // Only the first two material slots are recolored. Reading renderer.materials gives this
        // renderer its own material instances.
        renderer.materials[0].color = SingletonMonoBehaviour<SafeZoneController>.instance.collideColor;
        if (renderer.materials.Length >= 2)
        {
            renderer.materials[1].color = SingletonMonoBehaviour<SafeZoneController>.instance.collideColor;
        }
    }

    private void TurnMaterialGreen()
    {
        renderer.materials[0].color = SingletonMonoBehaviour<SafeZoneController>.instance.notCollideColor;
        if (renderer.materials.Length >= 2)
        {
            renderer.materials[1].color = SingletonMonoBehaviour<SafeZoneController>.instance.notCollideColor;
        }
    }

    /// <summary>
    /// Casts 3 units straight down from the object's position and succeeds only if the first hit
    /// carries a ZoneMesh. The debug ray stays visible for one second.
    /// </summary>
    bool IsSafeZoneOnZone()
    {
        Vector3 origin = this.transform.position;
        Vector3 direction = Vector3.down; // Or your specific direction
        float maxDistance = 3f; // Adjust as needed

        if (Physics.Raycast(origin, direction, out RaycastHit hit, maxDistance))
        {
            if (hit.collider.TryGetComponent<ZoneMesh>(out var zone))
            {
                Debug.DrawRay(origin, direction * hit.distance, Color.green, 1f);
                return true;
            }
        }
        Debug.DrawRay(origin, direction * maxDistance, Color.red, 1f);
        return false;
    }
}
