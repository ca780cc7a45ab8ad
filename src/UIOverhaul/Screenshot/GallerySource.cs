// Which gallery folder an image belongs to: scene screenshots or AI render results.
namespace UIOverhaul.Screenshot
{
    public enum GallerySource
    {
        Screenshot,
        AIRender
    }
}
