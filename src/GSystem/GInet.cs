/*
 * Runs one asynchronous HTTP download at a time through a single WebClient, either into memory as
 * a string or to a file path resolved by GSystem, and reports the outcome to an IGInetAdvise.
 * HttpCommand starts the transfer and returns at once, and the completion handlers later call
 * DownloadEnd with the id set by SetId. The string result stays in m_result until the next
 * HttpCommand clears it.
 */
namespace GSystem
{
	using System;
	using System.ComponentModel;
	using System.Net;
	using System.Net.Mail;
	using Plugin.Connectivity;
	using Xamarin.Forms;

	public class GInet : IDisposable
	{
		WebClient m_client;
		IGInetAdvise m_pAdvise;
		string m_result;
		/// <summary>
		/// Id passed back in every callback; it stays -1 until SetId is called and carries over
		/// from one request to the next.
		/// </summary>
		int m_id = -1;

		public GInet(IGInetAdvise pAdvise)
		{
			m_pAdvise = pAdvise;
			m_client = new WebClient();
			m_client.DownloadStringCompleted += OnDownloadString;
			m_client.DownloadFileCompleted += OnDownloadFile;
			m_client.DownloadProgressChanged += OnDownloadProgressChanged;
		}

		public static bool IsConnected()
		{
			return CrossConnectivity.Current.IsConnected;
		}

		public static void LaunchUrl(string url)
		{
			Device.OpenUri(new Uri(url)); // will let the OS figure out how to open for us
		}

		void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
		{
			if (m_pAdvise != null)
			{
				m_pAdvise.DownloadQueryAbort(this, m_id, (int)args.BytesReceived);
			}
		}

		void OnDownloadFile(object sender, AsyncCompletedEventArgs args)
		{
			if (m_pAdvise != null)
			{
				if (args.Cancelled || args.Error != null)
				{
					// Cancellation and error both report 0 bytes, while a successful file download
					// reports 100 rather than a byte count.
					m_pAdvise.DownloadEnd(this, m_id, args.Cancelled ? GResult.Cancelled : GResult.Fail, 0);
					return;
				}
				m_pAdvise.DownloadEnd(this, m_id, GResult.Ok, 100);
			}
		}

		void OnDownloadString(object sender, DownloadStringCompletedEventArgs args)
		{
			int bytes;
			GResult ret;

			if (m_pAdvise != null)
			{
				if (args.Cancelled || args.Error != null)
				{
					m_pAdvise.DownloadEnd(this, m_id, GResult.Fail, 0);
				}
				else
				{
					try
					{
						m_result = args.Result;
						bytes = args.Result.Length;
						ret = GResult.Ok;
					}
					catch
					{
						bytes = 0;
						ret = GResult.Fail;
					}
					m_pAdvise.DownloadEnd(this, m_id, ret, bytes);
				}
			}
		}

		public void SetAdvise(IGInetAdvise pAdvise)
		{
			m_pAdvise = pAdvise;
		}

		public string GetResultAsString()
		{
			return m_result;
		}
		public GConfig GetResultAsConfig()
		{
			if (m_result != null)
			{
				return GConfig.CreateFromString(m_result);
			}
			return null;
		}
		public void SetId(int id)
		{
			m_id = id;
		}

		public void Abort()
		{
			m_client.CancelAsync();
		}

		public GResult HttpCommand(string pUrl, byte[] pData = null, int size = 0, string pDest = null, string pHeaders = null, string pMethod = null)
		{
			m_result = null;

			// A second call while a transfer is running returns Busy and leaves that transfer
			// alone, but m_result has already been cleared above.
			if (m_client.IsBusy)
				return GResult.Busy;
			if (pDest != null)
			{
				GResult gret;
				string dest;
				
				if ((gret = GSystem.GetAbsolutePath(pDest, out dest, true)) != GResult.Ok)
					return GResult.Fail;
				m_client.DownloadFileAsync(new Uri(pUrl), dest);
			}
			else
			{
				m_client.DownloadStringAsync(new Uri(pUrl));
			}
			return GResult.Ok;
		}

		public void Dispose()
		{
			m_client.CancelAsync();
			m_client.Dispose();
			m_client = null;
		}

		public static bool IsValidEmail(string email)
		{
			try
			{
				var addr = new System.Net.Mail.MailAddress(email);
				return addr.Address == email;
			}
			catch
			{
				return false;
			}
		}
	}
}
