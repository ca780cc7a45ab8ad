// An overlay that OverlayManager can close when another overlay takes the screen.
namespace UIOverhaul.UI
{
    public interface IDismissable
    {
        void Dismiss();
    }
}
