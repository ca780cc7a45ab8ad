/*
 * Connects named buttons from UserProfileUIManager's shared button dictionary to handlers that
 * switch between the reference creation panels and the reference catalog. The back and close
 * handlers first call ReferenceController to reset inputs and image overviews, so leaving a panel
 * discards what was entered, while a successful load does not reset anything.
 */
using DATA.DataManager;
using UnityEngine;

public class ReferenceUIController : SingletonMonoBehaviour<ReferenceUIController>
{
    [Header("Panels")]
    [SerializeField] public GameObject ReferenceCreatePanel;
    [SerializeField] public GameObject SelectionPanel;
    [SerializeField] public GameObject AddWithGoogleApiPanel;
    [SerializeField] public GameObject AddWithFilePickerPanel;

    // Start is called before the first frame update
    void Start()
    {
        // Each key is looked up by its exact string, so every one must already be in the
        // dictionary when Start runs.
        UserProfileUIManager.instance.UIButtonsDictionary["BackButtonReferenceCreatePanel"].NewListenerAdded(BackButtonReferenceCreatePanelPressed);
        // Both add buttons share one completion handler.
        UserProfileUIManager.instance.UIButtonsDictionary["AddReferenceWithFilePickerButton"].NewListenerAdded(OnReferenceLoaded);
        UserProfileUIManager.instance.UIButtonsDictionary["AddReferenceWithGoogleAPIButton"].NewListenerAdded(OnReferenceLoaded);
        UserProfileUIManager.instance.UIButtonsDictionary["BackButtonFilePickerPanel"].NewListenerAdded(BackButtonPressedOnFilePickerPanel);
        UserProfileUIManager.instance.UIButtonsDictionary["BackButtonGoogleApiPanel"].NewListenerAdded(BackButtonPressedOnGoogleApiPanel);
        // All three close buttons share one handler that hides every add panel.
        UserProfileUIManager.instance.UIButtonsDictionary["closeButtonFilePicker"].NewListenerAdded(CloseGeneralButtonPressed);
        UserProfileUIManager.instance.UIButtonsDictionary["closeButtonSelectionPanel"].NewListenerAdded(CloseGeneralButtonPressed);
        UserProfileUIManager.instance.UIButtonsDictionary["closeButtonGoogleApi"].NewListenerAdded(CloseGeneralButtonPressed);
    }

    /// <summary>
    /// Shows the choice of add method and hides both add panels, so each opening starts at the
    /// selection step; ReferenceCreatePanel itself is not activated here.
    /// </summary>
    public void OpenReferenceCreatePanel()
    {
        SelectionPanel.SetActive(true);
        AddWithFilePickerPanel.SetActive(false);
        AddWithGoogleApiPanel.SetActive(false);
    }

    public void BackButtonReferenceCreatePanelPressed()
    {
        ReferenceCreatePanel.gameObject.SetActive(false);
        ReferenceController.instance.ResetAllInputsAndImageOverviews();
        NewUIController.instance.OpenReferenceCatalog();
    }

    public void OnReferenceLoaded()
    {
        // Unlike the back and close handlers, this makes no reset call.
        ReferenceCreatePanel.SetActive(false);
        NewUIController.instance.OpenReferenceCatalog();
        AddWithFilePickerPanel.gameObject.SetActive(false);
        AddWithGoogleApiPanel.gameObject.SetActive(false);
    }

    public void BackButtonPressedOnGoogleApiPanel()
    {
        ReferenceController.instance.ResetAllInputsAndImageOverviews();
        AddWithGoogleApiPanel.gameObject.SetActive(false);
        ReferenceCreatePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the Google API back handler, this also hides ReferenceController's line renderer.
    /// </summary>
    public void BackButtonPressedOnFilePickerPanel()
    {
        ReferenceController.instance.ResetAllInputsAndImageOverviews();
        AddWithFilePickerPanel.SetActive(false);
        ReferenceCreatePanel.gameObject.SetActive(true);
        ReferenceController.instance.lineRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// SelectionPanel is left in whatever state it was in.
    /// </summary>
    public void CloseGeneralButtonPressed()
    {
        ReferenceController.instance.ResetAllInputsAndImageOverviews();
        AddWithFilePickerPanel.SetActive(false);
        AddWithGoogleApiPanel.SetActive(false);
        ReferenceCreatePanel.gameObject.SetActive(false);
        ReferenceController.instance.lineRenderer.gameObject.SetActive(false);
    }

}
