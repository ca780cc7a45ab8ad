/*
 * Tracks whether an object is selected and shows it with an orange Outline, registering the
 * outline with ObjectSelectionCommander and turning on the linked list button's highlight.
 * DeSelect removes the outline, trims the renderer back to two materials and turns the highlight
 * off. Both methods raise their UnityEvent before touching the button.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace LandaDex
{
    public class SelectableObject : MonoBehaviour
    {
        [Header("This Script Marks This Object As A Selectable Object")]
        public bool isSelected;
        [Header("Event that's invoked after the object is selected in EditMode")]
        public UnityEvent onSelect;
        [Header("Event that's invoked after the object is Deselected in EditMode")]
        public UnityEvent onDeselect;

        public ProductListButton productListButton;
        Renderer renderer;

        void Start()
        {
            // A Renderer on the same GameObject is needed, because DeSelect reads its materials.
            renderer = GetComponent<Renderer>();
        }
        public void Select()
        {         
            isSelected = true;

            //new outline stuff//
            Outline _outline;
            // An existing Outline is reused and recolored instead of adding a second one.
            if(gameObject.TryGetComponent<Outline>(out _outline))
            {
                ObjectSelectionCommander.instance.AddOutlineToList(_outline);
                _outline.OutlineColor = new Color32(255 , 157, 35, 255) ;
                _outline.OutlineWidth = 8f;
            }
            else
            {
                Outline _newOutline = (Outline)gameObject.AddComponent(typeof(Outline));
                ObjectSelectionCommander.instance.AddOutlineToList(_newOutline);
                _newOutline.OutlineColor = new Color32(255, 157, 35, 255);
                _newOutline.OutlineWidth = 8f;
            }
            onSelect.Invoke();
            if (productListButton != null)
            {
                productListButton.selectedOutline.enabled = true;
            }
           
        }
        public void DeSelect()
        {
            isSelected = false;
            Outline _outline;
            if(TryGetComponent<Outline>(out _outline))
            {
                Destroy(_outline);
            }
            // Material slots beyond the first two are destroyed from the end and cut off: with
            // four materials, indices 3 and 2 are destroyed and the array is resized to two before
            // being assigned back.
            if(renderer.materials.Length > 2)
            {
                Material[] _materials = renderer.materials;
                for (int i = _materials.Length -1; i > 1; i--)
                {
                    Destroy(_materials[i]);
                }
                Array.Resize(ref _materials, 2);
                renderer.materials = _materials;
            }

            onDeselect.Invoke();
            if (productListButton != null)
            {
                productListButton.selectedOutline.enabled = false;
            }
            

        }


    }

}
