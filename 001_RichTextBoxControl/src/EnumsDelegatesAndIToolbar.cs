/*
 * Declares the editor's option enums, its two event delegate types and the internal IToolbar
 * contract. IToolbar gathers the settings for the toolbar's look and content, and lookup of
 * elements by key. It also covers adding, enabling, disabling and retitling elements, and the
 * steps that turn them into controls and script. Several parameters of ToolbarElement.GetControl
 * line up with these settings, such as image sizes, rollovers and the two CSS classes.
 */
namespace RichTextBoxControl
{
	using System;
	using System.Web.UI;
	using System.Drawing;
	using System.Security.Permissions;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using RichTextBoxControl.Common;

	/// <summary>
	///		Specifies the items that can appear on the toolbar.
	/// </summary>
	public enum ToolbarItem
	{
		/// <summary>
		/// Members take implicit values from 0 in declared order, so inserting or reordering a
		/// member changes the numbers of every member after it.
		/// </summary>
		Bold,
		Bullets,
		CenterJustify,
		Copy,
		Cut,
		DeleteColumn,
		DeleteRow,
		EmoticonMenu,
		FontBackColorMenu,
		FontBackColorPicker,
		FontForeColorMenu,
		FontForeColorPicker,
		FontMenu,
		FontSizeMenu,
		Help,
		HyperlinkMenu,
		Indent,
		InsertDate,
		InsertTime,
		InsertImage,
		InsertImageMenu,
		InsertLink,
		InsertMenu,
		InsertRule,
		EditTable,
		InsertTable,
		InsertColumn,
		InsertRow,
		Italic,
		LeftJustify,
		NumberedList,
		Outdent,
		ParagraphMenu,
		Paste,
		Print,
		Redo,
		RightJustify,
		Save,
		Separator,
		Strikethrough,
		StyleMenu,
		Subscript,
		Superscript,
		SymbolMenu,
		Underline,
		Undo,
		SpellCheck,
		RemoveFormatting,
		RemoveLink,
		SelectAll,
		FullyJustify,
		AbsolutelyPosition,
		BringForwards,
		MoveBackwards,
		ToggleGuidelines,
		MergeCells,
		SplitCell,
		CleanMSWord,
		PasteMSWord,
		InsertMedia,
		InsertFlash,
		FullScreen
	}

	/// <summary>
	/// Pre-defined configurations for the editor based on specific types of controls.
	/// </summary>
	public enum Config
	{
		TableEditing,

		Forum,

		/// <summary>
		/// Create a control that has no toolbar bar at all (useful for scripting certain
		/// editor capabilities externally to a toolbar)
		/// </summary>
		DisableAll,

		/// <summary>
		/// Create a control that has all toolbars enabled.
		/// </summary>
		EnableAll,

		Minimal
	}

	/// <summary>
	/// Specifies which culture the editor uses.
	/// </summary>
	public enum CultureBehavior
	{
		CustomCulture,
		ClientUICulture,
		ServerCurrentCulture,
		ServerCurrentUICulture
	}

	/// <summary>
	/// Specifies whether to insert a LineBreak (&lt;BR&gt;) or ParagraphBreak (&lt;P&gt;)
	/// when the return key is pressed.
	/// </summary>
	public enum BreakMode
	{ 
		/// <summary>
		/// LineBreak will insert a '&lt;BR&gt;' character when the user presses RETURN in a
		/// table cell or list box element.
		/// </summary>
		LineBreak,

		/// <summary>
		/// ParagraphBreak will insert a '&lt;P&gt;' element when the user presses RETURN in
		/// a table cell or list box element.
		/// </summary>
		ParagraphBreak	
	}

	/// <summary>
	/// Specifies how clipboard content is pasted.
	/// </summary>
	public enum PasteMode
	{
		/// <summary>
		/// Normal will paste all formatted text from the clipboard.
		/// </summary>
		Normal,

		/// <summary>
		/// StripFormatting will paste the clipboard into the RichTextBox,
		/// stripping all formatting.
		/// </summary>
		StripFormatting
	}

	/// <summary>
	/// Specifies how the client should be written.  Downlevel means that
	/// document object model functionality is turned off.
	/// </summary>
	public enum DownlevelMode
	{ 
		/// <summary>
		/// Document will write out a client control using the document
		/// object model and may contain some downlevel capabilities.
		/// </summary>
		Document,

		/// <summary>
		/// Message will write out only a simple message to the browser
		/// saying that the control cannot render.
		/// </summary>
		Message,

		/// <summary>
		/// TextArea will write out a simple plain HTML text area field for
		/// the user.  No rich text support.
		/// </summary>
		TextArea
	}
	
	/// <summary>
	/// Specifies how to interpret the names of the buttons in the toolbar.
	/// </summary>
	public enum ButtonType 
	{
		/// <summary>
		/// Buttons (or separators) are displayed as pictures only.
		/// </summary>
		Image,

		/// <summary>
		/// Buttons are displayed as HTML form buttons.
		/// </summary>
		Button
	}

	/// <summary>
	/// Both delegates have the standard sender-plus-EventArgs shape but are distinct types. A
	/// delegate instance of one type can't be assigned to a variable of the other.
	/// </summary>
	public delegate void SavedEventHandler( object sender, EventArgs e );

