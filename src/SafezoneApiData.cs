/*
 * Holds one serializable record whose only data is a string list.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable] public record SafezoneApiData
{
    public List<string> files;
}
