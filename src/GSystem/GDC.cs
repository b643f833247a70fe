/*
 * Draws onto a SkiaSharp canvas through a thin wrapper that keeps one shared SKPaint holding the
 * current color, font, pen width and antialiasing. A GDC either wraps a canvas passed in by an
 * on-screen control, or, through CreateDC, owns an off-screen bitmap and canvas that GetImage can
 * hand over as a GImage. Text, lines and outlines use the shared paint, so SetColor, SetFont and
 * SetPenWidth must come before the calls they affect; fills and images use paints of their own.
 * Transform calls change the canvas matrix, which TransformPoints and TransformVector read back.
 */
using System;

using SkiaSharp;
using Xamarin.Forms;

namespace GSystem
{
    /* Wrapper for SkiaSharp drawing library */

    public class GFont
    {
        public string m_pFaceName;
        public float m_ptSize;
        public GFontStyle m_style;

        public GFont(string pFaceName, float ptSize, GFontStyle style)
        {
            m_pFaceName = pFaceName;
            m_ptSize = ptSize;
            m_style = style;
        }
    }

    public class GDC
    {
        /* Wrapper for common drawing mode, given a context
         * that is set to draw that make it easier draw stuff
         */

        private SKCanvas m_canvas;
        /// <summary>
        /// Holds the last value SKCanvas.Save returned and counts down on each Restore; Restore
        /// does nothing once it reaches zero.
        /// </summary>
        private int m_save;
        private SKBitmap m_bitmap;
        /// <summary>
        /// Shared paint for text, lines and outlines. Only the public constructor turns on
        /// antialiasing, so an off-screen context draws without it.
        /// </summary>
        private SKPaint m_paint = new SKPaint();
        private GCustomControl m_pCtl;
        /// <summary>
        /// True for the off-screen form, whose canvas this context created and so disposes.
        /// </summary>
        private bool m_ownCanvas;

        public GDC(SKCanvas canvas, GCustomControl pCtl)
        {
            m_canvas = canvas;
            m_pCtl = pCtl;
            m_paint.IsAntialias = true; 
        }

        /// <summary>
        /// Off-screen form used by CreateDC: the context owns both the canvas and the bitmap the
        /// canvas draws into, and has no control.
        /// </summary>
        private GDC(SKCanvas canvas, SKBitmap bitmap)
        {
            m_canvas = canvas;
            m_bitmap = bitmap;
            m_ownCanvas = true;
        }

        public GCustomControl GetControl()
        {
            return m_pCtl;
        }
        public void Dispose()
        {
            // Only a canvas this context created is disposed; an on-screen canvas stays its owner's.
            if (m_ownCanvas)
            {
                m_canvas.Dispose();
                m_ownCanvas = false;
            }
            if (m_bitmap != null)
            {
                m_bitmap.Dispose();
                m_bitmap = null;
            }
            m_pCtl = null;
        }

        public GImage GetImage()
        {
            if (m_bitmap != null)
            {
                // The bitmap moves to the image and the field is cleared, so a later Dispose
                // leaves it alone and a second call returns null.
                GImage image = new GImage(m_bitmap);
                m_bitmap = null;
                return image;
            }
            return null;
        }

        public static GDC CreateDC(int width, int height, GCustomControl pCtl)
        {
            // A non-opaque bitmap of width by height pixels, wrapped in a canvas that draws
            // straight into it.
            SKBitmap bitmap = new SKBitmap(width, height, false);
            SKCanvas pCanvas = new SKCanvas(bitmap);
            return new GDC(pCanvas, bitmap);
        }

        private SKColor ConvertColor(GColor color)
        {
            // Channels are expected in 0..1 and are scaled to bytes with truncation, e.g. 0.5
            // gives 127.
            return new SKColor((byte)(color.m_red * 255),
                    (byte)(color.m_green * 255),
                    (byte)(color.m_blue * 255),
                    (byte)(color.m_alpha * 255));
        }

        public GResult GetTextExtent(string pText, int len, out GSizeF pRet, int flags = 0, int width = 0)
        {
            SKRect bounds = new SKRect();
            // A len of 0 measures the whole string. The width comes from the measured text and the
            // height from the font's recommended line spacing, not from the text bounds.
            if (len != 0 && len < pText.Length)
            {
                pText = pText.Substring(0, len);
            }
            float x = m_paint.MeasureText(pText, ref bounds);
            float y = m_paint.GetFontMetrics(out SKFontMetrics metrics);
            pRet = new GSizeF(x, y);
            return GResult.Ok;
        }

        public void Save()
        {
            m_save = m_canvas.Save();
        }

