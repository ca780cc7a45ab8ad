/*
 * Records that mirror the popular-models response: an envelope with status, message, code and a
 * list of model entries. Field names match the JSON keys that JsonUtility maps onto them.
 */
using System;
using System.Collections.Generic;

public record PopularModels
{
    public bool status;
    public string message;
    public string code;
    public List<ModelData> data;
}

[Serializable]
public record ModelData
{
    public int id;
    public string code;
    public string featured_image;
    /// <summary>
    /// Arrives as text, not a number.
    /// </summary>
    public string drop_height;
    public string security_area;
    public AgeData age;
    public ModelFile[] files;
    public int price;
}

[Serializable]
public record ModelFile
{
    public string file;
    public string upper_id;
}
