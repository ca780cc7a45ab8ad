/*
 * Shapes the filter-list reply: a status, message and code envelope around one data block. That
 * block's four lists (model types, ages, activities and certificates) fill the dropdowns.
 */
using System;
using System.Collections.Generic;

[Serializable]
public record DataDropdown
{
    public List<ModelType> filters { get; set; }
    public List<Age> ages { get; set; }
    public List<Activity> activites { get; set; }
    public List<Certificate> certificates { get; set; }
}

[Serializable]
public record RootFilterDropdown
{
    public bool status { get; set; }
    public string message { get; set; }
    public string code { get; set; }
    public DataDropdown data { get; set; }
}
