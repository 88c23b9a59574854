/*
 * Builds a licence reminder for display, either as HTML under a red centred heading or as plain
 * text, and a fixed banner wrapped in an HTML comment for embedding in generated pages.
 * GetLicenceMessage assembles the reminder body and hands it to the private GetMessage formatter,
 * which picks the output form. A static flag, set through SetDebugFlag, decides whether Log writes
 * to the current request's ASP.NET trace.
 */
using System;
using System.Web;
using System.Text;

namespace RichTextBoxControl.Common
{
	internal sealed class RTBLicensing
	{
		// private constructor - this class cannot be instantiated
		private RTBLicensing()
		{
		}


		/// <summary>
		/// The flag is static, so setting it changes logging for every caller in the application
		/// domain, not just the current request.
		/// </summary>
		internal static void SetDebugFlag(bool flag)
		{
			_debug = flag;
		}



		internal static DateTime PerformHouseKeeping()
		{
			return DateTime.MaxValue;
		}


		// gets the licence message to be displayed
		internal static string GetLicenceMessage(bool richEditingIsAvailable)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("To use RichTextBox&trade; on this web site without this message\n");
			sb.Append(" appearing, purchase a fully licensed copy of RichTextBox.");
			sb.Append("<br /><br />You can purchase a copy by visiting the \n");
			sb.Append("RichTextBox website<br />\n");
			sb.Append("<br />");
			sb.Append("The RichTextBox web site is at ");
			sb.Append("http://www.RenmeRia.example/.\n");

			string title = "Please purchase a fully licensed copy of RichTextBox";
			// The body mixes "<br />" tags with "\n" characters, so it reads correctly both as
			// HTML and, after GetMessage converts the tags, as plain text.
			return GetMessage(title, sb.ToString(), richEditingIsAvailable);
		}


		internal static string GetMessage()
		{
			StringBuilder sb = new StringBuilder();
			// Wrapping the banner in an HTML comment keeps it in the page source without showing
			// anything in the browser.
			sb.Append("\n<!--\n");
			sb.Append("=====================================================================\n");
			sb.Append("                        RichTextBox For ASP.NET\n");
			sb.Append("                       http://www.RenmeRia.example/ \n");
			sb.Append("=====================================================================\n");
			sb.Append("=====================================================================\n");
			sb.Append("This in-page editor code is Copyright 2002-2003 RenmeRia Ltd\n");
			sb.Append("=====================================================================\n");
			sb.Append("\n");
			sb.Append("-->\n");
			return sb.ToString();
		}




		private static void Log(string title, string message)
		{
			if (_debug)
			{
				HttpContext.Current.Trace.Write(title, message);
			}
		}


		private static void Log(string message)
		{
			// Every message sent through this overload uses "RichTextBox" as its trace category.
			Log("RichTextBox", message);
		}


		private static string GetMessage(string title, string body, bool richEditingIsAvailable)
		{
			StringBuilder sb = new StringBuilder();
			if (richEditingIsAvailable)
			{
				sb.Append("<font face=\"tahoma\" size=\"-1\">\n");
				sb.Append("<h3 align=\"center\" align=\"center\"><font color=\"#CC0000\">");
				sb.Append(title);
				sb.Append("</font></h3>");
				sb.Append(body);
				sb.Append("</font>");
			}
			else
			{
				sb.Append(title);
				sb.Append("\n\n");
				// Only the two break-tag spellings are turned into newlines, so "a<br /><br />b"
				// becomes "a\n\nb", while other markup such as entities stays as written.
				sb.Append(body.Replace("<br />","\n").Replace("<br>", "\n"));
			}

			return sb.ToString();
		}

		// static variables
		private static bool _debug = false;
	}
}
