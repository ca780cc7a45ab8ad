/*
 * Switches a TMP input field between masked and plain text from a Toggle's state. When the toggle
 * is on, the field uses the Password content type, the first image is shown, and that image
 * becomes the toggle's target graphic. When it is off, the field is plain and the second image is
 * used. ForceLabelUpdate redraws the text with the new content type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VisibilityToggler : MonoBehaviour
{
    [SerializeField] private Toggle toggler;
    [SerializeField] private TMP_InputField inputFieldToChangeType;
    [SerializeField] private Image[] toggleImage;

    public void ToggleVisibility()
    {
        inputFieldToChangeType.contentType = toggler.isOn
            ? TMP_InputField.ContentType.Password
            : TMP_InputField.ContentType.Standard;
        ChangeButtonImage(toggler.isOn);
        inputFieldToChangeType.ForceLabelUpdate();
    }

    public void ChangeButtonImage(bool togglerState)
    {
        // toggleImage needs at least two entries: index 0 for the on state and index 1 for the off
        // state.
        toggleImage[0].gameObject.SetActive(togglerState);
        toggleImage[1].gameObject.SetActive(!togglerState);
        if (togglerState)
        {
            // Retargeting makes the toggle's color transition apply to the image that is currently
            // visible.
            toggler.targetGraphic = toggleImage[0];
        }else if (!togglerState)
        {
            toggler.targetGraphic = toggleImage[1];
        }
    }
}
