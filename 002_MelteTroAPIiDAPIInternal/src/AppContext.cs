/*
 * Holds one add-on app's WCF callback channel and tries to bring the app back when the channel is
 * missing or dead. Reading CallbackContext calls TestConnection on the stored channel. On failure
 * it sends a HEAD request to the app's Ping.aspx on the current request's host. That request does
 * not assign the channel itself, so the getter returns whatever value has been set by then, which
 * may be null.
 */
using System;
using System.Net;
using System.ServiceModel;
using MelteTro.Core;
using System.Web;

namespace MelteTro.API.iDAPIInternal
{
	public class AppContext
	{
		private IApiCallbackContract _callback;

		public string AppFolderName { get; set; }

		public IApiCallbackContract CallbackContext
		{
			get
			{
				if (_callback == null || IsAlive() == false)
					this.ActivateApp();
				return _callback;
			}
			set { _callback = value; }
		}

		private void ActivateApp()
		{
			if (_callback == null || IsAlive() == false)
			{
				string url = HttpContext.Current.Request.Url.Host + "/apps/api/" + AppFolderName + "/Ping.aspx";
				if (HttpContext.Current.Request.IsSecureConnection)
				{
					url = "https://" + url;
				}
				else
				{
					url = "http://" + url;
				}

				try
				{
					HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
					// HEAD with a 500 ms timeout and an 800 ms read timeout keeps a page read from
					// stalling for long; any failure is only logged.
					httpWebRequest.Method = "HEAD";
					httpWebRequest.Timeout = 500;
					httpWebRequest.ReadWriteTimeout = 800;
					var _response = httpWebRequest.GetResponse();
					if (_response != null) _response.Close();
				}
				catch (WebException wex)
				{
					// internal communication failed - nothing to do, we recover from this
					Logger.LogToAPILogFile("Could not establish a connection to the main Intranet site: " + wex, true, 0);
				}
				catch (Exception ex)
				{
					// should not happen - anyway, we recover from this
					Logger.LogToAPILogFile("Intranet class IntranetProxy could not be created on context: " + ex, true, 0);
				}
			}
		}

		/// <summary>
		/// Any exception from TestConnection counts as dead. Callers only reach this with a
		/// non-null _callback because the || above short-circuits.
		/// </summary>
		private bool IsAlive()
		{
			try
			{
				_callback.TestConnection(AppFolderName);
			}
			catch (Exception ex)
			{
				Logger.LogToAPILogFile("Is alive failed: " + ex, true, 0);
				return false;
			}

			return true;
		}
	}
}
