/*
 * Fills three texts for one equipment entry. For amount 3 and price 20, it shows "3 Unit" and the
 * total "60$".
 */
using TMPro;
using UnityEngine;

public class EquipmentNameAndAmountUI : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI NameText;
    [SerializeField] public TextMeshProUGUI AmountText;
    [SerializeField] public TextMeshProUGUI PriceText;
    
    public void UpdateText(string name, int amount, int price)
    {
        NameText.text = name;
        AmountText.text = amount+" Unit";
        PriceText.text = (amount * price)+"$";

    }
    
    
}
