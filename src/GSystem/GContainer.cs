using Xamarin.Forms;

namespace GSystem
{
/// <summary>
/// Shows one window's content page at a time inside the given layout.
/// </summary>
public class GContainer : GControl
{
	private GRect	m_rect;
	private AbsoluteLayout	m_container;
	private GWindow m_pWindow;

	//Constructor
	public GContainer(int id, AbsoluteLayout container, GRect orgRect) : base(id, container)
	{
		m_rect = orgRect;
		m_container = container;
	}

	//Destructor
	~GContainer()
	{
	}

	//Dispose
	public override void Dispose()
	{
		base.Dispose();

		if (m_pWindow != null) {
			m_pWindow.Dispose();
			m_pWindow = null;
		}
	}

	//Add Window to container, pWindow passed in is disposed
	public void SetWindow(GWindow pWindow, bool dispose = true)
	{
		//Make window fills its frame
		AbsoluteLayout.SetLayoutBounds(pWindow.m_contentPage, new Rectangle(0, 0, 1, 1));
		AbsoluteLayout.SetLayoutFlags(pWindow.m_contentPage, AbsoluteLayoutFlags.All);

		//Remove current window
		if (m_pWindow != null) {
			m_pWindow.Dispose();
			m_pWindow = null;
		}
		// Clears every child of the layout, not only the previous page.
		m_container.Children.Clear();

		//Add window to container
		m_container.Children.Add(pWindow.m_contentPage);
		// With dispose false the container keeps no reference, so it never disposes this window;
		// the caller does.
		if (dispose) {
			m_pWindow = pWindow;
		}
	}
}

}
