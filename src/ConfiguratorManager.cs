/*
 * Keeps a count per placed equipment model, with a matching UI row for each, and pushes the summed
 * cost to NewUIController. AddNewEquipment registers a model once with count 0 and spawns its row.
 * IncreaseAmountOfEquipment and DecreaseAmountOfEquipment find the entry by model code, change the
 * count, refresh the row and recompute the total. Both dictionaries use the same ParkEquipment
 * keys, and the amount methods index amountPanels with them, so the spawned prefab must carry
 * EquipmentNameAndAmountUI. ResetEquipmentList empties both dictionaries and destroys the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConfiguratorManager : SingletonMonoBehaviour<ConfiguratorManager>
{
    [SerializeField]
    GameObject EquipmentAndAmountPrefab;

    [SerializeField]
    GameObject EquipmentAndAmountScrollPanel;

    /// <summary>
    /// Count for each registered model; each key is the first ParkEquipment instance seen with that
    /// model code.
    /// </summary>
    public Dictionary<ParkEquipment, int> EquipmentAndAmountDic = new Dictionary<ParkEquipment, int>();

    /// <summary>
    /// UI row for each key of EquipmentAndAmountDic, added only when the spawned prefab has the
    /// EquipmentNameAndAmountUI component.
    /// </summary>
    public Dictionary<ParkEquipment, EquipmentNameAndAmountUI> amountPanels = new Dictionary<ParkEquipment, EquipmentNameAndAmountUI>();


    public void AddNewEquipment(ParkEquipment equipment)
    {
        // Duplicates are judged by modelData.code, not by instance, so a second object of an
        // already known model is ignored.
        if (EquipmentAndAmountDic.Where(x => x.Key.modelData.code == equipment.modelData.code).ToList().Count >= 1)
        {
            return; //If Same Item is added, do nothing
        }
        else
        {
            // A new model starts at 0, and its row shows that 0 until IncreaseAmountOfEquipment
            // runs.
            EquipmentAndAmountDic.Add(equipment, 0);

            var tmp = Instantiate(EquipmentAndAmountPrefab, EquipmentAndAmountScrollPanel.transform);

            if (tmp.TryGetComponent<EquipmentNameAndAmountUI>(out EquipmentNameAndAmountUI equipmentNameAndAmountUI))
            {

                equipmentNameAndAmountUI.UpdateText(
                       equipment.modelData.code,
                       EquipmentAndAmountDic[equipment],
                       equipment.modelData.price
                       );

                amountPanels.Add(equipment, equipmentNameAndAmountUI);
            }

            return;
        }
    }

    public void DecreaseAmountOfEquipment(ParkEquipment equipment)
    {
        // Matches by model code, so any instance of the model updates the stored entry; the method
        // stops at the first match, and an unknown code changes nothing.
        foreach (var singleDic in this.EquipmentAndAmountDic.Keys)
        {
            if (singleDic.modelData.code == equipment.modelData.code)
            {
                this.EquipmentAndAmountDic[singleDic] -= 1;

                // Clamped at zero: a count of 1 drops to 0 and its row is hidden rather than
                // destroyed, so IncreaseAmountOfEquipment can show it again.
                if (this.EquipmentAndAmountDic[singleDic] <= 0)
                {
                    this.EquipmentAndAmountDic[singleDic] = 0;

                    this.amountPanels[singleDic].UpdateText(
                       singleDic.modelData.code,
                       this.EquipmentAndAmountDic[singleDic],
                       singleDic.modelData.price
                       );

                    amountPanels[singleDic].gameObject.SetActive(false);

                    this.UpdateTotalCost();

                    return;
                }
                else
                {
                    this.amountPanels[singleDic].UpdateText(
                        singleDic.modelData.code,
                        this.EquipmentAndAmountDic[singleDic],
                        singleDic.modelData.price
                        );

                    this.UpdateTotalCost();
                    return;
                }
            }
        }
    }

    public void IncreaseAmountOfEquipment(ParkEquipment equipment)
    {
        foreach (var singleDic in this.EquipmentAndAmountDic.Keys)
        {
            if (singleDic.modelData.code == equipment.modelData.code)
            {
                this.EquipmentAndAmountDic[singleDic] += 1;

                this.amountPanels[singleDic].UpdateText(
                    singleDic.modelData.code,
                    this.EquipmentAndAmountDic[singleDic],
                    singleDic.modelData.price
                        );

                // The row was hidden when its count reached zero; it is reactivated and its text
                // written again after activation.
                if (!this.amountPanels[singleDic].gameObject.activeSelf)
                {
                    this.amountPanels[singleDic].gameObject.SetActive(true);
                    this.amountPanels[singleDic].UpdateText(
                        singleDic.modelData.code,
                        this.EquipmentAndAmountDic[singleDic],
                        singleDic.modelData.price
                        );
                }

                this.UpdateTotalCost();

                return;
            }
        }
    }

    /// <summary>
    /// Clears the counts and destroys every row; UpdateTotalCost then takes its empty branch and
    /// shows 0.
    /// </summary>
    public void ResetEquipmentList()
    {
        this.EquipmentAndAmountDic.Clear();

        foreach (EquipmentNameAndAmountUI singleUI in this.amountPanels.Values)
        {
            Destroy(singleUI.gameObject);
        }

        this.amountPanels.Clear();

        this.UpdateTotalCost();
    }

    /// <summary>
    /// Sums price times count over all entries, e.g. price 150 with count 2 plus price 40 with
    /// count 1 gives 340. Only the empty case also writes the value to the cost text.
    /// </summary>
    public int GetTotalCost()
    {
        int totalCost = 0;

        if (this.EquipmentAndAmountDic.Count <= 0)
        {
            NewUIController.instance.UpdateCostText(totalCost);
            return 0;
        }

        foreach (var singleDic in this.EquipmentAndAmountDic)
        {
            totalCost += (singleDic.Key.modelData.price * singleDic.Value);
        }

        return totalCost;
    }

    /// <summary>
    /// Same sum as GetTotalCost, always written to NewUIController's cost text; an empty dictionary
    /// writes 0.
    /// </summary>
    public void UpdateTotalCost()
    {
        int totalCost = 0;

        if (this.EquipmentAndAmountDic.Count <= 0)
        {
            NewUIController.instance.UpdateCostText(totalCost);
            return;
        }

        foreach (var singleDic in this.EquipmentAndAmountDic)
        {
            totalCost += (singleDic.Key.modelData.price * singleDic.Value);
        }

        NewUIController.instance.UpdateCostText(totalCost);

        return;
    }

    /// <summary>
    /// Returns false only when this exact instance is already a key; unlike AddNewEquipment it does
    /// not compare model codes.
    /// </summary>
    public bool Check(ParkEquipment equipment)
    {
        if (this.EquipmentAndAmountDic.Count <= 0)
        {
            return true;
        }

        if(this.EquipmentAndAmountDic.ContainsKey (equipment))
        {

            return false;
        }

        return true;
    }
}
