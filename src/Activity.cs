/*
 * One activity filter entry: id, image string and shared display meta.
 */
using System;

[Serializable]
public record Activity
{
    public int id;
    public string image;
    public FilterMeta meta;
}
