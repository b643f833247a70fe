/*
 * Chooses which of four bitmaps (default, highlighted, disabled, selected) the wrapped
 * GImageButton draws. The bitmaps come from resource paths in SetButtonImages or from style
 * lookups in SetStyle, and each reload disposes the old set first. Press shows the highlighted
 * bitmap, release plays the click sound and returns to the state image, and a click goes to the
 * advise with this control's id. Enable, Selected and release all end in SetSelected, the one
 * place that maps state to image.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace GSystem
{
public class GButton : GControl
{
	private GImageButton	m_button;
	private	GRect			m_rect;

	//Style
	private GStyle			m_pStyle;
	private string			m_pElementStyle;
	private SKBitmap		m_pDefaultImage;
	private SKBitmap		m_pHighlightedImage;
	private SKBitmap		m_pDisabledImage;
	private SKBitmap		m_pSelectedImage;

	private IGButtonAdvise	m_pAdvise;
	private bool			m_isSelected;
	private GWindow			m_pWindow;

	//Constructor
	public GButton(int id, GImageButton button, GRect orgRect, IGControlAdvise pAdvise, GWindow pWindow) : base(id, button)
	{
		m_pWindow = pWindow;
		m_button = button;
		m_rect = orgRect;
		m_pAdvise = pAdvise as IGButtonAdvise;

		m_button.Clicked += OnButtonClicked;
		m_button.Pressed += OnButtonPressed;
		m_button.Released += OnButtonReleased;
	}

	//Destructor
	~GButton()
	{
	}

	//Enable / disable button
	public override void Enable(bool enable)
	{
		base.Enable(enable);
		SetSelected();
	}


	private void SKBitmapDispose(ref SKBitmap bitmap)
	{
		if (bitmap != null) {
			bitmap.Dispose();
			bitmap = null;
		}
	}

	private void DisposeBitmaps()
	{
		SKBitmapDispose(ref m_pDefaultImage);
		SKBitmapDispose(ref m_pHighlightedImage);
		SKBitmapDispose(ref m_pDisabledImage);
		SKBitmapDispose(ref m_pSelectedImage);
	}

	//Dispose
	public override void Dispose()
	{
		base.Dispose();

		if (m_button != null) {
			m_button.Clicked -= OnButtonClicked;
			m_button.Pressed -= OnButtonPressed;
			m_button.Released -= OnButtonReleased;
			// Events are detached before the button is disposed, and the bitmaps it may be drawing
			// are disposed only after it.
			m_button.Dispose();
			m_button = null;
		}

		DisposeBitmaps();

		m_pWindow = null;
		m_pAdvise = null;
	}

	//Load bitmap resource
	private void LoadBitmap(string pPath, ref SKBitmap bitmap)
	{
		if (pPath != null)
			bitmap = GSystem.LoadBitmapResource(pPath);
	}

	public void SetButtonImages(string pDefault, string pHighlighted, string pDisabled, string pSelected)
	{
		// A null path leaves its slot null after this, so SetSelected falls back to the default
		// image for disabled and selected.
		DisposeBitmaps();

		//Store image file names
		LoadBitmap(pDefault, ref m_pDefaultImage);
		LoadBitmap(pHighlighted, ref m_pHighlightedImage);
		LoadBitmap(pDisabled, ref m_pDisabledImage);
		LoadBitmap(pSelected, ref m_pSelectedImage);

		SetSelected();
	}

	//Set advise
	public void SetAdvise(IGButtonAdvise pAdvise)
	{
		m_pAdvise = pAdvise;
	}

	//Set Rect
	public void SetRect(GRect rect)
	{
		Rectangle parent = m_pWindow.m_contentPage.Bounds;
		double scale = GApplication.m_pApplication.GetScale();

		// Worked example: rect.m_x 200 on a page 400 wide at scale 2 gives 200 / 800 = 0.25.
		Rectangle newRect = new Rectangle(
			rect.m_x / (parent.Width * scale),
			rect.m_y / (parent.Height * scale),
			rect.m_width / (parent.Width * scale),
			rect.m_height / (parent.Height * scale));
		GWindow.SetPositionAbs(m_button, newRect);
	}

	//Selected
	public void Selected(bool selected)
	{
		m_isSelected = selected;
		SetSelected();
	}

	//Is selected
	public bool IsSelected()
	{
		return m_isSelected;
	}

	//Get style image
	private SKBitmap GetStyleImage(GStyle pStyle, string pElement, string pElementStyle, string pState)
	{
		string	pFile;

		// A style entry of *none* means no image for that state; any other file name returned is
		// loaded as a resource.
		if (pStyle.GetImage(pElement, pElementStyle, pState, out pFile) == GResult.Ok && GSystem.CompareStrings(pFile, "*none*") == 0)
			return null;
		if (pFile != null) {
			return GSystem.LoadBitmapResource(pFile);
		}

		return null;
	}

	//Handle default button click
	private void OnButtonClicked(object sender, EventArgs e)
	{
		if (m_pAdvise != null) {
			m_pAdvise.OnClicked(this, m_id);
		}
	}

	//Pressed
	private void OnButtonPressed(object sender, EventArgs e)
	{
		//Set highlighted source for image button
		m_button.Source = m_pHighlightedImage;
	}

	//Set button source
	private void SetSelected()
	{
		//Get image bitmap
		if (!m_button.IsEnabled)
			m_button.Source = m_pDisabledImage != null ? m_pDisabledImage : m_pDefaultImage;
		else
			m_button.Source = (m_isSelected && m_pSelectedImage != null ? m_pSelectedImage : m_pDefaultImage);
	}

	//Handle default button click
	private void OnButtonReleased(object sender, EventArgs e)
	{
		// Runs before the GImageButton raises Clicked, so the image is reset before the advise
		// hears of the click.
		GSystem.PlayClickSound();
		SetSelected();
	}

	//Item Specific style
	public void SetElementStyle(string pStyle)
	{
		SetStyle(null, pStyle);
	}

	//Set button style
	public void SetStyle(GStyle pStyle, string pElementStyle)
	{
		bool update;

		//New style
		if (pStyle != null) {
			update = true;
			m_pStyle = pStyle;
		}
		else {
			update = false;
			pStyle = m_pStyle;
		}

		//New element style
		if (pElementStyle != null) {
			// The element style only forces a reload when it differs from the stored one, so
			// repeating the same name does nothing.
			if (m_pElementStyle == null || GSystem.CompareStrings(pElementStyle, m_pElementStyle) != 0) {
				//Update style
				update = true;
				m_pElementStyle = pElementStyle;
			}
		}

		// Example: SetElementStyle with a new name and no style set yet stores the name but loads
		// nothing, since pStyle is still null.
		if (pStyle != null && update) {
			//Load bitmaps

			//Clear bitmaps
			DisposeBitmaps();

			//Load defaults
			m_pDefaultImage = GetStyleImage(pStyle, GWindow.szElementButton, m_pElementStyle, GWindow.szStateDefault);
			m_pHighlightedImage = GetStyleImage(pStyle, GWindow.szElementButton, m_pElementStyle, GWindow.szStateHighlighted);
			m_pDisabledImage = GetStyleImage(pStyle, GWindow.szElementButton, m_pElementStyle, GWindow.szStateDisabled);
			m_pSelectedImage = GetStyleImage(pStyle, GWindow.szElementButton, m_pElementStyle, GWindow.szStateSelected);

			// Shows the default image without checking enabled or selected state; that is applied
			// on the next SetSelected call.
			m_button.Source = m_pDefaultImage;
		}
	}
}

}
