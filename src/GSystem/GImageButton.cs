/*
 * Makes a tappable image: a Grid holding a SkiaSharp canvas that paints Source stretched over the
 * whole canvas, with optional Text on top, and a TouchEffect that turns raw touches into Pressed,
 * Released and Clicked events. Setting Source or Text invalidates the canvas so the next paint
 * shows the change.
 */
using System;
using SkiaSharp;
using TouchTracking;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace GSystem
{
public class GImageButton : Grid, IDisposable
{
	public event EventHandler		Clicked;	//Notifies clicked
	public event EventHandler		Pressed;	//Notifies pressed
	public event EventHandler		Released;	//Notifies released
	private SKBitmap		source;
	public Aspect       Aspect;
	private bool		m_down;				//Is being pressed
	private SKCanvasView	m_view;
	private	TouchEffect	m_touchEffect;
	private string		text;

	//Source
	public SKBitmap Source
	{
		get { return source; }
		set {
			source = value;
			
			m_view.InvalidateSurface();
		}
	}

	public string Text
	{
		get { return text; }
		set { 
			text = value;

			m_view.InvalidateSurface();
		}
	}

	//Constructor
	public GImageButton() : base()
	{
		m_view = new SKCanvasView();
		Children.Add(m_view);
		AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);

		m_view.PaintSurface += OnPainting;

		m_touchEffect = new TouchEffect();
		// Capture keeps touch events coming to this element after the finger leaves it, so
		// Released still fires and the bounds test can reject the click.
		m_touchEffect.Capture = true;
		m_touchEffect.TouchAction += OnTouchEffectAction;
		Effects.Add(m_touchEffect);
	}

	//Destructor
	~GImageButton()
	{
	}

	//Dispose
	public void Dispose()
	{
		if (m_touchEffect != null) {
			m_touchEffect.TouchAction -= OnTouchEffectAction;
			Effects.Remove(m_touchEffect);
			m_touchEffect = null;
		}		

		if (m_view != null) {
			m_view.PaintSurface -= OnPainting;
			m_view = null;
		}		
	}

	//Touch & Release
	void OnTouchEffectAction(object sender, TouchActionEventArgs args)
	{
		switch (args.Type) {
		case TouchActionType.Pressed:
			if (!IsEnabled) break;
				//Notify pressed
				if (Pressed != null)
					Pressed.Invoke(sender, args);
			break;
		case TouchActionType.Moved:
			break;
		case TouchActionType.Released:
				//Notify release
				if (IsEnabled) {
					// Released is raised before Clicked, so handlers see the release first.
					if (Released != null)
						Released.Invoke(sender, args);
					
					//Notify click, only when the touch ends on the button
					if (Clicked != null && new Rectangle(Point.Zero, Bounds.Size).Contains(args.Location))
						Clicked.Invoke(sender, args);
				}
			break;
		}
	}

	//Paint
	void OnPainting(object sender, SKPaintSurfaceEventArgs e)
	{
		SKImageInfo info = e.Info;
		SKSurface surface = e.Surface;
		SKCanvas canvas = surface.Canvas;
		
		canvas.Clear();
		if (Source != null) {
			//Load bitmap
			SKRect	rect = new SKRect(0, 0, m_view.CanvasSize.Width, m_view.CanvasSize.Height);
			// The destination rect is the full canvas, so the bitmap is scaled to fill it without
			// keeping its aspect ratio.
			canvas.DrawBitmap(Source, rect);
		}

		if (Text != null) {
			//Draw text
			using SKPaint paint = new SKPaint() {
				TextSize = 32,
				IsAntialias = true,
				Color = new SKColor(0,0,0),
			};
			// Text is drawn at 32 px in black, 20 px from the left with its baseline 20 px above
			// the bottom.
			canvas.DrawText(Text, 20, info.Height - 20, paint);
		}
	}
}

}
