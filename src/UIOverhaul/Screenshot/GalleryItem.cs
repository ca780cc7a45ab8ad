// One image in the local gallery, as ScreenshotGallery.List finds it on disk.
using System;

namespace UIOverhaul.Screenshot
{
    public class GalleryItem
    {
        public string FullPath;
        public string ThumbPath;
        public DateTime CreatedUtc;
        public GallerySource Source;
    }
}
