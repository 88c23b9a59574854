/*
 * Plain holder for one drop-down entry. Name is the visible option text, Value becomes the
 * option's value attribute, and BackColor tints the option unless it is Color.Empty.
 */
namespace RichTextBoxControl
{
	using System.Drawing;
	
	public class ToolbarMenuItem
	{
		/// <summary>
		/// Optional background color of this menu item.
		/// </summary>
		public Color BackColor = Color.Empty;

		/// <summary>
		/// The value of the item in the collection.  This is used to
		/// set the value of the HTML select box and some values are
		/// required by the server-side toolbar.
		/// </summary>
		public string Value = "";

		/// <summary>
		/// The name that is displayed in the drop down.
		/// </summary>
		public string Name = "";

		/// <summary>
		/// Constructor of ToolbarMenuItem class.
		/// </summary>
		public ToolbarMenuItem()
		{ }

		/// <summary>
		/// Constructor of ToolbarMenuItem class.
		/// </summary>
		/// <param name="name">The name of the item, also used as its value.</param>
		public ToolbarMenuItem( string name )
		{
			// With one argument the name doubles as the value, so ToolbarMenuItem("Arial") hands
			// 'Arial' to OnChange as both text and value.
			this.Name = name;
			this.Value = name;
		}

		/// <summary>
		/// Constructor of ToolbarMenuItem class.
		/// </summary>
		/// <param name="name">The name of the item.</param>
		/// <param name="val">The value of the item.</param>
		public ToolbarMenuItem( string name, string val )
		{
			this.Name = name;
			this.Value = val;
		}
	}
}
