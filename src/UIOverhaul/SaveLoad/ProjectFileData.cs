using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.SaveLoad
{
    /// <summary>
    /// JSON models for project save/load.
    /// </summary>
    [Serializable]
    public class ProjectFileData
    {
        public List<SavedModelData> models = new();
        public List<SavedGroundAreaData> groundAreas = new();
        public List<SavedLayerData> layers = new();
        public string projectName;
        public string date;
        public int version = 2;
        public string dwgFilePath;
        public SavedCameraData camera;
    }

    [Serializable]
    public class SavedModelData
    {
        /// <summary>
        /// Product code from the product catalog.
        /// </summary>
        public string productCode;

        /// <summary>
        /// Url to an FBX for the 3D representation of the 2D shape.
        /// </summary>
        public string fbxUrl;

        /// <summary>
        /// Url to a DWG file of the 2D shape.
        /// </summary>
        public string dwgUrl;

        public float posX;
        public float posY;
        public float posZ;
        public float rotX;
        public float rotY;
        public float rotZ;
        public bool safezoneFlipped;

        // Scale settings defaulted to 1 to avoid zero error and modifying existing data
        public float scaleX = 1;
        public float scaleY = 1;
        public float scaleZ = 1;
    }

    [Serializable]
    public class SavedGroundAreaData
    {
        public string guid;
        public string name;
        public bool isOpen;
        public int materialType;
        public bool hasBorder;
        public List<Vec2> vertices = new();
        public List<BezierAnchorData> bezierAnchors = new();
        public string customMaterialId;
        public string dwgShapeId;
        public bool supportsEdgeHandles;
    }

    [Serializable]
    public class BezierAnchorData
    {
        public Vec2 inHandle;
        public Vec2 outHandle;
    }

    [Serializable]
    public class SavedLayerData
    {
        public List<SavedLayerData> childLayers = new();
        public List<string> areaGuids = new();
        public string guid;
        public string name;
        public bool isVisible = true;
        public bool isExpanded = true;
    }

    [Serializable]
    public class Vec2
    {
        public float x;
        public float y;

        public Vec2() { }
        public Vec2(float x, float y) { this.x = x; this.y = y; }
    }

    [Serializable]
    public class SavedCameraData
    {
        public bool is3D;
        public float posX;
        public float posY;
        public float posZ;
        public float rotX;
        public float rotY;
        public float rotZ;
        public float rotW;
        public float zoom;
    }
}
