/*
 * Wraps a WebView, passing navigation start and finish to the advise with this control's id and
 * the URL, and setting pages by full URL or by file name.
 */
using Xamarin.Forms;

namespace GSystem
{
public class GWebView : GControl
{
	//Controls
	private WebView			m_webView;
	private IGWebViewAdvise m_pAdvise;

	//Constructor
	public GWebView(int id, WebView webView, GRect orgRect, IGControlAdvise pAdvise) : base(id, webView)
	{
		m_id = id;
		m_webView = webView;
		m_pAdvise = pAdvise as IGWebViewAdvise;

		m_webView.Navigated += OnNavigated;
		m_webView.Navigating += OnNavigating;
	}

	//Destructor
	~GWebView()
	{
	}

	//Dispose
	public override void Dispose()
	{
		base.Dispose();

		if (m_webView != null) {
			m_webView.Navigated -= OnNavigated;
			m_webView.Navigating -= OnNavigating;
			m_webView = null;
		}

		m_pAdvise = null;
	}

	//Data Handling
	public void OnNavigated(object sender, WebNavigatedEventArgs args)
	{
		if (m_pAdvise != null) {
			// Navigating fires before navigation and Navigated after it ends, so PageLoading
			// precedes PageLoaded for each page.
			m_pAdvise.PageLoaded(this, m_id, args.Url);
		}
	}

	//Navigating
	public void OnNavigating(object sender, WebNavigatingEventArgs args)
	{
		if (m_pAdvise != null) {
			m_pAdvise.PageLoading(this, m_id, args.Url);
		}
	}

	//Set file
	public GResult SetFile(string pFile, bool clearHistory = true)
	{
		string url = DependencyService.Get<IBaseUrl>().Get();
		// The name is appended to the platform base URL as is, so any separator must already be in
		// the prefix or the name.
		url += pFile;

		//Update web view source
		m_webView.Source = url;
		// Both setters always return Ok.
		return GResult.Ok;
	}

	//Set url
	public GResult SetUrl(string pUrl, bool clearHistory = true)
	{
		//Update web view source
		m_webView.Source = pUrl;
		return GResult.Ok;
	}

	//Go back
	public void Back()
	{
		m_webView.GoBack();
	}

	//Go forward
	public void Forward()
	{
		m_webView.GoForward();
	}

	//Can back
	public bool CanGoBack()
	{
		return m_webView.CanGoBack;
	}

	//Can forward
	public bool CanGoForward()
	{
		return m_webView.CanGoForward;
	}
}
}
