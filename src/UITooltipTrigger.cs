using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Add to any GameObject with an ITooltipProvider to show tooltip text
/// in the UIStatusTextField when hovered. 
/// Just attach this alongside any ITooltipProvider on the same GameObject.
/// </summary>
public class UITooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private ITooltipProvider provider;

    private void Awake()
    {
        provider = GetComponent<ITooltipProvider>();
        if (provider == null)
        {
            Debug.LogWarning($"UITooltipTrigger: No ITooltipProvider found on '{gameObject.name}'. Disabling.");
            enabled = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (provider == null) return;
        if (!string.IsNullOrEmpty(provider.TooltipText))
            UIStatusTextField.Show(provider.TooltipText);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UIStatusTextField.Clear();
    }
}
