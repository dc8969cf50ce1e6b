using System.Drawing;
using System.Drawing.Drawing2D;

namespace Game_Save_Syncer.Utilities;

public static class ImageUtilities
{
    /// <summary>
    /// Draws the image into a new bitmap of the given size.
    /// </summary>
    public static Bitmap ResizeBitmap(Bitmap image, int width, int height)
    {
        var resized = new Bitmap(width, height);
        using (var graphics = Graphics.FromImage(resized))
        {
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, 0, 0, width, height);
        }
        return resized;
    }
}
