/*
 * Holds every appearance and content setting of one editor toolbar as plain read/write properties,
 * each backed by a single private field with no checks, events or derived values. The constructor
 * is the only place defaults are set. Scalar settings and a few lists get values there, while most
 * option lists stay null until a caller assigns them. Callers read and write the properties
 * directly, so nothing beyond construction has to happen in a set order.
 */
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;
namespace RichTextBoxControl.Common
{
	/// <summary>
	/// Nothing here validates values: negative sizes, empty paths or null arrays are stored and
	/// returned exactly as given.
	/// </summary>
	internal class AbstractToolbar
	{
		private Color m_BackColor;
		private Color m_BorderColor;
		private BorderStyle m_BorderStyle;
		private Unit m_BorderWidth;
		private ButtonType m_ButtonType;
		private string m_ButtonImagePath;
		private int m_ButtonImageWidth;
		private int m_ButtonImageHeight;
		private bool m_ButtonRolloversAreEnabled;
		private string m_ButtonCssClass;
		private string m_ColorPickerPath;
		private bool m_Enabled;
		private string m_EmoticonImagePath;
		/// <summary>
		/// No two array fields are checked against each other, for example EmoticonNames against
		/// EmoticonList; each is stored on its own.
		/// </summary>
		private string[] m_EmoticonNames;
		private string[] m_EmoticonList;
		private Color[] m_FontForeColors;
		private string[] m_FontForeColorNames;
		private string[] m_FontSizeList;
		private string[] m_FontList;
		private string m_HelpUrl;
		private string[] m_ImageList;
		private string m_ImageMenuPath;
		private string[] m_ImageNames;
		private string[] m_InsertNames;
		private string[] m_InsertList;
		private HorizontalAlign m_HorizontalAlign;
		private string[] m_HyperlinkList;
		private string[] m_HyperlinkNames;
		private string m_MenuCssClass;
		private string m_Layout;
		private string[] m_ParagraphList;
		private string[] m_ParagraphNames;
		private int m_SeparatorImageWidth;
		private int m_SeparatorImageHeight;
		private int m_Spacing;
		private string[] m_Symbols;
		private string[] m_StyleList;
		private string[] m_StyleNames;
		private int m_TableDefaultRows;
		private int m_TableDefaultColumns;
		private string m_ToolbarErrorText;

