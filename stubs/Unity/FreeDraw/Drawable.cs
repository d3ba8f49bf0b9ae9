// Stand-in for the FreeDraw package's Drawable: a drawing canvas kept in a Texture2D (pixels as
// Unity keeps them). The user's pen is the host's part: Stroke(points) draws through pixel
// positions with the pen colour and width; ResetCanvas clears it to Reset_Colour.
using UnityEngine;

namespace FreeDraw
{
    public class Drawable : MonoBehaviour
    {
        public static Color Pen_Colour = Color.red;
        public static int Pen_Width = 3;

        public Color Reset_Colour = new Color(1f, 1f, 1f, 0f);
        public bool Reset_Canvas_On_Play = true;

        /// <summary>The canvas (the texture the scene shows, e.g. a RawImage's).</summary>
        public Texture2D drawable_texture = new Texture2D(512, 256);

        void Awake()
        {
            if (Reset_Canvas_On_Play) ResetCanvas();
        }

        /// <summary>Fills the whole canvas with Reset_Colour.</summary>
        public void ResetCanvas()
        {
            var clean = new Color[drawable_texture.width * drawable_texture.height];
            for (int i = 0; i < clean.Length; i++) clean[i] = Reset_Colour;
            drawable_texture.SetPixels(clean);
            drawable_texture.Apply();
        }

        /// <summary>The user drags the pen through these pixel positions (one point is a dot).</summary>
        public void Stroke(params Vector2[] points)
        {
            for (int i = 0; i < points.Length; i++)
                ColourBetween(points[i], points[i > 0 ? i - 1 : 0], Pen_Width, Pen_Colour);
        }

        /// <summary>Paints a line of the given width from start to end and applies it.</summary>
        public void ColourBetween(Vector2 start_point, Vector2 end_point, int width, Color color)
        {
            float distance = (end_point - start_point).magnitude;
            int steps = Mathf.Max(1, Mathf.CeilToInt(distance));
            for (int s = 0; s <= steps; s++)
            {
                Vector2 p = start_point + (end_point - start_point) * ((float)s / steps);
                MarkPixelsToColour(p, width, color);
            }
            drawable_texture.Apply();
        }

        void MarkPixelsToColour(Vector2 center, int pen_thickness, Color color)
        {
            int cx = Mathf.RoundToInt(center.x), cy = Mathf.RoundToInt(center.y);
            for (int x = cx - pen_thickness; x <= cx + pen_thickness; x++)
                for (int y = cy - pen_thickness; y <= cy + pen_thickness; y++)
                    drawable_texture.SetPixel(x, y, color);
        }
    }
}
