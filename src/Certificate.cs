/*
 * One certificate filter entry, holding its name directly instead of through meta.
 */
using System;

[Serializable]
public record Certificate
{
    public int id;
    public string name;
}
