/*
 * Maps an incoming virtual URL to a subsite and builds the address of the matching app page, which
 * is shown in a frame. Initialize runs once during OnInit. It finds the subsite for the URL stored
 * in HttpContext.Items, falling back to subsite 0 if the current user can resolve it, and
 * redirects to the 404 page when neither fits. It then strips the subsite's URL part and adds the
 * /apps/API/ prefix, the id and the iframe flag.
 */
using System;
using System.Linq;
using System.Web;

using MelteTro.Core;
using System.Text.RegularExpressions;
using MelteTro.FileSystem;

namespace MelteTro.API.iDAPIInternal
{
	public class Layout : CustomFrontPageControl
	{
		protected InternalEntity _Subsite;

		protected bool _HasInitialized = false;
		/// <summary>
		/// Stays "/" until Initialize has built the app URL.
		/// </summary>
		protected string _RedirectionUrl = "/";

		protected void Initialize()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started layout.aspx Initialize ");
			

			_HasInitialized = true;

			// load post data
			var _CurrentUser = new InternalUser(this.zCurrentUser);

			// redirect to the proper application
			string layoutUrl = (HttpContext.Current.Items["VirtualUrl"] ?? string.Empty).ToString();
			var subsite = this.FindSubsiteInLayoutUrl(layoutUrl);
			if (subsite == null)
			{
				Response.Redirect((new InternalSystemPages()).Error_404_FileNotFound);
				return;
			}

			_Subsite = new InternalEntity(subsite, _CurrentUser.IntranetActorID);

			// Correct the original Url
			string appUrl = LocalAppUrl(layoutUrl, subsite);
			if (appUrl.Contains("?"))
			{
				appUrl = appUrl + "&id=" + subsite.Id;
			}
			else
			{
				appUrl = appUrl + "?id=" + subsite.Id;
			}

			// Both branches above leave a query string, so appending with & is valid. For example,
			// /Sales/report.aspx with URL part sales and id 5 gives
			// /apps/API/report.aspx?id=5&iframe=1.
			_RedirectionUrl = appUrl + "&iframe=1";
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished layout.aspx Initialize _RedirectionUrl= " + _RedirectionUrl ?? "Null");

		}

		private string LocalAppUrl(string fullUrl, Entity site)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started layout.aspx LocalAppUrl fullUrl= "+ (fullUrl ??"Null") +" Subsite= "+(site.URL ?? "Null"));

			// Only the first match of /URLPart is removed. When there is a match, the whole URL
			// comes back lower-cased; otherwise its original case is kept.
			if ((site != null) && fullUrl.ToLower().IndexOf("/" + site.URLPart.ToLower()) >= 0)
			{
				Regex _regexURLPart = new Regex("/" + Regex.Escape(site.URLPart.ToLower()));
				fullUrl = _regexURLPart.Replace(fullUrl.ToLower(), string.Empty, 1);
			}
			return "/apps/API/" + fullUrl.TrimStart('/');
		}

		private Subsite FindSubsiteInLayoutUrl(string url)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started layout.aspx FindSubsiteInLayoutUrl url= " + (url ?? "Null"));

			return DBSystem.Current.Subsites.GetSubsiteFromUrl(url) ?? DefaultSubsite();
		}

		private Subsite DefaultSubsite()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started layout.aspx DefaultSubsite");

			var _subsite = DBSystem.Current.GetSubsiteByID(0);
			Entity _entity = FileSystem.ApplicationIDFS.GetEntityFromId(_subsite.Id, UtilityFunctions.GetGenericActorByID(this.zCurrentUser.ActorID));
			// Null when the current user cannot resolve the default subsite's entity, which sends
			// Initialize to the 404 redirect.
			return _entity == null ? null : _subsite;
		}

		protected override void OnInit(EventArgs e)
		{
			if (!_HasInitialized)
			{
				Initialize();
			}
			base.OnInit(e);
		}
	}
}
