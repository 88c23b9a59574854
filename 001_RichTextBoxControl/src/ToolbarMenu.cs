/*
 * Renders a toolbar drop-down as a select element: the first option shows the Title, and the later
 * options come from Items. Choosing an entry calls the OnChange script function with the editor
 * object, the HTML-mode flag, and the chosen option's text and value.
 */
namespace RichTextBoxControl
{
	using System.Drawing;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using RichTextBoxControl.Common;
	
	/// <summary>
	/// Encapsulates a toolbar menu with relevant JavaScript code.
	/// </summary>
	public class ToolbarMenu : ToolbarElement
	{
		/// <summary>
		/// Constructor of the ToolbarMenu class. Set the name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		public ToolbarMenu( string name ) : base( name ) { }
		public ToolbarMenu( string name, bool flag ) : base( name, flag ) { }
		public ToolbarMenu( string name, bool flag, string queryCommand) : base(name, flag, queryCommand) {}

		/// <summary>
		/// Javascript function that is fired on any selection change of the menu.
		/// </summary>
		public string OnChange = "";

		/// <summary>
		/// Encapsulates the ToolbarMenu specific items so that users have a strongly
		/// typed collection to add items too.
		/// </summary>
		public ToolbarMenuItemCollection Items = new ToolbarMenuItemCollection();

		/// <summary>
		/// Only the menu CSS class and the document ID matter here; all image and size arguments
		/// are ignored.
		/// </summary>
		public override Control GetControl(ButtonType buttonType, string imagePath, int imageWidth, int imageHeight, int separatorWidth, int separatorHeight, bool rollovers, string buttoncss, string menucss, string imageType, string documentID )
		{
			return this.GetControl( menucss, documentID );
		}

		public Control GetControl( string css, string documentID )
		{
			HtmlGenericControl menu = new HtmlGenericControl();
			menu.TagName = "select";
			menu.Attributes.Add( "class", css );
			menu.ID = documentID + "_" + this.Name;

			//Select tag
			HtmlGenericControl menuTag = new HtmlGenericControl( this.Title );
			// The title option sits at index 0 and starts selected. Without a query command, the
			// onchange script resets selectedIndex to 0 after OnChange runs, so the menu snaps
			// back to its title. With a query command, the chosen entry stays shown.
			menuTag.TagName = "option";
			menuTag.InnerHtml = this.Title;
			menuTag.Attributes.Add( "selected", "selected" );
			menu.Controls.Add( menuTag );
			
			//On change code
			menu.Attributes.Add( "onchange", string.Format( "{0}({1}_x5,RTB_HtmlMode_{1}(),this[this.selectedIndex].innerHTML,this[this.selectedIndex].value);{2}", OnChange, documentID, (this.queryCommand.Length > 0) ? "" : "this.selectedIndex=0;") );

			for( int i = 0;i < this.Items.Count;i ++ )
			{
				ToolbarMenuItem obj = this.Items[i];
				HtmlGenericControl item = new HtmlGenericControl();
				item.TagName = "option";
				item.Attributes.Add( "value", obj.Value );
				item.InnerHtml = obj.Name;
				// Color.Empty skips the style. Any other colour goes through
				// ColorTranslator.ToHtml, so Color.FromArgb(255, 0, 0) becomes '#FF0000'.
				if( obj.BackColor != Color.Empty )
					item.Attributes.Add( "style", "background-color: " + ColorTranslator.ToHtml( obj.BackColor ) );
				menu.Controls.Add( item );
			}

			return menu;
		}
	}
}
