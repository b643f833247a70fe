/*
 * Draws a resource bitmap stretched over a SkiaSharp canvas view held in a Grid laid out to fill
 * its parent. The constructor builds the view, loads the bitmap and hooks the paint handler;
 * Dispose unhooks it and frees the bitmap.
 */
using System;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace GSystem
{
    internal class GCustomBackground : IDisposable
    {
        private SKCanvasView m_view=null;                   // 描画対象
        public Grid             m_grid;

        private SKBitmap        m_bitmap = null;            // 描画画像

        public GCustomBackground(string pPath)
        {
            m_view = new SKCanvasView();

            m_grid = new Grid
            {
                Children = { m_view }             // ★ ここに子を直接指定
            };

            m_bitmap = GSystem.LoadBitmapResource(pPath);  // 描画ファイルのロード

            // Proportional flags with bounds (0,0,1,1) make the grid fill an AbsoluteLayout parent
            // at any size.
            AbsoluteLayout.SetLayoutBounds(m_grid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(m_grid, AbsoluteLayoutFlags.All);

            m_view.PaintSurface += OnPainting;            // 画面再描画
        }

        ~GCustomBackground()
        {

        }

        public void Dispose()
        {
            if (m_view != null)
            {
                // Unhooking stops OnPainting, which reads m_view and m_bitmap, from being called
                // after they are cleared.
                m_view.PaintSurface -= OnPainting;
                m_view = null;
            }

            if (m_bitmap != null)
            {
                m_bitmap.Dispose();
                m_bitmap = null;
            }

            m_grid = null;
        }

        // 描画
        private void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info    = e.Info;
            SKSurface   surface = e.Surface;
            SKCanvas    canvas  = surface.Canvas;

            if (m_bitmap != null)
            {
                // CanvasSize ignores aspect ratio, so a 100x50 bitmap on a 400x300 canvas is
                // stretched to 400x300.
                SKRect rect = new SKRect(0, 0, m_view.CanvasSize.Width, m_view.CanvasSize.Height);

                canvas.DrawBitmap(m_bitmap, rect);            // 画像の描画
            }
        }
    }
}
