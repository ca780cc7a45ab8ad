/*
 * One age-group filter entry: an id plus its shared display meta.
 */
using System;

[Serializable]
public record Age
{
    public int id;
    public FilterMeta meta;
}
