/* Stand-in for the host's native module acblock.crx, of which the plug-ins call acdbMakeDrawingPreview (Cdecl).
   The host draws the preview image of a drawing database there; drawing is a renderer's work, which the stand-in
   does not do, so it makes no image and returns eOk (0), or eInvalidInput (5) without a database.
   Built by stubs/AutoCAD/AutoCAD.csproj as libacblock.so; braraVia.AutoCAD.dll.config maps acblock.crx to it. */
int acdbMakeDrawingPreview(void *db, unsigned char unused)
{
    (void)unused;
    return db ? 0 : 5;
}
