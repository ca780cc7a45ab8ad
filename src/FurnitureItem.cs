/*
 * Shapes the product-list reply: a status, message and code envelope around a list of products.
 * Each product holds strings for its code, image, drop height and safety area, plus an age record
 * and a list of files.
 */
using System;
using System.Collections.Generic;

[Serializable]
public record FileData
{
    public string file;
    public string upper_id;
}

[Serializable]
public record ProductData
{
    public int id;
    public string code;
    public string featured_image;
    public string drop_height;
    public string security_area;
    public AgeData age;
    public List<FileData> files;
}

[Serializable]
public record AgeData
{
    public int id;
    public string name;
}

[Serializable]
public record RootData
{
    public bool status;
    public string message;
    public string code;
    public List<ProductData> data;
}
