/*
 * Tints one of the two menu buttons as active: Start caches the Image components of the profile
 * and projects buttons from the UI manager's button dictionary, and ChangeActiveColor resets both
 * to white before tinting the given image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveMenuColor : MonoBehaviour
{
    private Image profileButtonImage;
    private Image projectsButtonImage;
    private void Start()
    {
        profileButtonImage = SingletonMonoBehaviour<UserProfileUIManager>.instance.UIButtonsDictionary["profileMenuButton"]
            .buttonIButton.GetComponent<Image>();
        projectsButtonImage = SingletonMonoBehaviour<UserProfileUIManager>.instance.UIButtonsDictionary["projectsMenuButton"]
            .buttonIButton.GetComponent<Image>();
    }
    public void ChangeActiveColor(Image image)
    {
        projectsButtonImage.color = Color.white;
        profileButtonImage.color = Color.white;
        // The tint is applied after both resets, so passing either cached image leaves only that
        // one highlighted.
        image.color = new Color(0.9f, 1, 1);
    }
}
