/*
 * Looks up localized interface texts for the editor from a resource set embedded in the same
 * assembly, using string keys listed as constants. A single ResourceManager is created in the
 * constructor and shared by every lookup. Each lookup method has an overload without a culture
 * that forwards to the culture-taking overload with the stored default culture. While that default
 * is still null, ResourceManager resolves against the current thread's UI culture. Set
 * DefaultCulture before the culture-less calls if a fixed language is wanted: later calls pick up
 * the new value, but results already returned are not refreshed.
 */
using System.Resources;
using System.Globalization;

namespace RichTextBoxControl
{
	/// <summary>
	/// Apart from the resource manager and the default culture, the class holds no state, so one
	/// instance can serve many lookups; changing DefaultCulture affects every later culture-less
	/// call on it.
	/// </summary>
	internal sealed class AssemblyResourceManager
	{
		/// <summary>
		/// Keys for emoticon display names; each constant's value is the resource entry name, and a
		/// missing entry makes GetString return null instead of throwing.
		/// </summary>
		public const string Emoticon_Angel = "Emoticon_Angel";
		public const string Emoticon_Angry = "Emoticon_Angry";
		public const string Emoticon_Devil = "Emoticon_Devil";
		public const string Emoticon_Confused = "Emoticon_Confused";
		public const string Emoticon_Crying = "Emoticon_Crying";
		public const string Emoticon_Disappointed = "Emoticon_Disappointed";
		public const string Emoticon_Embarrassed = "Emoticon_Embarrassed";
		public const string Emoticon_Hot = "Emoticon_Hot";
		public const string Emoticon_OpenMouth = "Emoticon_OpenMouth";
		public const string Emoticon_Sad = "Emoticon_Sad";
		public const string Emoticon_Smiley = "Emoticon_Smiley";
		public const string Emoticon_Surprised = "Emoticon_Surprised";
		public const string Emoticon_TongueOut = "Emoticon_TongueOut";
		public const string Emoticon_Winking = "Emoticon_Winking";
		/// <summary>
		/// Keys for error texts; like all keys here, they are matched exactly and case-sensitively
		/// by ResourceManager unless IgnoreCase is set, which this class never does.
		/// </summary>
		public const string Error_RequireIE5 = "Error_RequireIE5";
		public const string Error_RequireID = "Error_RequireID";
		public const string Error_RequireFormTag = "Error_RequireFormTag";
		/// <summary>
		/// Toolbar button and menu captions; the constants are grouped by prefix only, and nothing
		/// in this class depends on their order or on the prefix.
		/// </summary>
		public const string Toolbar_Undo = "Toolbar_Undo";
		public const string Toolbar_Underline = "Toolbar_Underline";
		public const string Toolbar_RightJustify = "Toolbar_RightJustify";
		public const string Toolbar_Redo = "Toolbar_Redo";
		public const string Toolbar_Paste = "Toolbar_Paste";
		public const string Toolbar_ParagraphMenu = "Toolbar_ParagraphMenu";
		public const string Toolbar_Outdent = "Toolbar_Outdent";
		public const string Toolbar_NumberedList = "Toolbar_NumberedList";
		public const string Toolbar_LeftJustify = "Toolbar_LeftJustify";
		public const string Toolbar_Italic = "Toolbar_Italic";
		public const string Toolbar_InsertRule = "Toolbar_InsertRule";
		public const string Toolbar_InsertLink = "Toolbar_InsertLink";
		public const string Toolbar_InsertImage = "Toolbar_InsertImage";
		public const string Toolbar_Indent = "Toolbar_Indent";
		public const string Toolbar_FontSizeMenu = "Toolbar_FontSizeMenu";
		public const string Toolbar_FontMenu = "Toolbar_FontMenu";
		public const string Toolbar_FontForeColorMenu = "Toolbar_FontForeColorMenu";
		public const string Toolbar_ErrorText = "Toolbar_ErrorText";
		public const string Toolbar_Cut = "Toolbar_Cut";
		public const string Toolbar_Copy = "Toolbar_Copy";
		public const string Toolbar_CenterJustify = "Toolbar_CenterJustify";
		public const string Toolbar_Bullets = "Toolbar_Bullets";
		public const string Toolbar_Bold = "Toolbar_Bold";
		public const string Toolbar_Help = "Toolbar_Help";
		public const string Toolbar_BulletList = "Toolbar_BulletList";
		public const string Toolbar_InsertTime = "Toolbar_InsertTime";
		public const string Toolbar_Strikethrough = "Toolbar_Strikethrough";
		public const string Toolbar_InsertTable = "Toolbar_InsertTable";
		public const string Toolbar_DeleteTableRow = "Toolbar_DeleteTableRow";
		public const string Toolbar_Font = "Toolbar_Font";
		public const string Toolbar_Emoticons = "Toolbar_Emoticons";
		public const string Toolbar_Paragraph = "Toolbar_Paragraph";
		public const string Toolbar_TextColor = "Toolbar_TextColor";
		public const string Toolbar_TextHighlight = "Toolbar_TextHighlight";
		public const string Toolbar_InsertDate = "Toolbar_InsertDate";
		public const string Toolbar_Print = "Toolbar_Print";
		public const string Toolbar_Save = "Toolbar_Save";
		public const string Toolbar_InsertTableRow = "Toolbar_InsertTableRow";
		public const string Toolbar_InsertTableColumn = "Toolbar_InsertTableColumn";
		public const string Toolbar_DeleteTableColumn = "Toolbar_DeleteTableColumn";
		public const string Toolbar_Highlight = "Toolbar_Highlight";
		public const string Toolbar_Size = "Toolbar_Size";
		public const string Toolbar_Symbols = "Toolbar_Symbols";
		public const string Toolbar_Links = "Toolbar_Links";
		public const string Toolbar_Insert = "Toolbar_Insert";
		public const string Toolbar_Style = "Toolbar_Style";
		public const string Toolbar_Image = "Toolbar_Image";
		public const string Toolbar_Subscript = "Toolbar_Subscript";
		public const string Toolbar_Superscript = "Toolbar_Superscript";
		public const string Toolbar_EditTable = "Toolbar_EditTable";
		public const string Toolbar_SpellCheck = "Toolbar_SpellCheck";
		public const string Toolbar_RemoveFormatting = "Toolbar_RemoveFormatting";
		public const string Toolbar_RemoveLink = "Toolbar_RemoveLink";
		public const string Toolbar_SelectAll = "Toolbar_SelectAll";
		public const string Toolbar_FullJustify = "Toolbar_FullJustify";
		public const string Toolbar_AbsolutePosition = "Toolbar_AbsolutePosition";
		public const string Toolbar_BringForwards = "Toolbar_BringForwards";
		public const string Toolbar_SendBackwards = "Toolbar_SendBackwards";
		public const string Toolbar_ToggleGuidelines = "Toolbar_ToggleGuidelines";
		public const string Toolbar_MergeCells = "Toolbar_MergeCells";
		public const string Toolbar_SplitCell = "Toolbar_SplitCell";
		public const string Toolbar_MSWordClean = "Toolbar_MSWordClean";
		public const string Toolbar_MSWordPaste = "Toolbar_MSWordPaste";
		/// <summary>
		/// The key string differs from the constant name: the resource entry must be named
		/// Toolbar_Full_screen, with an underscore and a lower-case s, for this lookup to find it.
		/// </summary>
		public const string Toolbar_FullScreen = "Toolbar_Full_screen";
		public const string Toolbar_InsertMedia = "Toolbar_InsertMedia";
		public const string Toolbar_InsertFlash = "Toolbar_InsertFlash";
		/// <summary>
		/// Display names for paragraph formats, one key per block element; a caller wanting all of
		/// them in one call can pass these keys to GetStringArray and get the texts back in the
		/// same order.
		/// </summary>
		public const string Toolbar_ParagraphNameBODY = "Toolbar_ParagraphNameBODY";
		public const string Toolbar_ParagraphNameH1 = "Toolbar_ParagraphNameH1";
		public const string Toolbar_ParagraphNameH2 = "Toolbar_ParagraphNameH2";
		public const string Toolbar_ParagraphNameH3 = "Toolbar_ParagraphNameH3";
		public const string Toolbar_ParagraphNameH4 = "Toolbar_ParagraphNameH4";
		public const string Toolbar_ParagraphNameH5 = "Toolbar_ParagraphNameH5";
		public const string Toolbar_ParagraphNameH6 = "Toolbar_ParagraphNameH6";
		public const string Toolbar_ParagraphNameDIR = "Toolbar_ParagraphNameDIR";
		public const string Toolbar_ParagraphNameMENU = "Toolbar_ParagraphNameMENU";
		public const string Toolbar_ParagraphNamePRE = "Toolbar_ParagraphNamePRE";
		public const string Toolbar_ParagraphNameADDRESS = "Toolbar_ParagraphNameADDRESS";
		public const string HtmlOptionText = "HtmlOptionText";
		/// <summary>
		/// Colour names for the colour menu; these are only text keys, and no Color values are tied
		/// to them here, so pairing a name with a colour is left to the caller.
		/// </summary>
		public const string Color_Black = "Color_Black";
		public const string Color_Gray = "Color_Gray";
		public const string Color_DarkGray = "Color_DarkGray";
		public const string Color_LightGray = "Color_LightGray";
		public const string Color_White = "Color_White";
		public const string Color_Aquamarine = "Color_Aquamarine";
		public const string Color_Blue = "Color_Blue";
		public const string Color_Navy = "Color_Navy";
		public const string Color_Purple = "Color_Purple";
		public const string Color_DeepPink = "Color_DeepPink";
		public const string Color_Violet = "Color_Violet";
		public const string Color_Pink = "Color_Pink";
		public const string Color_DarkGreen = "Color_DarkGreen";
		public const string Color_Green = "Color_Green";
		public const string Color_YellowGreen = "Color_YellowGreen";
		public const string Color_Yellow = "Color_Yellow";
		public const string Color_Orange = "Color_Orange";
		public const string Color_Red = "Color_Red";
		public const string Color_Brown = "Color_Brown";
		public const string Color_BurlyWood = "Color_BurlyWood";
		public const string Color_Beige = "Color_Beige";
		public const string Dialog_ChooseColor = "Dialog_ChooseColor";
		public const string Dialog_Close = "Dialog_Close";
		public const string Dialog_OK = "Dialog_OK";
		public const string Dialog_Cancel = "Dialog_Cancel";
		public const string Dialog_InsertHyperlink = "Dialog_InsertHyperlink";
		public const string Dialog_Address = "Dialog_Address";
		public const string Dialog_EditTable = "Dialog_EditTable";
		public const string Dialog_CellPadding = "Dialog_CellPadding";
		public const string Dialog_CellSpacing = "Dialog_CellSpacing";
		public const string Dialog_Width = "Dialog_Width";
		public const string Dialog_BorderWidth = "Dialog_BorderWidth";
		public const string Dialog_BorderColor = "Dialog_BorderColor";
		public const string Dialog_Expand = "Dialog_Expand";
		public const string Dialog_SpellCheck = "Dialog_SpellCheck";
		public const string Dialog_OpenNamedWindow = "Dialog_OpenNamedWindow";
		public const string Dialog_InsertImage = "Dialog_InsertImage";
		public const string Dialog_ImageLocation = "Dialog_ImageLocation";
		public const string Dialog_ImageBorder = "Dialog_ImageBorder";
		public const string Dialog_Pixels = "Dialog_Pixels";
		public const string Dialog_TooltipText = "Dialog_TooltipText";
		public const string Dialog_ImageAlignment = "Dialog_ImageAlignment";
		public const string Dialog_AlignLeft = "Dialog_AlignLeft";
		public const string Dialog_AlignCentrally = "Dialog_AlignCentrally";
		public const string Dialog_AlignRight = "Dialog_AlignRight";
		public const string Dialog_ImageSpacing = "Dialog_ImageSpacing";
		public const string Dialog_Horizontal = "Dialog_Horizontal";
		public const string Dialog_Vertical = "Dialog_Vertical";
		public const string Dialog_ImageSize = "Dialog_ImageSize";
		public const string Dialog_Height = "Dialog_Height";
		public const string Dialog_ObjectSize = "Dialog_ObjectSize";
		public const string Dialog_ObjectLocation = "Dialog_ObjectLocation";
		public const string Dialog_InsertMedia = "Dialog_InsertMedia";
		public const string Dialog_InsertFlash = "Dialog_InsertFlash";
		public const string Dialog_BorderWidthEnabled = "Dialog_BorderWidthEnabled";
		public const string Dialog_Cell_Alignment = "Dialog_Cell_Alignment";
		public const string Dialog_Cell_VAlignment = "Dialog_Cell_VAlignment";
		public const string Dialog_Cell_Color = "Dialog_Cell_Color";
		public const string Dialog_Cell_Center = "Dialog_Cell_Center";
		public const string Dialog_Cell_Right = "Dialog_Cell_Right";
		public const string Dialog_Cell_Left = "Dialog_Cell_Left";
		public const string Dialog_Cell_Baseline = "Dialog_Cell_Baseline";
		public const string Dialog_Cell_Bottom = "Dialog_Cell_Bottom";
		public const string Dialog_Cell_Top = "Dialog_Cell_Top";
		public const string Dialog_Cell_Middle = "Dialog_Cell_Middle";
		public const string SpellCheckDialog_ExplanationText = "SpellCheckDialog_ExplanationText";
		public const string SpellCheckDialog_ChangeToText = "SpellCheckDialog_ChangeToText";
		public const string SpellCheckDialog_SuggestionsText = "SpellCheckDialog_SuggestionsText";
		public const string SpellCheckDialog_FinishedButtonText = "SpellCheckDialog_FinishedButtonText";
		public const string SpellCheckDialog_CancelButtonText = "SpellCheckDialog_CancelButtonText";
		public const string SpellCheckDialog_IgnoreButtonText = "SpellCheckDialog_IgnoreButtonText";
		public const string SpellCheckDialog_IgnoreAllButtonText = "SpellCheckDialog_IgnoreAllButtonText";
		public const string SpellCheckDialog_AddButtonText = "SpellCheckDialog_AddButtonText";
		public const string SpellCheckDialog_ReplaceButtonText = "SpellCheckDialog_ReplaceButtonText";
		public const string SpellCheckDialog_ReplaceAllButtonText = "SpellCheckDialog_ReplaceAllButtonText";
		public const string WordsLimit_Text = "WordsLimit_Text";
		/// <summary>
		/// Created once in the constructor and never replaced, so it is non-null for every lookup
		/// after construction.
		/// </summary>
		private ResourceManager _resources;
		/// <summary>
		/// Null until DefaultCulture is set; a null culture passed to ResourceManager means the
		/// calling thread's current UI culture, so results can differ per request until a culture
		/// is fixed.
		/// </summary>
		private CultureInfo _defaultCulture = null;
		public AssemblyResourceManager()
		{
			// The base name must match the embedded resources' namespace and file name; if no
			// resource set with this name exists, lookups throw MissingManifestResourceException
			// rather than returning null.
			_resources = new ResourceManager("RichTextBoxControl.Resources.Resources", typeof(AssemblyResourceManager).Assembly);
		}
		/// <summary>
		/// Write-only: with no getter, callers cannot read back which culture is in effect.
		/// Assigning null restores lookups in the current UI culture.
		/// </summary>
		public CultureInfo DefaultCulture
		{
			set
			{
				_defaultCulture = value;
			}
		}
		/// <summary>
		/// Returns the raw resource object for the default culture; the caller must cast it and
		/// must handle null for a missing key.
		/// </summary>
		public object GetObject(string name)
		{
			return GetObject(_defaultCulture, name);
		}
		/// <summary>
		/// The lookup walks from the given culture to its parents and finally to the neutral
		/// resources, so fr-CA can return a fr or neutral value when no fr-CA entry exists.
		/// </summary>
		public object GetObject(CultureInfo culture, string name)
		{
			if (_resources != null)
			{
				return _resources.GetObject(name, culture);
			}
			return null;
		}
		public string GetString(string name)
		{
			return GetString(_defaultCulture, name);
		}
		/// <summary>
		/// Returns null rather than throwing when the key is absent in every culture on the
		/// fallback chain; a value stored as a non-string throws InvalidOperationException.
		/// </summary>
		public string GetString(CultureInfo culture, string name)
		{
			_resources.GetString(name, culture);
			return _resources.GetString(name,culture);
		}
		/// <summary>
		/// Looks up several texts at once with the default culture; params lets callers list keys
		/// directly, e.g. GetStringArray(Toolbar_Bold, Toolbar_Italic) yields a two-element array.
		/// </summary>
		public string[] GetStringArray(params string[] names)
		{
			return GetStringArray(_defaultCulture, names);
		}
		/// <summary>
		/// The result always has the same length and order as names: position i holds the text for
		/// names[i], or null if that key is missing. An empty key list gives an empty array,
		/// duplicate keys are looked up once per occurrence, and a null names array throws at
		/// names.Length.
		/// </summary>
		public string[] GetStringArray(CultureInfo culture, params string[] names)
		{
			string[] textArray = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				_resources.GetString(names[i], culture);
				textArray[i] = _resources.GetString(names[i],culture);
			}
			return textArray;
		}
	}
}
