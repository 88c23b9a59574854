/*
 * Moves one ASP.NET request and its response across the service boundary in serializable form.
 * ProxiedContext copies cookies, query and form values and URLs from the live HttpRequest into
 * ProxiedRequest and starts an empty ProxiedResponse. The plug-in writes text, adds cookies or
 * asks for a redirect on that response. Apply then replays them onto the real HttpResponse in a
 * fixed order: body text, then cookies, then redirect. Apply clears what it has sent, so calling
 * it again does not repeat output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using static MelteTro.API.APIInternalService;

namespace MelteTro.API
{
	[DataContract(Namespace = "ProxiedContext")]
	public class ProxiedContext
	{
		[DataMember]
		public ProxiedRequest Request { get; set; }
		
		[DataMember]
		public ProxiedResponse Response { get; set; }

		public ProxiedContext(HttpContext current)
		{
            // A null current throws here, before any copying.
            Logger.LogToAPILogFile("started ProxiedContext constructor current=" + current.Request.RawUrl ?? "null", false, 0);
			Request = new ProxiedRequest(current.Request);
			Response = new ProxiedResponse();
		}
	}

	[DataContract(Namespace = "ProxiedCookie")]
	public class ProxiedCookie
	{
        [DataMember]
		public string Name;

        [DataMember]
		public string Value;

        [DataMember]
		public DateTime Expires;

        [DataMember]
		public string Domain;

        [DataMember]
		public string Path;

        [DataMember]
		public bool Secure;

		/// <summary>
		/// A null cookie throws at the log call. Expires, Domain and Path are copied as they stand.
		/// </summary>
		public ProxiedCookie(HttpCookie cookie)
		{
            Logger.LogToAPILogFile("started ProxiedCookie constructor cookie=" + (cookie.Name ?? "null"), false, 0);
			Name = cookie.Name;
			Value = cookie.Value;
			Expires = cookie.Expires;
			Domain = cookie.Domain;
			Path = cookie.Path;
			Secure = cookie.Secure;
		}

		public HttpCookie Cookie
		{
			get
			{
				// we have to set this different than the constructor
				return new HttpCookie(Name, Value) {Expires = Expires, Domain = Domain, Path = Path, Secure = Secure};
			}
		}
	}

	[DataContract(Namespace = "ProxiedRequest")]
	public class ProxiedRequest
	{
		[DataMember]
		public Dictionary<string, ProxiedCookie> Cookies { get; set; }

		[DataMember]
		public Dictionary<string, string> Query { get; set; }

		[DataMember]
		public Dictionary<string, string> Form { get; set; }

        [DataMember]
        public String RawUrl { get; set; }

        [DataMember]
        public String PathAndQuery { get; set; }
		public ProxiedRequest(HttpRequest request)
		{
			Logger.LogToAPILogFile("started ProxiedRequest constructor request=" + request.RawUrl ?? "null", false, 0);
			SetCookies(request);
			SetQuery(request);
			SetForm(request);
			RawUrl = request.RawUrl;
			// Path "/a.aspx" with query x=1&y=2 gives "/a.aspx?x=1&y=2"; with no query the result
			// still ends in "?".
			PathAndQuery = request.Path + "?" + request.QueryString.ToString();
		}

		private void SetCookies(HttpRequest request)
		{
			Cookies = new Dictionary<string, ProxiedCookie>();
			foreach (string key in request.Cookies)
			{
				// Keyed by cookie name, so a name sent more than once ends up as a single entry.
				Cookies[key] = new ProxiedCookie(request.Cookies[key]);
			}
		}

		private void SetQuery(HttpRequest request)
		{
			Query = new Dictionary<string, string>();
			// Null or empty keys and empty values are skipped, so "?a=&b=2" keeps only b. Repeated
			// keys arrive from NameValueCollection already joined, so "?a=1&a=2" gives "1,2".
			foreach (string key in request.QueryString.Keys)
			{
				if (!string.IsNullOrEmpty(key))
				{
					if (!string.IsNullOrEmpty(request.QueryString[key]))
					{
						Query[key] = request.QueryString[key];
					}
				}
			}
		}

		private void SetForm(HttpRequest request)
		{
			Form = new Dictionary<string, string>();
			foreach (string key in request.Form.Keys)
			{
				if (!string.IsNullOrEmpty(key))
				{
					// Uses the same filtering as SetQuery: form fields with an empty value are
					// left out.
					if (!string.IsNullOrEmpty(request.Form[key]))
					{
						Form[key] = request.Form[key];
					}
				}
			}
		}
	}

	[DataContract(Namespace = "ProxiedResponse")]
	public class ProxiedResponse
	{
		/// <summary>
		/// Private but a data member, so text the plug-in writes crosses the service boundary with
		/// the response.
		/// </summary>
		[DataMember]
		private StringBuilder Buffer { get; set; }

		/// <summary>
		/// Holds at most one target; Redirect overwrites it, so the last call wins.
		/// </summary>
		[DataMember]
		private string RedirectTo { get; set; }
		
		[DataMember]
		public Dictionary<string, ProxiedCookie> Cookies { get; set; }

		public ProxiedResponse()
		{
			Cookies = new Dictionary<string, ProxiedCookie>();
			Buffer = new StringBuilder();
			RedirectTo = null;
		}

		public void Write(string buffer)
		{
			Buffer.Append(buffer);
		}

		public void Apply(HttpResponse response)
		{
            Logger.LogToAPILogFile("Started ProxiedResponse Apply response  cookies count=" + response.Cookies.Count, false, 0);
            //wrote out what we've got
			response.Write(Buffer.ToString());
			
            // Emptying the buffer keeps a later Apply from writing the same text again.
            Buffer.Length = 0;

			//copy the cookies over
			foreach (var item in Cookies)
			{
				// Cookies reach the real response only here, through fresh HttpCookie objects
				// built by ProxiedCookie.Cookie.
				response.Cookies.Add(item.Value.Cookie);
			}

			//clear the cookies so they are not re-applied if multiple proxied
			//requests return proxied responses to the caller
			Cookies.Clear();
			//redirect if the plug-in asked us to
			if (RedirectTo != null)
			{
				// Runs after the body and cookies are written, since Redirect(string) ends the
				// response.
				response.Redirect(RedirectTo);
				RedirectTo = null;
			}

            Logger.LogToAPILogFile("Finished ProxiedResponse Apply response  cookies count=" + response.Cookies.Count, false, 0);
        }

		public void Redirect(string newUrl)
		{
			Logger.LogToAPILogFile("ProxiedResponse Redirect response  redirected to=" + newUrl, false, 0);
			// Only records the target; nothing happens to the real response until Apply.
			RedirectTo = newUrl;
		}
	}
}
