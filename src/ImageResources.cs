using System.Drawing;

/// <summary>
/// Stand-in for the program's embedded images (splash background, menu icons and the states of
/// the preview box). The art is not part of this build: every image is a blank placeholder bitmap
/// of the size its control expects.
/// </summary>
internal static class ImageResources
{
    internal static Image GetBitmap2() => new Bitmap(620, 390);

    internal static Image GetBitmap4() => new Bitmap(16, 16);

    internal static Image GetBitmap5() => new Bitmap(48, 48);

    internal static Image GetBitmap6() => new Bitmap(48, 48);

    internal static Image GetBitmap7() => new Bitmap(48, 48);

    internal static Image GetBitmap8() => new Bitmap(16, 16);
}
