/*
 * Renders a toolbar gap either as an unselectable image or, for any other ButtonType, as a single
 * non-breaking space. The long GetControl override passes the separator width and height, not the
 * button ones. It ignores rollovers, CSS and the document ID.
 */
namespace RichTextBoxControl.Common
{
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using RichTextBoxControl;

	/// <summary>
	/// Encapsulates a toolbar separator.
	/// </summary>
	public class ToolbarSeparator : ToolbarElement
	{
		/// <summary>
		/// Constructor of the ToolbarSeparator class. Set the name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		public ToolbarSeparator( string name ) : base( name ) { }
		public ToolbarSeparator( string name, bool flag ) : base( name, flag ) { }

		public override Control GetControl(ButtonType buttonType, string imagePath, int imageWidth, int imageHeight, int separatorWidth, int separatorHeight, bool rollovers, string buttoncss, string menucss, string imageType, string documentID )
		{
			return this.GetControl( buttonType, imagePath, separatorWidth, separatorHeight, imageType );
		}

		public Control GetControl( ButtonType type, string path, int width, int height, string imageType )
		{
			switch( type )
			{
				case ButtonType.Image:
					return GetImageSeparator( path, width, height, imageType );
				default:
					return GetHtmlSeparator();
			}
		}

		private Control GetImageSeparator( string path, int width, int height, string imageType )
		{
			HtmlImage img = new HtmlImage();
			// Built like a button image from path, lowercased name and image type, e.g. 'images/'
			// + 'separator' + '.' + 'gif'. Unlike a button, it gets no ID, tooltip or click
			// script.
			img.Src		= path + this.Name + "." + imageType;
			img.Width	= width;
			img.Height	= height;
			img.Attributes.Add( "unselectable", "on" );
			return img;
		}

		private Control GetHtmlSeparator()
		{
			return new LiteralControl( "&nbsp;" );
		}
	}
}
