/*
 * One model-type filter entry: id, brand id and shared display meta.
 */
using System;

[Serializable]
public record ModelType
{
    public int id;
    public int brand_id;
    public FilterMeta meta;
}
