// The product details panel shown while the pointer is over a placed product (SafeZone): code, age group,
// fall height, safety area and price of its ParkEquipment.
using TMPro;
using UnityEngine;

public class ProductDetailUIController : MonoBehaviour
{
    public GameObject detailPanel;
    public TMP_Text productCodeText;
    public TMP_Text ageText;
    public TMP_Text dropHeightText;
    public TMP_Text securityAreaText;
    public TMP_Text priceText;

    public void OpenPanel(ParkEquipment parkEquipment)
    {
        ModelData data = parkEquipment.modelData;
        productCodeText.text = data.code;
        ageText.text = data.age != null ? data.age.name : "";
        dropHeightText.text = data.drop_height;
        securityAreaText.text = data.security_area;
        priceText.text = data.price + "$";
        detailPanel.SetActive(true);
    }

    public void ClosePanel()
    {
        detailPanel.SetActive(false);
    }
}
