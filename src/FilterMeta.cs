/*
 * Display data shared by the model type, age and activity filter entries.
 */
using System;

[Serializable]
public record FilterMeta
{
    public string name;
    public string upper_id;
}
