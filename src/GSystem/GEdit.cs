/*
 * Wraps a text Entry, reporting every text change to the advise with this control's id and keeping
 * font size in step with layout height.
 */
using System;
using Xamarin.Forms;

namespace GSystem
{
public class GEdit : GControl
{
	//Controls
	private Entry	m_entry;
	private	IGEditAdvise	m_pAdvise;
	private int		m_ptSize;

	//Constructor
	public GEdit(int id, Entry entry, GRect orgRect, IGControlAdvise pAdvise) : base(id, entry)
	{
		m_entry = entry;
		m_entry.Text = "";
		// Subscribed after the text is cleared, so that initial assignment does not notify the
		// advise.
		m_entry.TextChanged += OnTextChanged;
		m_entry.VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false);
		m_pAdvise = pAdvise as IGEditAdvise;
	}

	//Destructor
	~GEdit()
	{
	}

	//Dispose
	public override void Dispose()
	{
		base.Dispose();

		if (m_entry != null) {
			m_entry.TextChanged -= OnTextChanged;
			m_entry = null;
		}

		m_pAdvise = null;
	}

	//Edit text Changed Handler
	public void OnTextChanged(object sender, EventArgs e)
	{
		if (m_pAdvise != null) {
			m_pAdvise.TextChanged(this, m_id);
		}
	}

	//Get text
	public string GetText()
	{
		return m_entry.Text;
	}

	//Set Text
	public void SetText(string pText)
	{
		m_entry.Text = pText;
	}

	public void SetPtSize(int size)
	{
		m_ptSize = size;
		m_entry.FontSize = size;
	}

	public override void OnLayoutChanged(int width, int height)
	{
		// Scales the stored size by height: a height equal to k_DefaultHeight gives m_ptSize back,
		// and twice that height doubles it.
		m_entry.FontSize = m_ptSize * height / GWindow.k_DefaultHeight;
	}
}
}
