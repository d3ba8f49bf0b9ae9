/*
 * Two Texture2D extension methods that resample an image to a target size with bilinear filtering.
 * ResampleAndCrop scales the image so the target is fully covered and cuts the overflow evenly
 * from both sides. ResampleAndLetterbox scales it so the whole image fits and fills the uncovered
 * margins with a background color. Both read the source with GetPixels32, so the source must be
 * readable, and both return a new texture with mipmaps updated.
 */
using UnityEngine;

public static class TextureTools
{
    public static Texture2D ResampleAndCrop(this Texture2D source, int targetWidth, int targetHeight)
    {
        int sourceWidth = source.width;
        int sourceHeight = source.height;
        float sourceAspect = (float)sourceWidth / sourceHeight;
        float targetAspect = (float)targetWidth / targetHeight;
        int xOffset = 0;
        int yOffset = 0;
        float factor = 1;
        // Example: a 200x100 source to 100x100 gives aspect 2 > 1, factor 100/100 = 1 and xOffset
        // (200 - 100*1)*0.5 = 50. Target columns 0..99 then read source columns 50..149.
        if (sourceAspect > targetAspect)
        { // crop width
            factor = (float)targetHeight / sourceHeight;
            xOffset = (int)((sourceWidth - sourceHeight * targetAspect) * 0.5f);
        }
        else
        { // crop height
            factor = (float)targetWidth / sourceWidth;
            yOffset = (int)((sourceHeight - sourceWidth / targetAspect) * 0.5f);
        }
        Color32[] data = source.GetPixels32();
        Color32[] targetData = new Color32[targetWidth * targetHeight];
        for (int y = 0; y < targetHeight; y++)
        {
            // Maps the target row back to a source row. A row past the last one is clamped to it
            // with weight 0.
            float pixely = (y / factor) + yOffset;
            int pixely0 = (int)pixely;
            if (pixely0 >= sourceHeight)
            {
                pixely0 = sourceHeight - 1;
                pixely = pixely0;
            }
            int pixely1 = pixely0 + 1;
            if (pixely1 >= sourceHeight)
                pixely1 = sourceHeight - 1;

            float weighty = pixely - pixely0;
            // Row numbers become starting indices in the row-major pixel array.
            pixely0 *= sourceWidth;
            pixely1 *= sourceWidth;

            for (int x = 0; x < targetWidth; x++)
            {
                float pixelx = (x / factor) + xOffset;
                int pixelx0 = (int)pixelx;
                if (pixelx0 >= sourceWidth)
                {
                    pixelx0 = sourceWidth - 1;
                    pixelx = pixelx0;
                }

                int pixelx1 = pixelx0 + 1;
                if (pixelx1 >= sourceWidth)
                    pixelx1 = sourceWidth - 1;
                float weightx = pixelx - pixelx0;
                Color32 c0 = data[pixelx0 + pixely0];
                Color32 c1 = data[pixelx0 + pixely1];
                Color32 c2 = data[pixelx1 + pixely0];
                Color32 c3 = data[pixelx1 + pixely1];
                // The four weights sum to 1. Example: weightx 0.25 and weighty 0 give 75% of c0
                // and 25% of c2.
                float f0 = (1f - weightx) * (1f - weighty);
                float f1 = (1f - weightx) * weighty;
                float f2 = weightx * (1f - weighty);
                float f3 = weightx * weighty;
                float r = c0.r * f0 + c1.r * f1 + c2.r * f2 + c3.r * f3;
                float g = c0.g * f0 + c1.g * f1 + c2.g * f2 + c3.g * f3;
                float b = c0.b * f0 + c1.b * f1 + c2.b * f2 + c3.b * f3;
                float a = c0.a * f0 + c1.a * f1 + c2.a * f2 + c3.a * f3;
                int newIndex = y * targetWidth + x;
                // Casting to byte truncates, so 127.9 becomes 127.
                targetData[newIndex].r = (byte)r;
                targetData[newIndex].g = (byte)g;
                targetData[newIndex].b = (byte)b;
                targetData[newIndex].a = (byte)a;
            }
        }
        Texture2D asTexture = new Texture2D(targetWidth, targetHeight);
        asTexture.SetPixels32(targetData);
        asTexture.Apply(true);
        return asTexture;
    }

