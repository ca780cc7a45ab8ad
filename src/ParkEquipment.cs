/*
 * Component holding a placed item's ModelData, whose code and price ConfiguratorManager reads.
 */
using UnityEngine;

public class ParkEquipment : MonoBehaviour
{
    public ModelData modelData;
    public bool gotAllData;
    public ParkEquipment(ModelData data)
    {
        modelData = data;
    }
}
