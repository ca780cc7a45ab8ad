/*
 * Drives the panel for creating a zone from a preset shape. Each of the four shape buttons records
 * the chosen shape on PredefinedZoneCreator and shows the matching input panel, image and header.
 * Either create button reads the area typed into the visible panel and asks PredefinedZoneCreator
 * to build the zone. Button listeners are attached while the component is enabled and removed when
 * it is disabled. Every shape change and every successful creation first hides all panels and
 * images, so at most one shape's panel and image are ever showing.
 */
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PredefinedZoneCreatorUIController : SingletonMonoBehaviour<PredefinedZoneCreatorUIController>
{
    [Header("Buttons")]
    [SerializeField] private Button triangleButton;
    [SerializeField] private Button squareButton;
    [SerializeField] private Button polygonButton;
    [SerializeField] private Button circleButton;
    [SerializeField] private Button createButton;
    [SerializeField] private Button createForPolygonButton;

    [Header("Shape Images")]
    [SerializeField] private Image triangleImage;
    [SerializeField] private Image squareImage;
    [SerializeField] private Image polygonImage;
    [SerializeField] private Image circleImage;

    [Header("Other Elements")]
    [SerializeField] private TMP_InputField areaInputField;
    [SerializeField] private TMP_InputField polygonAreaInputField;
    [SerializeField] private TMP_Dropdown polygonTypeDropdown;
    [SerializeField] private GameObject nGonPanel;
    [SerializeField] private GameObject otherPanel;
    [SerializeField] private GameObject predefinedZoneCreationPanel;
    [SerializeField] private TextMeshProUGUI createHeaderText;



    /// <summary>
    /// Paired with OnDisable, so each enable adds one set of listeners and the next disable removes
    /// it, and a click cannot reach a handler twice.
    /// </summary>
    private void OnEnable()
    {
        SubscribeToButtons();
    }

    private void OnDisable()
    {
        UnsubscribeFromButtons();
    }

    public void CreatePredefinedZone()
    {
        // Polygon reads its area from the n-gon panel's field and every other shape reads the
        // shared field. If the text does not parse, the method returns with nothing created and
        // the panel left open.
        if(PredefinedZoneCreator.instance.GetSelectedShape() == ZoneShape.Polygon)
        {
            if (!TryParseArea(polygonAreaInputField.text, out float polygonArea)) return;
            PredefinedZoneCreator.instance.SetArea(polygonArea);
        }
        else
        {
            if (!TryParseArea(areaInputField.text, out float area)) return;
            PredefinedZoneCreator.instance.SetArea(area);
        }
        // The side count is sent for every shape and is the dropdown index plus five: index 0
        // gives 5 sides, index 3 gives 8.
        PredefinedZoneCreator.instance.SetNGonCount(polygonTypeDropdown.value + 5);
        PredefinedZoneCreator.instance.CreatePredefinedZoneWithButton();
        DisableAllPanelsAndImages();
    }

    /// <summary>
    /// Tries the user's culture first and then the invariant one, so a dot decimal still works
    /// where the comma is the separator. Under a comma-decimal culture "2,5" gives 2.5 on the first
    /// try, while "2.5" fails there, because NumberStyles.Float allows no group separators, and
    /// then gives 2.5 on the invariant retry.
    /// </summary>
    private static bool TryParseArea(string text, out float area)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out area)
            || float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out area);
    }


    public void SelectCreatedPredefinedZone(ZoneShape shape)
    {
        PredefinedZoneCreator.instance.setSelectedShape(shape);
        ActivatePanelAndImageForSelectedShape(shape);
        // The header is set last because ActivatePanelAndImageForSelectedShape calls
        // DisableAllPanelsAndImages, which clears it.
        createHeaderText.text = "Create " + shape.ToString();
    }

    public void ActivatePanelAndImageForSelectedShape(ZoneShape shape)
    {
        // Clearing first leaves only the new shape's panel and image active.
        DisableAllPanelsAndImages();

        predefinedZoneCreationPanel.SetActive(true);

        if (shape == ZoneShape.Polygon)
        {
            nGonPanel.SetActive(true);
            polygonImage.gameObject.SetActive(true);
        }
        else
        {
            // Triangle, square and circle share otherPanel; a shape outside the switch gets that
            // panel with no image.
            otherPanel.SetActive(true);

            switch (shape)
            {
                case ZoneShape.Triangle: triangleImage.gameObject.SetActive(true); break;
                case ZoneShape.Square: squareImage.gameObject.SetActive(true); break;
                case ZoneShape.Circle: circleImage.gameObject.SetActive(true); break;
            }
        }
    }



    public void DisableAllPanelsAndImages()
    {

        nGonPanel.SetActive(false);
        otherPanel.SetActive(false);
        predefinedZoneCreationPanel.SetActive(false);

        polygonImage.gameObject.SetActive(false);
        squareImage.gameObject.SetActive(false);
        triangleImage.gameObject.SetActive(false);
        circleImage.gameObject.SetActive(false);
        createHeaderText.text = "";
    }

    #region Button Subscribtion

    public void SubscribeToButtons()
    {
        triangleButton.onClick.AddListener(OnTriangleButtonClicked);
        squareButton.onClick.AddListener(OnSquareButtonClicked);
        polygonButton.onClick.AddListener(OnPolygonButtonClicked);
        circleButton.onClick.AddListener(OnCircleButtonClicked);
        // Both create buttons go to the same handler, which picks the right input field from the
        // selected shape.
        createButton.onClick.AddListener(CreatePredefinedZone);
        createForPolygonButton.onClick.AddListener(CreatePredefinedZone);
    }

    public void UnsubscribeFromButtons()
    {
        triangleButton.onClick.RemoveListener(OnTriangleButtonClicked);
        squareButton.onClick.RemoveListener(OnSquareButtonClicked);
        polygonButton.onClick.RemoveListener(OnPolygonButtonClicked);
        circleButton.onClick.RemoveListener(OnCircleButtonClicked);
        createButton.onClick.RemoveListener(CreatePredefinedZone);
        createForPolygonButton.onClick.RemoveListener(CreatePredefinedZone);
    }

    private void OnTriangleButtonClicked()
    {
        SelectCreatedPredefinedZone(ZoneShape.Triangle);
    }

    private void OnSquareButtonClicked()
    {
        SelectCreatedPredefinedZone(ZoneShape.Square);
    }

    private void OnPolygonButtonClicked()
    {
        SelectCreatedPredefinedZone(ZoneShape.Polygon);
    }

    private void OnCircleButtonClicked()
    {
        SelectCreatedPredefinedZone(ZoneShape.Circle);
    }

    #endregion

}