        public void Restore()
        {
            if (m_save > 0)
            {
                m_canvas.Restore();
                m_save--;
            }
        }

        public void ClipToRect(GRect rect)
        {
            // The clip stays on the canvas for all later drawing until a Restore pops a state
            // saved before this call.
            m_canvas.ClipRect(rect.ToSKRect());
        }

        public void Draw9Patch(GImage[] pBorder, GRect viewRect, int[] pMargin)
        {
        }

        public GResult FillRect(GRectF rect, GColor color)
        {
            /* Paint a rectangle with a color */
            using SKPaint paint = new SKPaint();
            paint.Style = SKPaintStyle.Fill;
            paint.Color = ConvertColor(color);
            // This overload takes x, y, width and height, matching GRectF's fields. The fresh
            // paint leaves antialiasing off.
            m_canvas.DrawRect(rect.m_x, rect.m_y, rect.m_width, rect.m_height, paint);
            return (GResult.Ok);
        }

        public GResult DrawRect(GRectF rect, GColor color)
        {
            /* Draw a rectangle outline with a color */
            using SKPaint paint = m_paint.Clone();
            // The clone keeps the shared paint's antialiasing and pen width; only style and color
            // are changed for this outline.
            paint.Style = SKPaintStyle.Stroke;
            paint.Color = ConvertColor(color);
            m_canvas.DrawRect(rect.m_x, rect.m_y, rect.m_width, rect.m_height, paint);
            return (GResult.Ok);
        }

        public GResult DrawImage(GRectF rect, GImage pImage, double alpha = 1.0, GRect pSrcRect = null, int flags = 0)
        {
            // Without a source rectangle the whole image is drawn.
            SKRect src = pSrcRect != null ? pSrcRect.ToSKRect() : new SKRect(0, 0, pImage.m_bitmap.Width, pImage.m_bitmap.Height);
            // For opacity below 1, the paint's alpha is 255 times alpha, e.g. 0.5 gives 127, and
            // scales how opaque the bitmap is drawn.
            if (alpha != 1.0)
            {
                SKColor color = new SKColor(0, 0, 0, (byte)(255 * alpha));
                using SKPaint paint = new SKPaint();
                paint.Color = color;
                m_canvas.DrawBitmap(pImage.m_bitmap, src, rect.ToSKRect(), paint);
            }
            else
                m_canvas.DrawBitmap(pImage.m_bitmap, src, rect.ToSKRect());

            return (GResult.Ok);
        }

        public GResult ScaleTransform(double sx, double sy)
        {
            m_canvas.Scale((float)sx, (float)sy);
            return (GResult.Ok);
        }

        public GResult TranslateTransform(double tx, double ty)
        {
            m_canvas.Translate((float)tx, (float)ty);
            return (GResult.Ok);
        }

        public GResult RotateTransform(double angle)
        {
            m_canvas.RotateDegrees((float)angle);
            return (GResult.Ok);
        }

        /// <summary>
        /// With toDevice, the total matrix maps drawing coordinates to device pixels. Otherwise its
        /// inverse maps back, which fails when the matrix cannot be inverted, such as after a zero
        /// scale.
        /// </summary>
        private bool GetMatrix(bool toDevice, out SKMatrix matrix)
        {
            if (toDevice)
            {
                matrix = m_canvas.TotalMatrix;
            }
            else if (!(m_canvas.TotalMatrix.TryInvert(out matrix)))
            {
                return (false);
            }
            return true;
        }
        public GResult TransformPoints(bool toDevice, GPointFMutable[] pPoints)
        {
            if (!GetMatrix(toDevice, out SKMatrix matrix))
            {
                return GResult.Fail;
            }
            // Points are rewritten in place, so the caller's array holds the mapped values
            // afterwards.
            foreach (GPointFMutable p in pPoints)
            {
                SKPoint mapped = matrix.MapPoint(p.m_x, p.m_y);
                p.m_x = mapped.X;
                p.m_y = mapped.Y;
            }
            return GResult.Ok;
        }

        public GSizeF TransformVector(bool toDevice, GSizeF pVector)
        {
            if (!GetMatrix(toDevice, out SKMatrix matrix))
            {
                return null;
            }

            // Mapping both the origin and the vector's end and then subtracting cancels any
            // translation. After Translate(10,20) and Scale(2,2), the vector (3,4) maps to the
            // points (10,20) and (16,28), giving (6,8).
            SKPoint[] pPoints = new SKPoint[2];
            pPoints[0] = new SKPoint(0, 0);
            pPoints[1] = new SKPoint(pVector.m_cx, pVector.m_cy);

            SKPoint[] pMapped = matrix.MapPoints(pPoints);
            return new GSizeF(
                (pMapped[1].X - pMapped[0].X),
                (pMapped[1].Y - pMapped[0].Y));
        }