		public Color BackColor
		{
			get
			{
				return m_BackColor;
			}
			set
			{
				m_BackColor = value;
			}
		}
		public Color BorderColor
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				m_BorderColor = value;
			}
		}
		public BorderStyle BorderStyle
		{
			get
			{
				return m_BorderStyle;
			}
			set
			{
				m_BorderStyle = value;
			}
		}

		public Unit BorderWidth
		{
			get
			{
				return m_BorderWidth;
			}
			set
			{
				m_BorderWidth = value;
			}
		}
		public ButtonType ButtonType
		{
			get
			{
				return m_ButtonType;
			}
			set
			{
				m_ButtonType = value;
			}
		}
		public string ButtonImagePath
		{
			get
			{
				return m_ButtonImagePath;
			}
			set
			{
				m_ButtonImagePath = value;
			}
		}
		public int ButtonImageWidth
		{
			get
			{
				return m_ButtonImageWidth;
			}
			set
			{
				m_ButtonImageWidth = value;
			}
		}
		public int ButtonImageHeight
		{
			get
			{
				return m_ButtonImageHeight;
			}
			set
			{
				m_ButtonImageHeight = value;
			}
		}
		public bool ButtonRolloversAreEnabled
		{
			get
			{
				return m_ButtonRolloversAreEnabled;
			}
			set
			{
				m_ButtonRolloversAreEnabled = value;
			}
		}
		public string ButtonCssClass
		{
			get
			{
				return m_ButtonCssClass;
			}
			set
			{
				m_ButtonCssClass = value;
			}
		}
		public string ColorPickerPath
		{
			get
			{
				return m_ColorPickerPath;
			}
			set
			{
				m_ColorPickerPath = value;
			}
		}
		public bool Enabled
		{
			get
			{
				return m_Enabled;
			}
			set
			{
				m_Enabled = value;
			}
		}
		public string EmoticonImagePath
		{
			get
			{
				return m_EmoticonImagePath;
			}
			set
			{
				m_EmoticonImagePath = value;
			}
		}
		/// <summary>
		/// Array properties hand back the stored array itself and keep the caller's array by
		/// reference, so changing an element after a get or set also changes this toolbar's
		/// settings.
		/// </summary>
		public string[] EmoticonNames
		{
			get
			{
				return m_EmoticonNames;
			}
			set
			{
				m_EmoticonNames = value;
			}
		}
		public string[] EmoticonList
		{
			get
			{
				return m_EmoticonList;
			}
			set
			{
				m_EmoticonList = value;
			}
		}

		/// <summary>
		/// No default is set for this or for the font, size, image, insert, hyperlink, paragraph
		/// and style lists, nor for Layout and ImageMenuPath; a fresh toolbar returns null for all
		/// of them.
		/// </summary>
		public Color[] FontForeColors
		{
			get
			{
				return m_FontForeColors;
			}
			set
			{
				m_FontForeColors = value;
			}
		}
		public string[] FontForeColorNames
		{
			get
			{
				return m_FontForeColorNames;
			}
			set
			{
				m_FontForeColorNames = value;
			}
		}
		public string[] FontSizeList
		{
			get
			{
				return m_FontSizeList;
			}
			set
			{
				m_FontSizeList = value;
			}
		}
		public string[] FontList
		{
			get
			{
				return m_FontList;
			}
			set
			{
				m_FontList = value;
			}
		}
		public string HelpUrl
		{
			get
			{
				return m_HelpUrl;
			}
			set
			{
				m_HelpUrl = value;
			}
		}
		public string[] ImageList
		{
			get
			{
				return m_ImageList;
			}
			set
			{
				m_ImageList = value;
			}
		}
		public string ImageMenuPath
		{
			get
			{
				return m_ImageMenuPath;
			}
			set
			{
				m_ImageMenuPath = value;
			}
		}
		public string[] ImageNames
		{
			get
			{
				return m_ImageNames;
			}
			set
			{
				m_ImageNames = value;
			}
		}
		public string[] InsertNames
		{
			get
			{
				return m_InsertNames;
			}
			set
			{
				m_InsertNames = value;
			}
		}
		public string[] InsertList
		{
			get
			{
				return m_InsertList;
			}
			set
			{
				m_InsertList = value;
			}
		}
		public HorizontalAlign HorizontalAlign
		{
			get
			{
				return m_HorizontalAlign;
			}
			set
			{
				m_HorizontalAlign = value;
			}
		}
		public string[] HyperlinkList
		{
			get
			{
				return m_HyperlinkList;
			}
			set
			{
				m_HyperlinkList = value;
			}
		}
		public string[] HyperlinkNames
		{
			get
			{
				return m_HyperlinkNames;
			}
			set
			{
				m_HyperlinkNames = value;
			}
		}
		public string MenuCssClass
		{
			get
			{
				return m_MenuCssClass;
			}
			set
			{
				m_MenuCssClass = value;
			}
		}
		public string Layout
		{
			get
			{
				return m_Layout;
			}
			set
			{
				m_Layout = value;
			}
		}
		public string[] ParagraphList
		{
			get
			{
				return m_ParagraphList;
			}
			set
			{
				m_ParagraphList = value;
			}
		}
		public string[] ParagraphNames
		{
			get
			{
				return m_ParagraphNames;
			}
			set
			{
				m_ParagraphNames = value;
			}
		}

		public int SeparatorImageWidth
		{
			get
			{
				return m_SeparatorImageWidth;
			}
			set
			{
				m_SeparatorImageWidth = value;
			}
		}
		public int SeparatorImageHeight
		{
			get
			{
				return m_SeparatorImageHeight;
			}
			set
			{
				m_SeparatorImageHeight = value;
			}
		}
		public int Spacing
		{
			get
			{
				return m_Spacing;
			}
			set
			{
				m_Spacing = value;
			}
		}
		public string[] Symbols
		{
			get
			{
				return m_Symbols;
			}
			set
			{
				m_Symbols = value;
			}
		}
		public string[] StyleList
		{
			get
			{
				return m_StyleList;
			}
			set
			{
				m_StyleList = value;
			}
		}
		public string[] StyleNames
		{
			get
			{
				return m_StyleNames;
			}
			set
			{
				m_StyleNames = value;
			}
		}
		public int TableDefaultRows
		{
			get
			{
				return m_TableDefaultRows;
			}
			set
			{
				m_TableDefaultRows = value;
			}
		}
		public int TableDefaultColumns
		{
			get
			{
				return m_TableDefaultColumns;
			}
			set
			{
				m_TableDefaultColumns = value;
			}
		}
		public string ToolbarErrorText
		{
			get
			{
				return m_ToolbarErrorText;
			}
			set
			{
				m_ToolbarErrorText = value;
			}
		}
		/// <summary>
		/// Sets defaults for the scalar settings and gives the emoticon and symbol lists empty
		/// arrays, so those three can be enumerated without a null check on a new instance.
		/// </summary>
		public AbstractToolbar()
		{
			// Default background given as an RGB triple; Color.FromArgb with three arguments sets
			// alpha to 255, so the colour is opaque.
			m_BackColor = Color.FromArgb(239, 239, 222);
			m_BorderColor = Color.Black;
			m_BorderStyle = BorderStyle.Solid;
			// A one-pixel solid black border by default; Unit.Pixel keeps the pixel unit type
			// together with the value.
			m_BorderWidth = Unit.Pixel(1);
			// Buttons default to the Image type, while ButtonImagePath starts as an empty string.
			m_ButtonType = ButtonType.Image;
			m_ButtonImagePath = "";
			// Button and separator image sizes both default to 100 by 100; they are plain ints
			// with no unit attached.
			m_ButtonImageWidth = 100;
			m_ButtonImageHeight = 100;
			m_ButtonRolloversAreEnabled = true;
			m_ButtonCssClass = "";
			m_ColorPickerPath = "";
			m_Enabled = true;
			m_EmoticonImagePath = "";
			// Empty arrays rather than null: a new toolbar reports zero emoticons and zero
			// symbols, unlike the other lists, which are left null.
			m_EmoticonNames = new string[] { };
			m_EmoticonList = new string[] { };
			m_HelpUrl = "";
			m_HorizontalAlign = HorizontalAlign.Center;
			m_MenuCssClass = "";
			m_SeparatorImageWidth = 100;
			m_SeparatorImageHeight = 100;
			m_Spacing = 1;
			m_Symbols = new string[] { };
			// A new table defaults to one row by one column; no lower bound is enforced, so zero
			// or negative values set later are stored as given.
			m_TableDefaultRows = 1;
			m_TableDefaultColumns = 1;
			// The text and path settings assigned here start as empty strings rather than null, so
			// they can be concatenated into markup without a null check.
			m_ToolbarErrorText = "";
		}
	}
}
