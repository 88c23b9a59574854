/*
 * Base type for every toolbar piece. It holds the shared name, tooltip, script block and enabled
 * flag. Its virtual GetControl lets a toolbar render any mix of buttons, menus and separators
 * through one call with one long argument list. Each subclass overrides GetControl and uses only
 * the arguments that concern it.
 */
namespace RichTextBoxControl.Common
{
	using System;
	using System.Web.UI;

	public class ToolbarElement
	{
		/// <summary>
		///   Contains script that needs to be registered with the client but could be
		///   used by many buttons on the same page.  This block of script is registered
		///   for each button, but only runs as a startup script on the client once.
		/// </summary>
		public string ScriptBlock = "";

		/// <summary>
		///   The button will not load if this is disabled.
		/// </summary>
		public bool Enabled = true;

		/// <summary>
		///   Contains the text that appears in the tooltip.
		/// </summary>
		public string Title = "";

		/// <summary>
		/// Empty unless the three-argument constructor sets it. Subclasses check its length to
		/// decide whether to emit the query-command hook.
		/// </summary>
		protected string queryCommand = "";

		private string _name = "";

		/// <summary>
		/// Indicates whether this button is part of the default layout. If not, this button is
		/// only included if the JavaScript command name is in the Layout setting.
		/// </summary>
		public readonly bool Default = false;

		/// <summary>
		/// Constructor of the ToolbarElement class. Set the name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		public ToolbarElement(string name)
		{
			_name = name;
		}
		
		public ToolbarElement(string name, bool flag)
		{
			_name = name;
			Default = flag;
		}
		
		public ToolbarElement(string name, bool flag, string queryCommand)
		{
			_name = name;
			Default = flag;
			this.queryCommand = queryCommand;
		}
		
		/// <summary>
		/// Always lowercased with a fixed en-US culture, so the result doesn't depend on the server
		/// culture. Image file names and element IDs are built from this value, so 'Bold' yields
		/// 'bold'.
		/// </summary>
		public string Name
		{
			get
			{
				 System.Globalization.CultureInfo enUsCulture = new System.Globalization.CultureInfo("en-US");  
				 return _name.ToLower(enUsCulture);
			}
		}

		public string EditorQueryCommand
		{
			get{ return queryCommand; }
		}

		/// <summary>
		/// The fallback renders an empty PlaceHolder, so an element type without its own override
		/// adds nothing visible.
		/// </summary>
		public virtual Control GetControl( ButtonType buttonType, string imagePath, int imageWidth, int imageHeight, int separatorWidth, int separatorHeight, bool rollovers, string buttoncss, string menucss, string imageType, string documentID )
		{
			return new System.Web.UI.WebControls.PlaceHolder();
		}
	}
}
