/*
 * Front page shown when the license is invalid. On load it reads the "e" query string value into
 * _Explanation, which stays null when the parameter is absent.
 */
using System;

using MelteTro.API;
using MelteTro.Core;

using DeployLX.Licensing.v5;

namespace MelteTro.API.iDAPIInternal
{
	public class LicenseInvalidPage:CustomFrontPage
	{
		protected string _Explanation;

		protected override void OnLoad(EventArgs e)
		{
			// The base load runs first, and the query string is read after it.
			base.OnLoad (e);
			this._Explanation = base.Request.QueryString["e"];

			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started LicenseInvalidPage OnLoad _Explanation=" + _Explanation ?? "Null");
		}
	}
}
