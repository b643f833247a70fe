// Stand-in for SkiaSharp.Views.Forms (SKCanvasView and its paint event); the host paints it.
using System;
using SkiaSharp;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : Xamarin.Forms.View
    {
        // Raised when any canvas asks to be repainted; the host paints it later.
        public static event EventHandler SurfaceInvalidated;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize { get; private set; }

        public bool IsSurfaceInvalid { get; private set; } = true;

        public void InvalidateSurface()
        {
            IsSurfaceInvalid = true;
            SurfaceInvalidated?.Invoke(this, EventArgs.Empty);
        }

        // The host paints the canvas onto a surface of the view's size on screen.
        public void PaintOn(SKSurface surface, SKImageInfo info)
        {
            IsSurfaceInvalid = false;
            CanvasSize = new SKSize(info.Width, info.Height);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
