/*
 * Registers a device for a license by appending email, device id, app id and an optional vendor id
 * to a base URL. The request is sent through its own GInet, and the result goes to an
 * IGLicenseAdvise when the download ends.
 */
namespace GSystem
{

	public class GLicense : IGInetAdvise
	{
		GInet m_pConnection;
		IGLicenseAdvise m_pAdvise;

		public GLicense()
		{
			m_pConnection = new GInet(this);
		}

		GResult SendRequest(int id, string pRequest)
		{
			// Any request in flight is cancelled before the new id is set and the new request is
			// sent.
			m_pConnection.Abort();
			m_pConnection.SetId(id);
			return m_pConnection.HttpCommand(pRequest);
		}

		public void Register(GApplication pApplication, string pAppId, string pVendorId, string pUrl, string pEmail, IGLicenseAdvise pAdvise)
		{
			string id;

			// Nothing is sent and no callback is made when no device id is available.
			if ((id = GApplication.GetDeviceId()) != null)
			{
				string req;

				if (pVendorId != null)
				{
					req = string.Format("{0}&email={1}&id={2}&appId={3}&vendorId={4}", pUrl, pEmail, id, pAppId, pVendorId);
				}
				else
				{
					req = string.Format("{0}&email={1}&id={2}&appId={3}", pUrl, pEmail, id, pAppId);
				}
				m_pAdvise = pAdvise;
				SendRequest(1, req);
			}
		}

		#region IGInetAdvise

		public GResult DownloadEnd(GInet pInet, int id, GResult result, int bytesDownloaded)
		{
			var resp = pInet.GetResultAsString();

			if (id == 1)
				m_pAdvise.Register(this, pInet, result);
			return GResult.Ok;
		}

		public GResult DownloadQueryAbort(GInet pInet, int id, int bytesDownloaded)
		{
			return GResult.Ok;
		}

		public GResult DownloadStart(GInet pInet, int id)
		{
			return GResult.Ok;
		}
		#endregion //IGInetAdvise
	}
}