        public GResult SetColor(GColor color)
        {
            m_paint.Color = ConvertColor(color);
            return (GResult.Ok);
        }

        public GResult SetFont(GFont pFont)
        {
            // Only the Bold and Italic flags are read; width stays normal, and the point size
            // becomes the paint's text size.
            SKFontStyleWeight weight =
                ((pFont.m_style & GFontStyle.Bold) != 0) ?
                SKFontStyleWeight.Bold :
                SKFontStyleWeight.Normal;

            SKFontStyleWidth width = SKFontStyleWidth.Normal;

            SKFontStyleSlant slant =
                ((pFont.m_style & GFontStyle.Italic) != 0) ?
                SKFontStyleSlant.Italic :
                SKFontStyleSlant.Upright;

            m_paint.TextSize = pFont.m_ptSize;
            m_paint.Typeface = SKTypeface.FromFamilyName(pFont.m_pFaceName,
                weight, width, slant);
            return (GResult.Ok);
        }

        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            m_canvas.DrawLine(x1, y1, x2, y2, m_paint);
        }

        private void WrapText(float x, float y, string pText, int len,
            GTextFlags flags, int width)
        {
            // Wraps each newline-separated line word by word. xoff advances by each word's width
            // plus one space, and empty pieces from repeated spaces still add a space. With width
            // 100, a space of 5 and words 60 and 50 wide, the second word would start at 65; 65+50
            // exceeds 100, so it moves to the next line at xoff 0.
            float spaceWidth = m_paint.MeasureText(" ");
            float lineSpace = m_paint.GetFontMetrics(out SKFontMetrics metrics);
            if (len > 0 && len < pText.Length)
                pText = pText.Substring(0, len);

            string[] pLines = pText.Split('\n');

            foreach (string pLine in pLines)
            {
                float xoff = 0;

                string[] pWords = pLine.Split(' ');

                foreach (string pStr in pWords)
                {
                    if (pStr.Length > 0)
                    {
                        float wordSize = m_paint.MeasureText(pStr);

                        // Words are measured without the trailing space, but xoff includes the
                        // spaces already placed.
                        // The first word of a line stays on it even when wider than the width.
                        if (xoff > 0 && xoff + wordSize > width)
                        {
                            xoff = 0;
                            y += lineSpace;
                        }
                        // Each word is drawn at its baseline, found as in TextOut.
                        m_canvas.DrawText(pStr, x + xoff, y -
                            m_paint.FontMetrics.Ascent, m_paint);
                        xoff += wordSize;
                    }
                    xoff += spaceWidth;
                }
                // y advances by one line spacing after each newline-separated line, on top of any
                // wraps inside it.
                y += lineSpace;
            }
        }
        public GResult TextOut(float x, float y, string pText, int len = -1,
            GTextFlags flags = GTextFlags.AlignLeft, int width = 0)
        {
            // A len of -1 or 0 draws the whole text. A width of 0 turns off both wrapping and
            // alignment.
            if (len > 0 && len < pText.Length)
                pText = pText.Substring(0, len);
            if (width != 0)
            {
                if ((flags & GTextFlags.WordWrap) != 0)
                {
                    /* Arrange text into lines that word wrap into the maximum width */
                    WrapText(x, y, pText, len, flags, width);
                    return (GResult.Ok);
                }
                else
                {
                    float totalWidth = m_paint.MeasureText(pText);
                    // Alignment offsets x within width, e.g. with width 200 and text 80 wide,
                    // centred text moves right by 60 and right-aligned text by 120. Text wider
                    // than width gives a negative offset.
                    switch (flags & GTextFlags.AlignHorz)
                    {
                        case GTextFlags.AlignCenter:
                            x += (width - totalWidth) / 2;
                            break;
                        case GTextFlags.AlignRight:
                            x += (width - totalWidth);
                            break;
                    }
                }
            }
            // y is given as the top of the text; Skia reports ascent as negative, so subtracting
            // it moves y down to the baseline that DrawText needs.
            y -= m_paint.FontMetrics.Ascent;
            m_canvas.DrawText(pText, x, y, m_paint);
            return (GResult.Ok);
        }

        public GResult SetPenWidth(float width)
        {
            // Affects lines and outlines drawn with the shared paint, including DrawRect through
            // its clone.
            m_paint.StrokeWidth = width;
            return (GResult.Ok);
        }
    }
}