    public static Texture2D ResampleAndLetterbox(this Texture2D source, int targetWidth, int targetHeight, Color aBackground)
    {
        int sourceWidth = source.width;
        int sourceHeight = source.height;
        float sourceAspect = (float)sourceWidth / sourceHeight;
        float targetAspect = (float)targetWidth / targetHeight;
        float xOffset = 0.0f;
        float yOffset = 0.0f;
        
        float factor = 1;
        // Example: a 200x100 source to 100x100 gives factor 100/200 = 0.5 and yOffset (100 -
        // 200)*0.5 = -50. pixely = 2y - 50, so only target rows 25..74 land inside the source and
        // the rest get the background.
        if (sourceAspect > targetAspect)
        { // scale width
            factor = (float)targetWidth / sourceWidth;
            yOffset = (sourceHeight - sourceWidth / targetAspect) * 0.5f;
        }
        else
        { // scale height
            factor = (float)targetHeight / sourceHeight;
            xOffset = (sourceWidth - sourceHeight * targetAspect) * 0.5f;
        }
        Color32[] data = source.GetPixels32();
        Color32[] targetData = new Color32[targetWidth * targetHeight];

        Color32 clearWithBackground = aBackground;
        for (int y = 0; y < targetHeight; y++)
        {
            float pixely = (y / factor) + yOffset;
            int pixely0 = (int)pixely;
            // clear pixel if outside of the image
            if (pixely0 >= sourceHeight || pixely0 < 0)
            {
                int index = y * targetWidth;
                for (int x = 0; x < targetWidth; x++)
                {
                    targetData[index + x] = clearWithBackground;
                }
                continue;
            }
            int pixely1 = pixely0 + 1;

            // The weight is taken before pixely1 is clamped, so on the last source row the second
            // sample repeats the same row.
            float weighty = pixely - pixely0;

            if (pixely1 >= sourceHeight)
                pixely1 = sourceHeight - 1;

            pixely0 *= sourceWidth;
            pixely1 *= sourceWidth;

            for (int x = 0; x < targetWidth; x++)
            {
                int index = x + y * targetWidth;
                float pixelx = (x / factor) + xOffset;
                int pixelx0 = (int)pixelx;

                // clear pixel if outside of the image
                if (pixelx0 >= sourceWidth || pixelx0 < 0)
                {
                    targetData[index] = clearWithBackground;
                    continue;
                }

                int pixelx1 = pixelx0 + 1;
                if (pixelx1 >= sourceWidth)
                    pixelx1 = sourceWidth - 1;
                float weightx = pixelx - pixelx0;
                Color32 c0 = data[pixelx0 + pixely0];
                Color32 c1 = data[pixelx0 + pixely1];
                Color32 c2 = data[pixelx1 + pixely0];
                Color32 c3 = data[pixelx1 + pixely1];
                float f0 = (1f - weightx) * (1f - weighty);
                float f1 = (1f - weightx) * weighty;
                float f2 = weightx * (1f - weighty);
                float f3 = weightx * weighty;
                float r = c0.r * f0 + c1.r * f1 + c2.r * f2 + c3.r * f3;
                float g = c0.g * f0 + c1.g * f1 + c2.g * f2 + c3.g * f3;
                float b = c0.b * f0 + c1.b * f1 + c2.b * f2 + c3.b * f3;
                float a = c0.a * f0 + c1.a * f1 + c2.a * f2 + c3.a * f3;

                targetData[index].r = (byte)r;
                targetData[index].g = (byte)g;
                targetData[index].b = (byte)b;
                targetData[index].a = (byte)a;
            }
        }
        Texture2D asTexture = new Texture2D(targetWidth, targetHeight);
        asTexture.SetPixels32(targetData);
        asTexture.Apply(true);
        return asTexture;
    }
}
