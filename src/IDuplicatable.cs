// A zone-list entry that Ctrl+D copies (DuplicateManager). Duplicate stores the copy in duplicatedObject;
// the duplicate commands delete and restore that copy through its deletable.
public interface IDuplicatable
{
    DuplicatableType DuplicatableType { get; set; }
    IDuplicatable duplicatedObject { get; set; }
    IDeletable deletable { get; set; }
    void Duplicate();
}
