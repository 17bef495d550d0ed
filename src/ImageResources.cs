using System.Drawing;

/// <summary>
/// Stand-in for the program's embedded images (splash background, menu icons and the states of
/// the preview box). The art is not part of this build: every image is a blank placeholder bitmap
/// of the size its control expects.
/// </summary>
internal static class ImageResources
{
    internal static Image GetSplashBackground() => new Bitmap(620, 390);

    internal static Image GetRemoteFlowsIcon() => new Bitmap(16, 16);

    internal static Image GetNoCaptureImage() => new Bitmap(48, 48);

    internal static Image GetCaptureImage() => new Bitmap(48, 48);

    internal static Image GetCaptureHoverImage() => new Bitmap(48, 48);

    internal static Image GetReloadIcon() => new Bitmap(16, 16);
}
