// The device's web view: loads a WebView's pages as Android's WebView would, with events and history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Device
{
    public class Browser
    {
        const string AssetPrefix = "file:///android_asset/";

        static readonly HttpClient s_http = new HttpClient();

        readonly WebView m_view;
        readonly string m_assetsDir;
        readonly List<string> m_history = new List<string>();
        int m_index = -1;

        public Browser(WebView view, string assetsDir)
        {
            m_view = view;
            m_assetsDir = assetsDir;
            IWebViewController controller = view;
            controller.GoBackRequested += (s, e) => Go(-1, WebNavigationEvent.Back);
            controller.GoForwardRequested += (s, e) => Go(1, WebNavigationEvent.Forward);
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    LoadSource();
                }
            };
            LoadSource();
        }

        public string Url => m_index >= 0 ? m_history[m_index] : null;
        public string Content { get; private set; }
        public string Title { get; private set; }

        // Follows a link on the current page.
        public void Link(string url)
        {
            string target = Url != null ? new Uri(new Uri(Url), url).ToString() : url;
            Navigate(target, WebNavigationEvent.NewPage);
        }

        void LoadSource()
        {
            // Only a UrlWebViewSource is loaded here. An HtmlWebViewSource, whose markup Android's
            // renderer loads, leaves the view as it was.
            if (m_view.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
            {
                Navigate(source.Url, WebNavigationEvent.NewPage);
            }
        }

        void Go(int step, WebNavigationEvent navigationEvent)
        {
            int index = m_index + step;
            if (index >= 0 && index < m_history.Count)
            {
                Navigate(m_history[index], navigationEvent, index);
            }
        }

        // Navigating (which may cancel), then the load, then Navigated.
        async void Navigate(string url, WebNavigationEvent navigationEvent, int historyIndex = -1)
        {
            IWebViewController controller = m_view;
            UrlWebViewSource source = new UrlWebViewSource { Url = url };
            WebNavigatingEventArgs navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }
            WebNavigationResult result = WebNavigationResult.Success;
            string content;
            try
            {
                content = await Fetch(url);
            }
            catch (Exception e)
            {
                content = "";
                result = e is TaskCanceledException ? WebNavigationResult.Timeout : WebNavigationResult.Failure;
            }
            if (historyIndex < 0)
            {
                m_history.RemoveRange(m_index + 1, m_history.Count - m_index - 1);
                m_history.Add(url);
                m_index = m_history.Count - 1;
            }
            else
            {
                m_index = historyIndex;
            }
            Content = content;
            Match title = Regex.Match(content, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Title = title.Success ? title.Groups[1].Value.Trim() : null;
            controller.CanGoBack = m_index > 0;
            controller.CanGoForward = m_index < m_history.Count - 1;
            controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, result));
        }

        /// <summary>
        /// A page is fetched as text and kept in Content. Nothing is rendered and no script runs,
        /// unlike in Android's WebView.
        /// </summary>
        async Task<string> Fetch(string url)
        {
            if (url.StartsWith(AssetPrefix, StringComparison.Ordinal))
            {
                string path = new Uri(url).AbsolutePath.Substring("/android_asset/".Length);
                return await File.ReadAllTextAsync(Path.Combine(m_assetsDir, Uri.UnescapeDataString(path)));
            }
            if (url == "about:blank")
            {
                return "";
            }
            Uri uri = new Uri(url);
            // Any scheme other than http and https fails here, including data: URLs, which
            // Android's WebView loads.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new NotSupportedException("Cannot load " + url);
            }
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                throw new HttpRequestException("No network.");
            }
            return await s_http.GetStringAsync(uri);
        }
    }
}
