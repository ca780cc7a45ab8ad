// Supplies the text UITooltipTrigger shows in the status bar while the pointer is over this object.
public interface ITooltipProvider
{
    string TooltipText { get; }
}
