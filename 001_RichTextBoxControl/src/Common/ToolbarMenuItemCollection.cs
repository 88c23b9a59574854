/*
 * Strongly typed wrapper over an ArrayList of menu items. Items stay in insertion order, and
 * ToolbarMenu walks them by index to write its options.
 */
namespace RichTextBoxControl.Common
{
	using System.Collections;
	using System.Drawing;
	using RichTextBoxControl;

	/// <summary>
	/// Encapsulates a collection of ToolbarMenuItem objects.
	/// </summary>
	public class ToolbarMenuItemCollection
	{
		public ToolbarMenuItemCollection()
		{
			items = new ArrayList();
		}

		public void Add( ToolbarMenuItem item )
		{
			items.Add( item );
		}

		public void Add( string name, string val )
		{
			this.Add( new ToolbarMenuItem( name, val ) );
		}

		public void Add( string name, string val, Color backColor )
		{
			ToolbarMenuItem obj = new ToolbarMenuItem(name,val);
			obj.BackColor = backColor;
			this.Add( obj );
		}

		/// <summary>
		/// The getter casts the stored item. An index outside 0..Count-1 throws just as ArrayList
		/// does, and Add never rejects duplicates.
		/// </summary>
		public ToolbarMenuItem this[int item]
		{
			get	{ return (ToolbarMenuItem)items[item]; }
			set	{ items[item] = value; }
		}

		public int Count
		{
			get	{ return items.Count; }
		}

		private ArrayList items;
	}
}
