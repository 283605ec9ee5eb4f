-- The module's tables, in the platform's database (connection string SiteSqlServer).
-- Flags are 0 or 1; a module or portal without a row gets the defaults below.

-- The view count of each gallery, shown on a file manager page.
CREATE TABLE LanraVexGallery_GalleryViews (
    GalleryID INTEGER PRIMARY KEY,
    Views INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE LanraVexGallery_ErrorLog (
    LogID INTEGER PRIMARY KEY,
    LogTime TEXT NOT NULL,
    PortalID INTEGER,
    UserID INTEGER,
    Location TEXT,
    Exception TEXT
);

CREATE TABLE LanraVexGallery_PortalSettings (
    PortalID INTEGER PRIMARY KEY,
    DisableSharingButtons BOOLEAN NOT NULL DEFAULT 0
);

-- The lite lightbox (KQALA2 or COLORBOX); WrapperResizeDuration is FAST or SLOW.
CREATE TABLE LanraVexGallery_SmbLiteSettings (
    PortalID INTEGER NOT NULL,
    ModuleID INTEGER NOT NULL,
    WrapperResizeDuration TEXT NOT NULL DEFAULT 'FAST',
    ShowFacbook BOOLEAN NOT NULL DEFAULT 0,
    ShowGooglePlus BOOLEAN NOT NULL DEFAULT 0,
    ShowTwitter BOOLEAN NOT NULL DEFAULT 0,
    ShowLinkedin BOOLEAN NOT NULL DEFAULT 0,
    ShowPinterst BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (PortalID, ModuleID)
);

-- The full social media box (KOELN4).
CREATE TABLE LanraVexGallery_SmbSettings (
    PortalID INTEGER NOT NULL,
    ModuleID INTEGER NOT NULL,
    ShowThumbnails BOOLEAN NOT NULL DEFAULT 0,
    showDetailsPanel BOOLEAN NOT NULL DEFAULT 0,
    ShowSocialSharing BOOLEAN NOT NULL DEFAULT 0,
    ShowFacbook BOOLEAN NOT NULL DEFAULT 0,
    ShowGooglePlus BOOLEAN NOT NULL DEFAULT 0,
    ShowTwitter BOOLEAN NOT NULL DEFAULT 0,
    ShowLinkedin BOOLEAN NOT NULL DEFAULT 0,
    ShowPinterst BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (PortalID, ModuleID)
);
