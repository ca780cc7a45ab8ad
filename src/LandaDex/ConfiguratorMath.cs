/*
 * Averages the world positions of GameObjects: for (0,0,0) and (2,4,0), CenterOf returns (1,2,0),
 * and an empty list gives NaN components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaDex
{
    public static class ConfiguratorMath
    {
        public static Vector3 CenterOf(List<GameObject> targets)
        {
            Vector3 center = Vector3.zero;
            foreach (GameObject target in targets)
            {
                center += target.transform.position;
            }
            //Divide for the number of selected objects:
            return center / targets.Count;
        }
    }

}