	public delegate void TextChangedEventHandler( object sender, EventArgs e );
}

namespace RichTextBoxControl.Common
{
	using System.Drawing;
	using System.Web.UI;

	/// <summary>
	/// Internal, so only this assembly can implement or consume the contract.
	/// </summary>
	internal interface IToolbar 
	{		
		System.Drawing.Color BackColor 
		{
			get;
			set;
		}

		System.Drawing.Color BorderColor 
		{
			get;
			set;
		}

		System.Web.UI.WebControls.BorderStyle BorderStyle 
		{
			get;
			set;
		}

		System.Web.UI.WebControls.Unit BorderWidth 
		{
			get;
			set;
		}
		
		/// <summary>
		///		Which type of buttons to display on the toolbar (images or HTML)
		/// </summary>
		ButtonType ButtonType 
		{
			get;
			set;
		}

		/// <summary>
		///		The file system path where the button images are held. This will be tagged to the suffix _on.gif
		///		that is required for the default toolbarImage set.
		/// </summary>
		string ButtonImagePath 
		{
			// Image buttons and separators append the lowercased name and the image type directly
			// to their imagePath argument, so a path handed there must end with its own slash.
			get;
			set;
		}

		/// <summary>
		/// GetControl takes button and separator sizes separately. Image buttons use imageWidth and
		/// imageHeight, and image separators use separatorWidth and separatorHeight. Form buttons
		/// and menus use neither.
		/// </summary>
		int ButtonImageWidth 
		{
			get;
			set;
		}

		int ButtonImageHeight 
		{
			get;
			set;
		}
		
		bool ButtonRolloversAreEnabled 
		{
			get;
			set;
		}

		/// <summary>
		///		This normally should be not displayed with css unless using toolbar buttons, you may want to set this in that case.
		/// </summary>
		string ButtonCssClass 
		{
			get;
			set;
		}

		string ColorPickerPath 
		{
			get;
			set;
		}

		/// <summary>
		/// Each ToolbarElement carries its own Enabled field, separate from this toolbar-wide flag.
		/// </summary>
		bool Enabled 
		{
			get;
			set;
		}

		string EmoticonImagePath 
		{
			get;
			set;
		}

		string [] EmoticonNames 
		{
			get;
			set;
		}

		string [] EmoticonList 
		{
			get;
			set;
		}

		Color [] FontForeColors 
		{
			get;
			set;
		}

		string [] FontForeColorNames 
		{
			get;
			set;
		}

		string [] FontSizeList 
		{
			get;
			set;
		}

		string [] FontList 
		{
			get;
			set;
		}

		string HelpUrl 
		{
			get;
			set;
		}

		string [] ImageList 
		{
			get;
			set;
		}

		string ImageMenuPath 
		{
			get;
			set;
		}
		
		string [] ImageNames 
		{
			get;
			set;
		}

		string [] InsertNames 
		{
			get;
			set;
		}

		string [] InsertList 
		{
			get;
			set;
		}

		System.Web.UI.WebControls.HorizontalAlign HorizontalAlign 
		{
			get;
			set;
		}
		
		string [] HyperlinkList 
		{
			get;
			set;
		}

		string [] HyperlinkNames 
		{
			get;
			set;
		}

		string MenuCssClass 
		{
			get;
			set;
		}

        /// <summary>
        /// Per ToolbarElement.Default, a non-default element appears only when its command name is
        /// in Layout. CommandIsInLayout takes such a name.
        /// </summary>
        string Layout
        {
            get;
            set;
        }


		string [] ParagraphList 
		{
			get;
			set;
		}
		
		string [] ParagraphNames 
		{
			get;
			set;
		}

		int SeparatorImageWidth 
		{
			get;
			set;
		}

		int SeparatorImageHeight 
		{
			get;
			set;
		}

		int Spacing 
		{
			get;
			set;
		}

		string [] Symbols 
		{
			get;
			set;
		}

		string [] StyleList 
		{
			get;
			set;
		}

		string [] StyleNames 
		{
			get;
			set;
		}

		int TableDefaultRows 
		{
			get;
			set;
		}

		int TableDefaultColumns 
		{
			get;
			set;
		}
				
		string ToolbarErrorText 
		{
			get;
			set;
		}

		/// <summary>
		/// Lookup yields the base ToolbarElement, so callers must cast to ToolbarButton or
		/// ToolbarMenu to reach fields such as Items or PostbackArgs.
		/// </summary>
		ToolbarElement this[string key] 
		{
			get;
		}

		void EnableItem( string name );
		
		void DisableItem( string name );

		/// <summary>
		/// The parameters mirror ToolbarButton fields: onclick matches ClientOnClickFunction, and
		/// url and target match HRef and Target.
		/// </summary>
		void Add( string name, string title, string onclick );
		
		void Add( string name, string title, string url, string target );

		void Add( ToolbarButton button );

		void Add( ToolbarMenu menu );

		void Build( string clientID );
		
		bool CommandIsInLayout( string name );		
		
		void SetTitle( string key, string title );

		/// <summary>
		/// GetControl builds element IDs and script function names from the document ID, as in
		/// 'doc_bold' and 'CopyDatadoc()'. This ID therefore has to be usable inside script
		/// identifiers.
		/// </summary>
		Control CreateControls( string documentID );

		System.Collections.Hashtable GetScript();
	}
}
