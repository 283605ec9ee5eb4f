namespace LanraVex.Modules.LanraVexGallery
{
    public static class Constants
    {
        // Query-string keys of a file manager page: the gallery to show, and the module that
        // shows it.
        public const string ia3GalleryViewsDataGalleryID = "GalleryID";
        public const string ia3GalleryViewsGalleryModuleId = "GalleryViewsID";
    }
}
