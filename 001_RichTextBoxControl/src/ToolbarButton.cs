/*
 * Renders a toolbar button as either an image, optionally wrapped in a link, or an HTML input
 * button inside a div. The long GetControl override narrows its arguments to the button overload,
 * which picks the shape by ButtonType. Both shapes share AddScriptAndCSS, so clicking behaves the
 * same either way: call a client function, post back, and run the query-command hook.
 */
namespace RichTextBoxControl
{
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using RichTextBoxControl.Common;

	/// <summary>
	/// Encapsulates a toolbar button with relevant JavaScript code.
	/// </summary>
	public class ToolbarButton : ToolbarElement
	{
		/// <summary>
		/// Constructor of the ToolbarButton class. Set the name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		public ToolbarButton(string name) : base(name) { }
		public ToolbarButton(string name, bool flag) : base(name, flag) { }
		public ToolbarButton(string name, bool flag, string queryCommand) : base(name, flag, queryCommand) { }

		public override Control GetControl(ButtonType buttonType, string imagePath, int imageWidth, int imageHeight, int separatorWidth, int separatorHeight, bool rollovers, string buttoncss, string menucss, string imageType, string documentID )
		{
			return GetControl( buttonType, imagePath, imageWidth, imageHeight, rollovers, buttoncss, imageType, documentID );
		}

		/// <summary>
		/// Any ButtonType other than Image falls to the form button, which ignores path, size,
		/// rollovers and image type.
		/// </summary>
		public Control GetControl( ButtonType type, string path, int width, int height, bool rollovers, string css, string imageType, string documentID )
		{
			switch( type )
			{
				case ButtonType.Image:
					return GetImageButton( path, width, height, rollovers, css, imageType, documentID );
										
				default:
					return GetFormButton( css, documentID );
			}
		}

		/// <summary>
		/// Javascript function that is fired on the client click of the button.
		/// </summary>
		public string ClientOnClickFunction = "";

		/// <summary>
		/// Specifies the URl that the button will open if a value is used.
		/// </summary>
		public string HRef = "";

		/// <summary>
		/// Specifies whether to post the page back to the server. This is used in
		/// conjunction with PostbackArgs.  If true, editor will be click which copies
		/// the HTML from the IFRAME to the textarea, so that it will be posted back.
		/// </summary>
		public bool Postback = false;

		/// <summary>
		/// The argument that is passed to the Postback command.
		/// This can be used to trigger specific code in the Page_Load.
		/// If the Postback argument is false, this value is ignored.
		/// </summary>
		public string PostbackArgs = "";

		/// <summary>
		/// If an HRef is specified, this controls which target to open it in.
		/// </summary>
		public string Target = "";

		private Control GetImageButton( string path, int width, int height, bool rollovers, string css, string imageType, string documentID )
		{
			HtmlImage img = new HtmlImage();
			// With path 'images/', Name 'bold' and imageType 'gif', the source is
			// 'images/bold.gif'. No separator is inserted, so the path needs its own trailing
			// slash. The ID gets the document ID as a prefix, e.g. 'doc_bold'.
			img.Src		= path + this.Name + "." + imageType;
			img.Width	= width;
			img.Height	= height;
			img.Attributes.Add( "unselectable", "on" );
			img.Attributes.Add( "title", this.Title );
			img.Alt = this.Title;
			img.ID = documentID + "_" + this.Name;
			this.AddScriptAndCSS( img, css, documentID );

			// The rollover handlers receive the lowercased name as a quoted script string.
			if( rollovers )
			{
				img.Attributes.Add( "onmouseover", "button_over(this,'"+ this.Name + "');" );
				img.Attributes.Add( "onmouseout", "button_out(this,'"+ this.Name + "');" );
			}

			// A non-empty HRef wraps the image in an anchor, and the image border is zeroed so the
			// link doesn't draw a frame. The onclick script stays on the image itself.
			if( this.HRef.Length > 0 )
			{
				img.Border = 0;
				HtmlAnchor anchor = new HtmlAnchor();
				anchor.HRef	= this.HRef;
				anchor.Target = this.Target;
				anchor.Controls.Add( img );
				return anchor;
			}
			else
			{
				return img;
			}
		}

		private void AddScriptAndCSS( HtmlControl control, string css, string documentID )
		{
			//ATTACH SCRIPT
			string script = "";
			// The script is built in a fixed order: client function, then postback steps, then the
			// query-command hook. The client function gets the '{documentID}_x5' object and the
			// result of 'RTB_HtmlMode_{documentID}()' as its arguments.
			if( this.ClientOnClickFunction.Length > 0 )
				script += this.ClientOnClickFunction + "(" + documentID + "_x5," + "RTB_HtmlMode_" + documentID + "());";

			if( this.Postback )
			{
				// Trancate and CopyData run before __doPostBack, so, per the Postback field's
				// comment, the HTML reaches the textarea before the form is submitted.
				script += "Trancate" + documentID + "();";
				script += "CopyData" + documentID + "();";
				script += "__doPostBack(document.getElementById('" + documentID + "').name,'" + this.PostbackArgs + "');";
			}
			
			if(this.queryCommand.Length > 0)
				script += string.Format("button_onclick(this,'{0}_x5');", documentID);
							
			// The onclick attribute is added even when the script is empty.
			control.Attributes.Add( "onclick", script );

			//ATTACH CSS
			if( css != "" )
				control.Attributes.Add( "class", css );
		}

		/// <summary>
		/// The CSS class lands on the inner input, not on the wrapping div.
		/// </summary>
		private Control GetFormButton( string css, string documentID )
		{
			HtmlGenericControl div = new HtmlGenericControl("div");
			HtmlInputButton btn = new HtmlInputButton();
			btn.Value = this.Title;
			btn.ID = documentID + "_" + this.Name;
			div.Controls.Add( btn );

			this.AddScriptAndCSS( btn, css, documentID );

			return div;
		}
	}
}
