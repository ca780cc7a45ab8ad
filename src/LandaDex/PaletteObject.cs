/*
 * Marks a GameObject as a palette entry that points at Targetprefab.
 */
using UnityEngine;

namespace LandaDex
{
    public class PaletteObject : MonoBehaviour
    {
        [Header("This Script Marks This Object As A Palette Object")]
        public GameObject Targetprefab;


    }

}
