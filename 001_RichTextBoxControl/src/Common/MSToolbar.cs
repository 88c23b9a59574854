/*
 * Builds the editor's toolbar model, renders it as nested web tables, and supplies the client
 * script each tool needs. Build creates every known button, menu and separator into one table
 * keyed by name; the first element stored under a name wins. Build then copies the elements named
 * in the Layout string into an ordered list. CreateControls renders one inner table per
 * colon-separated group and adds any non-default element missing from the layout to the front.
 * GetScript, which needs Build to have run, gathers the per-tool script blocks plus shared helpers
 * that several tools depend on.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Drawing;
using System.Configuration;
using System.Web.Util;

namespace RichTextBoxControl.Common
{
	/// <summary>
	/// Defines a toolbar in the Microsoft style for the RichTextBox control. Normally not 
	/// accessed by the caller directly.
	/// </summary>
	internal class MSToolbar:AbstractToolbar, IToolbar
	{
		#region Private Members

		/// <summary>
		/// View state passed in by the owner; the image button reads the upload URL and image path
		/// from it and writes the resolved default URL back, so the value persists across
		/// postbacks.
		/// </summary>
		private StateBag viewState;

		/// <summary>
		/// Client ID of the owning editor, set by Build before any tool is created so the
		/// script-building methods can read it.
		/// </summary>
		private string _clientID;

		/// <summary>
		/// Supplies the localized tooltip text that every Create method reads by resource key.
		/// </summary>
		private AssemblyResourceManager _resources = null;

		/// <summary>
		/// Every element created or added, keyed by its Name; AddToToolbar keeps the first element
		/// stored under each key. The Hashtable compares keys case-sensitively, so lookups must use
		/// the same case as the names (the built-in names are all lower case).
		/// </summary>
		private Hashtable all = new Hashtable();
		/// <summary>
		/// Elements in layout order, filled by Build; GetScript walks only this list for per-tool
		/// scripts, so tools absent from the layout contribute no script of their own.
		/// </summary>
		private ArrayList toolbarElements = new ArrayList();

		/// <summary>
		/// File extension passed to each element's GetControl when rendering button images.
		/// </summary>
		private string imageType = "gif";
		/// <summary>
		/// Both the toolbar group separator ':' and the button separator ','; CommandIsInLayout
		/// splits on both at once to get a flat list of names.
		/// </summary>
		private char[] toolbarSeparators = new char[] {',', ':'};
		/// <summary>
		/// Page name used to build the default upload URL when neither view state nor AppSettings
		/// supplies one.
		/// </summary>
		private string _imageUploadPage = "imageUpload.aspx";

		#endregion

		#region Public Methods
		/// <summary>
		/// Constructs an MS style toolbar.
		/// </summary>
		public MSToolbar(StateBag vs, AssemblyResourceManager resources)
		{
			// Keeps the caller's view state by reference, so writes made while building the image
			// button land in the owner's state.
			viewState = vs;
			_resources = resources;

			// Every list starts null; each Create*Menu method skips filling its items when its
			// list is null, so menus stay empty unless the caller assigns lists before Build.
			FontForeColors = null;
			FontForeColorNames = null;
			FontSizeList = null;
			FontList = null;
			ImageList = null;
			ImageMenuPath = null;
			ImageNames = null;
			InsertNames = null;
			InsertList = null;
			HyperlinkList = null;
			HyperlinkNames = null;
			HyperlinkList = null;
			HyperlinkNames = null;
			ParagraphList = null;
			ParagraphNames = null;
			StyleList = null;
			StyleNames = null;
		}

		/// <summary>
		/// Indexer to retrieve toolbar items in the toolbar
		/// </summary>
		public ToolbarElement this [string key] 
		{
			get 
			{
				// Direct Hashtable lookup: returns null for an unknown key, and the key must match
				// case exactly (all built-in names are lower case).
				return (ToolbarElement)all[key];
			}
		}

		/// <summary>
		/// Tests whether a toolbar element exists and enables it.
		/// </summary>
		public void EnableItem(string name)
		{
			// Unknown names are silently ignored; the flag is read later by CreateControls and
			// GetScript, so the call must come before rendering to have an effect.
			ToolbarElement tbe = Get(name);
			if (tbe != null)
			{
				tbe.Enabled = true;
			}
		}

		/// <summary>
		/// Tests whether a toolbar element exists and disables it.
		/// </summary>
		public void DisableItem(string name)
		{
			ToolbarElement tbe = Get(name);
			if (tbe != null)
			{
				tbe.Enabled = false;
			}
		}

		/// <summary>
		/// Creates a ToolbarButton object with the specified properties and adds it to the 
		/// toolbar.
		/// </summary>
		/// <param name="name">Button name</param>
		/// <param name="title">Button tooltip</param>
		/// <param name="onclick">Client-side script for the button</param>
		public void Add(string name, string title, string onclick) 
		{
			// Runs through AddToToolbar, so a button whose name is already used is dropped without
			// error. Added before Build, it blocks the built-in of the same name; added after
			// Build, it never replaces the built-in.
			ToolbarButton btn = new ToolbarButton(name);
			btn.Title = title;
			btn.ClientOnClickFunction = onclick;
			AddToToolbar(btn);
		}

		/// <summary>
		/// Creates a ToolbarButton object with the specified properties and adds it to the 
		/// toolbar.
		/// </summary>
		/// <param name="name">Button name</param>
		/// <param name="title">Button tooltip</param>
		/// <param name="url">Button link URL</param>
		/// <param name="target">HTML target</param>
		public void Add(string name, string title, string url, string target) 
		{
			// Builds a link button rather than a script button: clicking navigates to url in the
			// given target instead of running client script.
			ToolbarButton btn = new ToolbarButton(name);
			btn.Title = title;
			btn.HRef = url;
			btn.Target = target;
			AddToToolbar(btn);
		}

		/// <summary>
		/// Adds a predefined ToolbarButton object to the toolbar.
		/// </summary>
		/// <param name="button"></param>
		public void Add(ToolbarButton button) 
		{
			AddToToolbar(button);
		}

		/// <summary>
		/// Adds a predefined ToolbarMenu object to the toolbar.
		/// </summary>
		/// <param name="menu"></param>
		public void Add(ToolbarMenu menu) 
		{
			AddToToolbar(menu);
		}

		private string ClientID
		{
			get { return _clientID; }
		}

		/// <summary>
		/// Same case-sensitive lookup as the indexer; returns null when nothing is stored under the
		/// name.
		/// </summary>
		private ToolbarElement Get(string name) 
		{
			return (ToolbarElement)all[name];
		}

		/// <summary>
		/// Single entry point for storing elements: null is ignored, and an element whose Name is
		/// already a key is discarded, so the first one stored under a name always wins.
		/// </summary>
		private void AddToToolbar(ToolbarElement element)
		{
			if (element == null) return;
			if (all[element.Name] == null) 
			{
				all.Add(element.Name, element);
			}
		}

		/// <summary>
		/// Must run before CreateControls and GetScript. It creates every element in a fixed order
		/// that does not affect display, then builds toolbarElements in the order the Layout string
		/// gives.
		/// </summary>
		public void Build(string clientID)
		{
			// Stored first because the Create methods read ClientID while building their scripts.
			_clientID = clientID;
			CreateBulletsButton();
			CreateBoldButton();
			CreateCutButton();
			CreateCenterJustifyButton();
			CreateCopyButton();
			CreateDeleteRowButton();
			CreateDeleteColumnButton();
			CreateEmoticonMenu();
			CreateFontBackColorMenu();
			CreateFontForeColorMenu();
			CreateFontBackColorPicker();
			CreateFontForeColorPicker();
			CreateFontMenu();
			CreateFontSizeMenu();
			CreateFullScreen();
			CreateHelpButton();
			CreateHorizontalRuleButton();
			CreateHyperlinkButton();
			CreateHyperlinkMenu();			
			CreateImageButton();
			CreateImageMenu();
			CreateIndentButton();
			CreateInsertDateButton();
			CreateInsertMenu();
			CreateInsertTableButton();
			CreateInsertTimeButton();
			CreateInsertColumnButton();
			CreateInsertRowButton();
			CreateItalicButton();
			CreateLeftJustifyButton();
			CreateNumberedListButton();
			CreateOutdentButton();
			CreateParagraphMenu();
			CreatePasteButton();
			CreatePrintButton();
			CreateRedoButton();
			CreateRightJustifyButton();
			CreateSaveButton();
			CreateSeparator();
			CreateStyleMenu();
			CreateSymbolMenu();
			CreateStrikethroughButton();
			CreateSubscriptButton();
			CreateSuperscriptButton();
			CreateUnderlineButton();
			CreateUndoButton();
			CreateTableEditorButton();
			CreateRemoveFormattingButton();
			CreateRemoveLinkButton();
			CreateSelectAllButton();
			CreateFullyJustifyButton();
			CreateAbsolutelyPositionButton();
			CreateBringForwardsButton();
			CreateMoveBackwardsButton();
			CreateToggleGuidelinesButton();
			CreateMergeCellsButton();
			CreateSplitCellButton();
			CreateCleanMSWordButton();
			CreatePasteMSWordButton();
			CreateFlashButton();
			CreateMediaButton();
			
			// Create the list of toolbar elements in the desired order
			string[] buttons;
			// Layout is colon-separated groups of comma-separated names, e.g.
			// "bold,italic:cut,copy" gives groups "bold,italic" and "cut,copy". The elements are
			// flattened into one list in that order. A name listed twice is added twice.
			string[] toolbars = Layout.Split(':');
			foreach(string toolbar in toolbars)
			{
				buttons = toolbar.Split(',');
				foreach (string button in buttons)
				{
					// Names with no element, such as misspellings or insertdate on an older
					// browser, are skipped without error.
					ToolbarElement tbbtn = (ToolbarElement)all[button];
					if (tbbtn != null)
					{
						toolbarElements.Add(tbbtn);
					}
				}
			}
		}

		/// <summary>
		/// Returns true if name, lower-cased, equals any token of Layout split on both ':' and ','.
		/// Layout tokens are not lower-cased, so "Bold" in the layout does not match. For Layout
		/// "bold,italic:cut", the tokens are bold, italic and cut.
		/// </summary>
		public bool CommandIsInLayout(string name)
		{
			bool found = false;
			
			// Splitting on both separators at once discards the group structure, because only
			// membership matters here.
			string[] toolbars = Layout.Split(toolbarSeparators);
			foreach(string s in toolbars)
			{
				if(s == name.ToLower())
					found = true;
			}

			return found;
		}
		
		/// <summary>
		/// Modifies the title of a toolbar element. This can be used to localize the toolbar 
		/// descriptions.
		/// </summary>
		public void SetTitle(string key, string title)
		{
			// The key is lower-cased before lookup so callers can pass mixed case, unlike the
			// indexer, which needs the exact key.
			ToolbarElement tbe = (ToolbarElement)all[key.ToLower()];
			if (tbe != null)
			{	
				tbe.Title = title;
			}
		}

		/// <summary>
		/// Constructs the client-side controls to render the MS toolbar for the specified 
		/// toolbar layout.
		/// </summary>
		public Control CreateControls(string documentID)
		{
			// The outer table is returned even when the toolbar is disabled, so callers always
			// receive a control; in that case it is empty.
			Table tMain = new Table();
			
			if (!Enabled)
				return tMain;

			tMain.Width = new Unit("100%");
			tMain.CellPadding = 0;
			tMain.CellSpacing = 0;
			tMain.BorderWidth = 1;
			tMain.BorderColor = this.BorderColor;
			tMain.BorderStyle = this.BorderStyle;
			// Overrides the fixed width of 1 set just above, so the final border width always
			// comes from the BorderWidth property.
			tMain.BorderWidth = this.BorderWidth;

			TableRow trMain = new TableRow();
			TableCell tcMain = new TableCell();
			
			tcMain.HorizontalAlign = this.HorizontalAlign;
			tcMain.BackColor = this.BackColor;

			tMain.Controls.Add(trMain);
			trMain.Controls.Add(tcMain);

			ToolbarElement tbe;

			// Collects every non-default element missing from the layout. They are then placed in
			// front of the first group so they still appear. Example: Layout "bold:cut" and a
			// caller-added "mybutton" give "mybutton,bold:cut".
			string notInLayout = "";
			foreach(string key in all.Keys)
			{
				tbe = (ToolbarElement)all[key];
				// Default elements absent from the layout are deliberately left out, so the layout
				// alone decides which built-in tools show.
				if ( (tbe != null) && (! tbe.Default) )
				{
					if(! this.CommandIsInLayout(key) )
						notInLayout += tbe.Name.ToLower() + ",";
				}
			}

			// This assignment changes the Layout property itself, so later reads of Layout,
			// including CommandIsInLayout, see the extended string.
			Layout = notInLayout + Layout;

			// Iterate through each toolbar
			string[] toolbars = Layout.Split(':');
			Table tToolbar;
			TableRow tr;
			TableCell td;
			Control ctrl;
			string[] buttons;
			bool separatorsOnly = true;

			foreach(string toolbar in toolbars)
			{
				// Create a toolbar table within a cell
				tToolbar = new Table();
				tToolbar.CellPadding = Spacing;
				tToolbar.CellSpacing = 0;
				

				// Create a row to hold the toolbar
				tr = new TableRow();

				// Each colon group becomes its own inner table with a single row, and each enabled
				// element becomes one cell in that row.
				buttons = toolbar.Split(',');
				// Reset for every group. The group is rendered only if it holds at least one
				// enabled element other than a separator. Example: a group "separator,separator"
				// renders as an empty row rather than a row of dividers.
				separatorsOnly = true;

				foreach(string button in buttons)
				{
					tbe = (ToolbarElement)all[button];
					if ((tbe != null) && (tbe.Enabled) && (tbe.Name.ToLower() != "separator"))
					{
						separatorsOnly = false;
					}
				}

				// Even when skipped, the empty row and inner table are still added below, so every
				// group produces one table inside the outer cell.
				if (!separatorsOnly)
				{
					foreach(string button in buttons)
					{
						tbe = (ToolbarElement)all[button];
						// Disabled elements and unknown names produce no cell, so the remaining
						// buttons close up without gaps.
						if ( (tbe != null) && (tbe.Enabled))
						{
							// Get the control from ToolbarElement.GetControl()
							ctrl = 
							tbe.GetControl(
								this.ButtonType,
								ButtonImagePath,
								ButtonImageWidth, 
								ButtonImageHeight, 
								SeparatorImageWidth, 
								SeparatorImageHeight, 
								ButtonRolloversAreEnabled,
								ButtonCssClass,
								MenuCssClass,
								imageType,
								documentID);
							td = new TableCell();
							// Add it to the cell
							td.Controls.Add(ctrl);
							// Add the cell to the row
							tr.Controls.Add(td);
						}
					}
				}
				// Add the row to the toolbar
				tToolbar.Controls.Add(tr);
				
				// Add the toolbar to the toolbar cell
				tcMain.Controls.Add(tToolbar);
			}

			return tMain;
		}

		/// <summary>
		/// Returns script blocks keyed by name, for the caller to emit once per page. Per-tool
		/// scripts come from enabled default elements in layout order; the shared helpers follow.
		/// A tool listed twice in the layout gives its script once.
		/// </summary>
		public Hashtable GetScript()
		{
			Hashtable ht = new Hashtable();

			foreach (object obj in toolbarElements)
			{					
				ToolbarElement tbbtn = (ToolbarElement)obj;
				// Caller-added (non-default) elements contribute no script here, so their client
				// functions must be provided elsewhere. Each key is "RTB_" plus the name, e.g.
				// "RTB_bold".
				if ((tbbtn != null) && (tbbtn.Enabled) && (tbbtn.ScriptBlock.Length > 0)  && tbbtn.Default)
				{
					ht["RTB_"+tbbtn.Name] = tbbtn.ScriptBlock;
				}
			}
			// The indexer returns null for a name that was never created, so Build must have run
			// before this call. The checks look only at Enabled, not at whether the tool is in the
			// layout.
			if ((this["inserttable"].Enabled) || (this["insertcolumn"].Enabled) || (this["insertrow"].Enabled))
			{
				ht.Add("RTB_InsertTable", RichTextBoxScript.InsertTable());
			}
			// The range-reference helper is needed by every tool that locates the table element or
			// positioned object under the selection, so any one of them pulls it in.
			if ((this["absolutelyposition"].Enabled) || (this["mergecells"].Enabled) || (this["splitcell"].Enabled)
				|| (this["inserttable"].Enabled) || (this["insertcolumn"].Enabled) || (this["insertrow"].Enabled)
				|| (this["deleterow"].Enabled) || (this["deletecolumn"].Enabled))
			{
				ht.Add("RTB_GetRangeReference", RichTextBoxScript.GetRangeReference());
			}
			if ((this["bringforwards"].Enabled) || (this["movebackwards"].Enabled))
			{
				ht.Add("RTB_GetBringOrder", RichTextBoxScript.GetBringOrder());
			}
			if ((this["toggleguidelines"].Enabled) || (this["mergecells"].Enabled))
			{
				ht.Add("RTB_GuideLines", RichTextBoxScript.GetGuidelines());
			}
			if ((this["cleanmsword"].Enabled) || (this["pastemsword"].Enabled))
			{
				ht.Add("RTB_RemoveMSWordMarkup", RichTextBoxScript.GetRemoveMSWordMarkup());
			}
			if((this["insertflash"].Enabled) || (this["insertmedia"].Enabled))
			{
				ht.Add("RTB_InsertMultiMedia",RichTextBoxScript.GetScriptIE_MultiMediaObjectMethods());
			}
			return ht;
		}
		#endregion

		#region Individual Toolbar Building Methods
		/// <summary>
		/// Adds the Flash insert tool. Its script fills a dialog from a selected EMBED element and,
		/// on confirm, writes an embed tag. The FlashFile type and plugin page are placed into the
		/// script as text when it is built.
		/// </summary>
		private void CreateFlashButton()
		{
			ToolbarButton btn = new ToolbarButton("insertflash",true);
			btn.ClientOnClickFunction = "RTB_InsertFlash";
			btn.Title = _resources.GetString("Toolbar_InsertFlash");
			// The dialog pre-fills only when exactly one control is selected and it is an EMBED.
			// The callback returns if some other object is selected. Width and height fall back to
			// 10 when not numeric. If pasting the HTML throws, the existing object's attributes
			// are set through RTB_SetStandartAttributes instead.
			string script =
				@"
				var RTB_rngObjMaster;
				var RTB_object;
				function RTB_ShowFlashDialog(editor) {
					var globalDoc = editor.document;
					RTB_editor = editor;
					RTB_object = null;
  					RTB_rngObjMaster = globalDoc.selection.createRange();
  					if (1 == RTB_rngObjMaster.length) {
						RTB_object=RTB_rngObjMaster.item(0);
				 		if(RTB_object.tagName == 'EMBED'){
							document.getElementById('RTB_FlashWidth').value=RTB_object.getAttribute('width');
							document.getElementById('RTB_FlashHeight').value=RTB_object.getAttribute('height');
							document.getElementById('RTB_txtFlashLocation').value=RTB_ChangeUrl(RTB_object.getAttribute('src'));
  						}
					}
					RTB_showDialog(editor, RTB_FlashDialog, RTB_FlashDialogCallback);
					document.all('RTB_txtFlashLocation').focus();
				}
				function RTB_FlashDialogCallback(editor) {
					if (RTB_object && RTB_object.tagName!='EMBED') return;
					var url=document.getElementById('RTB_txtFlashLocation').value;
					var classID='"+FlashFile.TYPE+ @"';
					var pluginBase='"+FlashFile.pluginspage+ @"';
					var string='';
					if(url.length>0) {
						var width = parseFloat(document.getElementById('RTB_FlashWidth').value);
						var height = parseFloat(document.getElementById('RTB_FlashHeight').value);
						if(isNaN(width)) {
							width = 10;			
						}
						if(isNaN(height)) {
							height = 10;			
						}
						string += '<embed src=\''+url+'\' type=""'+classID+'"" pluginspage=\'"+FlashFile.pluginspage+ @"\' bgcolor=#000000 align=baseline';
						string += ' width='+width+' height='+height+'>';
						
						try{RTB_rngObjMaster.pasteHTML(string);} catch(e) {
							RTB_SetStandartAttributes(RTB_object,url,pluginBase,width,height,classID);
						}
					}
				}
				function RTB_InsertFlash(editor,htmlmode)
				{
				    if (!htmlmode)
					{
					    editor.focus();
						RTB_ShowFlashDialog(editor);
					}
					else
					{
						alert('{TOOLBARERRORTEXT}');
							}
  						}
				";
			// The placeholder is swapped for the configured error text that the script alerts when
			// htmlmode is true.
			script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}	

		/// <summary>
		/// Mirrors the Flash tool with WMFile values and Media-prefixed dialog element IDs. Both
		/// scripts declare the same top-level RTB_rngObjMaster and RTB_object, so on one page they
		/// share these variables.
		/// </summary>
		private void CreateMediaButton()
		{
			ToolbarButton btn = new ToolbarButton("insertmedia",true);
			btn.ClientOnClickFunction = "RTB_InsertMedia";
			btn.Title = _resources.GetString("Toolbar_InsertMedia");
			string script =
				@"
				var RTB_rngObjMaster;
				var RTB_object;
				function RTB_ShowMediaDialog(editor) {
					var globalDoc = editor.document;
					RTB_editor = editor;
					RTB_object = null;
  					RTB_rngObjMaster = globalDoc.selection.createRange();
  					if (1 == RTB_rngObjMaster.length) {
						RTB_object=RTB_rngObjMaster.item(0);
				 		if(RTB_object.tagName == 'EMBED'){
							document.getElementById('RTB_MediaWidth').value=RTB_object.getAttribute('width');
							document.getElementById('RTB_MediaHeight').value=RTB_object.getAttribute('height');
							document.getElementById('RTB_txtMediaLocation').value=RTB_ChangeUrl(RTB_object.getAttribute('src'));
  						}
					}
					RTB_showDialog(editor, RTB_MediaDialog, RTB_MediaDialogCallback);
					document.all('RTB_txtMediaLocation').focus();
				}
				function RTB_MediaDialogCallback(editor) {
					if (RTB_object && RTB_object.tagName!='EMBED') return;
					var url=document.getElementById('RTB_txtMediaLocation').value;
					var classID='"+WMFile.TYPE+ @"';
					var pluginBase='"+WMFile.pluginspage+ @"';
					var string='';
					if(url.length>0) {
						var width = parseFloat(document.getElementById('RTB_MediaWidth').value);
						var height = parseFloat(document.getElementById('RTB_MediaHeight').value);
						if(isNaN(width)) {
							width = 10;			
						}
						if(isNaN(height)) {
							height = 10;			
						}
						string += '<embed src=\''+url+'\' type=\""'+classID+'\"" pluginspage=\''+pluginBase+'\' bgcolor=#000000 align=baseline';
							string += ' width='+width+' height='+height+'>';
						try{RTB_rngObjMaster.pasteHTML(string);} catch(e) {
							RTB_SetStandartAttributes(RTB_object,url,pluginBase,width,height,classID);
						}
					}
				}
				function RTB_InsertMedia(editor,htmlmode)
				{
				    if (!htmlmode)
					{
					    editor.focus();
						RTB_ShowMediaDialog(editor);
					}
					else
					{
						alert('{TOOLBARERRORTEXT}');
					}
				}
				";
			script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the full-screen toggle. Its script stores the window position and size, and the
		/// table's own size, as properties on the editor's outer table, then restores them on the
		/// next click.
		/// </summary>
		private void CreateFullScreen()
		{
			ToolbarButton btn = new ToolbarButton("fullscreen",true);
			btn.ClientOnClickFunction = "RTB_FullScreen";
			btn.Title = _resources.GetString("Toolbar_Full_screen");
			// The outer table is reached by climbing eight parentNode levels from the element
			// named editor.name, so the rendered nesting must keep that depth. The button ID swaps
			// a trailing "_x5" for "_fullscreen", e.g. "RTB1_x5" becomes "RTB1_fullscreen". The
			// stored window size is corrected by the difference between the screen and the body
			// size after maximizing.
			btn.ScriptBlock =
				@"
				function RTB_FullScreen(editor,htmlmode) {
					var parent = document.getElementById(editor.name);
					var parentTable = parent.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode;
					var prefix = editor.name.replace(/_x5$/g,'_fullscreen');
					var button = document.getElementById(prefix);
					if (!parentTable.isSetFullScreen) {
						parentTable.oldX=window.screenLeft;
						parentTable.oldY=window.screenTop;
						parentTable.oldWwidth=document.body.clientWidth;
						parentTable.oldWheight=document.body.clientHeight;
						window.moveTo(0,0);
						window.resizeTo(window.screen.availWidth,window.screen.availHeight);
						yRes = window.screenTop;
						xRes = window.screenLeft;
						parentTable.oldWwidth+=(window.screen.availWidth-document.body.clientWidth);
						parentTable.oldWheight+=(window.screen.availHeight-document.body.clientHeight+parseFloat(document.body.topMargin)+parseFloat(document.body.clientTop));
						parentTable.oldY-=yRes;
						parentTable.oldX-=xRes;
						if (document.body.clientWidth>parentTable.offsetWidth ||
							document.documentElement.clientWidth>parentTable.offsetWidth)	
						{
						document.body.scroll='no';
						document.documentElement.style.overflow = 'hidden';
						}
						parentTable.oldWidth = parentTable.style.width;
						parentTable.oldHeight = parentTable.style.height;
						parentTable.style.height=document.body.clientHeight;
						parentTable.style.width=document.body.clientWidth;
						parentTable.isSetFullScreen=true;
						button.parentNode.style.borderStyle='inset';
						button.parentNode.style.borderWidth='2px';
					} else {
						parentTable.style.height=parentTable.oldHeight;
						parentTable.style.width=parentTable.oldWidth;
						parentTable.isSetFullScreen=false;
						document.body.scroll='yes';
						document.documentElement.style.overflow = 'visible';
						button.parentNode.style.borderStyle='none';
						button.parentNode.style.borderWidth='';
						window.resizeTo(parentTable.oldWwidth,parentTable.oldWheight);
						window.moveTo(parentTable.oldX,parentTable.oldY);
					}
					var left = RTB_offsetLeft(parentTable,true);
					var top = RTB_offsetTop(parentTable,true);
					document.body.scrollTop=top;
					document.body.scrollLeft=left;
					document.documentElement.scrollTop=top;
					document.documentElement.scrollLeft=left;
				}";
			AddToToolbar(btn);
		}
		/// <summary>
		/// There is one separator element under the name "separator"; the layout can list it many
		/// times because rendering looks it up afresh for each occurrence.
		/// </summary>
		private void CreateSeparator()
		{
			ToolbarSeparator sep = new ToolbarSeparator("separator",true);
			AddToToolbar(sep);
		}
		/// <summary>
		/// The simple formatting buttons below all delegate to the shared RTB_Format with a command
		/// name; only their names, titles and commands differ.
		/// </summary>
		private void CreateBoldButton()
		{
			ToolbarButton btn = new ToolbarButton("bold",true, "bold");
			btn.ClientOnClickFunction = "RTB_Bold";
			btn.Title = _resources.GetString("Toolbar_Bold");
			btn.ScriptBlock =
				@"
				function RTB_Bold(editor,htmlmode) { RTB_Format(editor,htmlmode,'bold'); }
				";
			AddToToolbar(btn);
		}

		private void CreateUnderlineButton()
		{
			ToolbarButton btn = new ToolbarButton("underline",true, "underline");
			btn.ClientOnClickFunction = "RTB_Underline";
			btn.Title = _resources.GetString("Toolbar_Underline");
			btn.ScriptBlock =
				@"
				function RTB_Underline(editor,htmlmode) { RTB_Format(editor,htmlmode,'underline'); }
				";
			AddToToolbar(btn);
		}

		private void CreateItalicButton()
		{
			ToolbarButton btn = new ToolbarButton("italic",true, "italic");
			btn.ClientOnClickFunction = "RTB_Italic";
			btn.Title = _resources.GetString("Toolbar_Italic");
			btn.ScriptBlock =
				@"
				function RTB_Italic(editor,htmlmode) { RTB_Format(editor,htmlmode,'italic'); }
				";
			AddToToolbar(btn);
		}

		/// <summary>
		/// If a control selection's last item is an IMG, the image's align attribute is set
		/// directly and RTB_Format is skipped. Text alignment goes through RTB_Format as usual. The
		/// centre and right buttons follow the same pattern.
		/// </summary>
		private void CreateLeftJustifyButton()
		{
			ToolbarButton btn = new ToolbarButton("leftjustify",true, "justifyleft");
			btn.ClientOnClickFunction = "RTB_LJustify";
			btn.Title = _resources.GetString("Toolbar_LeftJustify");
			btn.ScriptBlock =
				@"
				function RTB_LJustify(editor,htmlmode) { 
					if(editor.document.selection.type.toUpperCase()=='CONTROL') {
						var range=editor.document.selection.createRange();
						if(range.item(range.length-1).nodeName.toUpperCase()=='IMG') {
							range.item(range.length-1).align='left';
							return;
						}
					} 
					RTB_Format(editor,htmlmode,'justifyleft'); 
				}
				";
			AddToToolbar(btn);
		}	
		
		private void CreateCenterJustifyButton()
		{
			ToolbarButton btn = new ToolbarButton("centerjustify",true, "justifycenter");
			btn.ClientOnClickFunction = "RTB_CJustify";
			btn.Title = _resources.GetString("Toolbar_CenterJustify");
			btn.ScriptBlock = 
				@"
				function RTB_CJustify(editor,htmlmode) { 
					if(editor.document.selection.type.toUpperCase()=='CONTROL') {
						var range=editor.document.selection.createRange();
						if(range.item(range.length-1).nodeName.toUpperCase()=='IMG') {
							range.item(range.length-1).align='center';
							return;
						}
					} 
					RTB_Format(editor,htmlmode,'justifycenter'); 
				}
				";
			AddToToolbar(btn);
		}

		private void CreateNumberedListButton()
		{
			ToolbarButton btn = new ToolbarButton("numberedlist",true, "insertorderedlist");
			btn.ClientOnClickFunction = "RTB_Numbered";
			btn.Title = _resources.GetString("Toolbar_NumberedList");
			btn.ScriptBlock = 
				@"
				function RTB_Numbered(editor,htmlmode) { RTB_Format(editor,htmlmode,'insertorderedlist'); }
				";
			AddToToolbar(btn);
		}

		private void CreateBulletsButton()
		{
			ToolbarButton btn = new ToolbarButton("bullets",true, "insertunorderedlist");
			btn.ClientOnClickFunction = "RTB_Bullets";
			btn.Title = _resources.GetString("Toolbar_BulletList");
			btn.ScriptBlock = 
				@"
				function RTB_Bullets(editor,htmlmode) { RTB_Format(editor,htmlmode,'insertunorderedlist'); }
				";
			AddToToolbar(btn);
		}

		private void CreateRightJustifyButton()
		{
			ToolbarButton btn = new ToolbarButton("rightjustify",true, "justifyright");
			btn.ClientOnClickFunction = "RTB_RJustify";
			btn.Title = _resources.GetString("Toolbar_RightJustify");
			btn.ScriptBlock = 
				@"
				function RTB_RJustify(editor,htmlmode) { 
					if(editor.document.selection.type.toUpperCase()=='CONTROL') {
						var range=editor.document.selection.createRange();
						if(range.item(range.length-1).nodeName.toUpperCase()=='IMG') {
							range.item(range.length-1).align='right';
							return;
						}
					} 
					RTB_Format(editor,htmlmode,'justifyright'); 
				}
				";
			AddToToolbar(btn);
		}
		private void CreateSubscriptButton() 
		{
			ToolbarButton btn = new ToolbarButton("subscript",true, "subscript");
			btn.ClientOnClickFunction = "RTB_Subscript";
			btn.Title = _resources.GetString("Toolbar_Subscript");
			btn.ScriptBlock = 
				@"
				function RTB_Subscript(editor,htmlmode) { RTB_Format(editor,htmlmode,'subscript'); }
				";
			AddToToolbar(btn);
		}
		private void CreateSuperscriptButton()
		{
			ToolbarButton btn = new ToolbarButton("superscript",true, "superscript");
			btn.ClientOnClickFunction = "RTB_Superscript";
			btn.Title = _resources.GetString("Toolbar_Superscript");
			btn.ScriptBlock = 
				@"
				function RTB_Superscript(editor,htmlmode) { RTB_Format(editor,htmlmode,'superscript'); }
				";
			AddToToolbar(btn);
		}
		private void CreateStrikethroughButton()
		{
			ToolbarButton btn = new ToolbarButton("strikethrough",true, "strikethrough");
			btn.ClientOnClickFunction = "RTB_Strikethrough";
			btn.Title = _resources.GetString("Toolbar_Strikethrough");
			btn.ScriptBlock = 
				@"
				function RTB_Strikethrough(editor,htmlmode) { RTB_Format(editor,htmlmode,'strikethrough'); }
				";
			AddToToolbar(btn);
		}
		private void CreateFullyJustifyButton()
		{
			ToolbarButton btn = new ToolbarButton("fullyjustify",true, "JustifyFull");
			btn.ClientOnClickFunction = "RTB_FullyJustify";
			btn.Title = _resources.GetString("Toolbar_FullJustify");
			btn.ScriptBlock = 
				@"
				function RTB_FullyJustify(editor,htmlmode)
				{
					RTB_Format(editor,htmlmode,'JustifyFull');
				}
				";
			AddToToolbar(btn);
		}
		private void CreateIndentButton()
		{
			ToolbarButton btn = new ToolbarButton("indent",true);
			btn.ClientOnClickFunction = "RTB_Indent";
			btn.Title = _resources.GetString("Toolbar_Indent");
			btn.ScriptBlock = 
				@"
				function RTB_Indent(editor,htmlmode) { RTB_Format(editor,htmlmode,'indent'); }
				";
			AddToToolbar(btn);
		}
		private void CreateOutdentButton()
		{
			ToolbarButton btn = new ToolbarButton("outdent",true);
			btn.ClientOnClickFunction = "RTB_Outdent";
			btn.Title = _resources.GetString("Toolbar_Outdent");
			btn.ScriptBlock = 
				@"
				function RTB_Outdent(editor,htmlmode) { RTB_Format(editor,htmlmode,'outdent'); }
				";
			AddToToolbar(btn);
		}
		private void CreateHorizontalRuleButton()
		{
			ToolbarButton btn = new ToolbarButton("insertrule",true);
			btn.ClientOnClickFunction = "RTB_HRule";
			btn.Title = _resources.GetString("Toolbar_InsertRule");
			btn.ScriptBlock = 
				@"
				function RTB_HRule(editor,htmlmode) { RTB_Format(editor,htmlmode,'inserthorizontalrule'); }
				";
			AddToToolbar(btn);
		}

		/// <summary>
		/// A link button only: clicking opens HelpUrl in a new window, and no client script is
		/// generated, so GetScript adds nothing for it.
		/// </summary>
		private void CreateHelpButton()
		{
			ToolbarButton btn = new ToolbarButton("help",true);
			btn.Title = _resources.GetString("Toolbar_Help");
			btn.HRef = HelpUrl;
			btn.Target = "_blank";
			AddToToolbar(btn);
		}

		/// <summary>
		/// Adds a button that pastes the browser's locale date string at the caret.
		/// </summary>
		private void CreateInsertDateButton()
		{
			// When the reported browser version is below 5.5, including when it is 0 because
			// capabilities were unavailable, the button is never created. Layout entries and
			// lookups for "insertdate" then find nothing.
			if(BrowserVersion < (decimal)5.5)
				return;

			ToolbarButton btn = new ToolbarButton("insertdate",true);
			btn.ClientOnClickFunction = "RTB_Date";
			btn.Title = _resources.GetString("Toolbar_InsertDate");
			btn.ScriptBlock =
				@"
				function RTB_Date(editor,htmlmode)
				{
					editor.focus();
					var d = new Date();
					sel = editor.document.selection.createRange();
					sel.pasteHTML(d.toLocaleDateString());
				}
				";
			AddToToolbar(btn);
		}

		/// <summary>
		/// Adds the major version to the minor version, e.g. 5 + 0.5 = 5.5 and 6 + 0 = 6.
		/// </summary>
		private decimal BrowserVersion
		{
			get
			{
				// Stays 0 if reading the browser capabilities throws, which makes the date and
				// time buttons drop out.
				decimal d = (decimal)0;
				try
				{
					d += (decimal)HttpContext.Current.Request.Browser.MajorVersion;
					d += (decimal)HttpContext.Current.Request.Browser.MinorVersion;
				}
				catch
				{
					// No browser capabilities
				}
				return d;
			}
		}

		/// <summary>
		/// Same version rule as the date button, but the script pastes the locale time string.
		/// </summary>
		private void CreateInsertTimeButton()
		{
			if(BrowserVersion < (decimal)5.5)
				return;

			ToolbarButton btn = new ToolbarButton("inserttime",true);
			btn.ClientOnClickFunction = "RTB_Time";
			btn.Title = _resources.GetString("Toolbar_InsertTime");
			btn.ScriptBlock =
				@"
				function RTB_Time(editor,htmlmode)
				{
					editor.focus();
					var d = new Date();
					sel = editor.document.selection.createRange();
					sel.pasteHTML(d.toLocaleTimeString());
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// The clipboard, undo and redo buttons focus the editor first so that execCommand acts on
		/// the editor's document and selection.
		/// </summary>
		private void CreateCutButton()
		{
			ToolbarButton btn = new ToolbarButton("cut",true);
			btn.ClientOnClickFunction = "RTB_Cut";
			btn.Title = _resources.GetString("Toolbar_Cut");
			btn.ScriptBlock =
				@"
				function RTB_Cut(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('cut','',null);
				}
				";
			AddToToolbar(btn);
		}
		private void CreateCopyButton()
		{
			ToolbarButton btn = new ToolbarButton("copy",true);
			btn.ClientOnClickFunction = "RTB_Copy";
			btn.Title = _resources.GetString("Toolbar_Copy");
			btn.ScriptBlock =
				@"
				function RTB_Copy(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('copy','',null);
				}
				";
			AddToToolbar(btn);
		}	
		private void CreatePasteButton()
		{
			ToolbarButton btn = new ToolbarButton("paste",true);
			btn.ClientOnClickFunction = "RTB_Paste";
			btn.Title = _resources.GetString("Toolbar_Paste");
			btn.ScriptBlock =
				@"
				function RTB_Paste(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('paste','',null);
				}
				";
			AddToToolbar(btn);
		}	
		private void CreateUndoButton()
		{
			ToolbarButton btn = new ToolbarButton("undo",true);
			btn.ClientOnClickFunction = "RTB_Undo";
			btn.Title = _resources.GetString("Toolbar_Undo");
			btn.ScriptBlock =
				@"
				function RTB_Undo(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('undo','',null);
				}
				";
			AddToToolbar(btn);
		}	
		private void CreateRedoButton()
		{
			ToolbarButton btn = new ToolbarButton("redo",true);
	                btn.ClientOnClickFunction = "RTB_Redo";
			btn.Title = _resources.GetString("Toolbar_Redo");
			btn.ScriptBlock =
				@"
				function RTB_Redo(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('redo','',null);
				}
				";
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the image insert tool. Its script edits the selected IMG or inserts a new one. The
		/// upload URL is resolved first, and the script gets a working upload function only if an
		/// upload page was found.
		/// </summary>
		private void CreateImageButton()
		{
			ToolbarButton btn = new ToolbarButton("insertimage",true);
			// The value is a script fragment: it calls button_out on the clicked element, then
			// names RTB_InsertImage as the handler.
			btn.ClientOnClickFunction = "button_out(this,'insertimage');RTB_InsertImage";
			btn.Title = _resources.GetString("Toolbar_InsertImage");

                        string apppath = HttpContext.Current.Request.ApplicationPath;
			string imageUploadUrl = String.Empty;
			bool isFileAvailable = false;

			try
			{
				// The resolution order is view state, then the RichTextBoxUploadImageUrl app
				// setting, then the default page under the application path.
				imageUploadUrl = (string)viewState["UploadImageUrl"];
				if (imageUploadUrl == null)
				{
					imageUploadUrl = (string)ConfigurationSettings.AppSettings["RichTextBoxUploadImageUrl"];
				}

				// An explicitly empty setting becomes ".", which counts as a configured URL and
				// skips the file-existence check below.
				if ((imageUploadUrl != null) && (imageUploadUrl.Length < 1))
				{
					imageUploadUrl = ".";
				}

				// Only the default-page path checks the disk. Example: application path "/site"
				// becomes "/site/" and then "/site/imageUpload.aspx", which is mapped to a
				// physical file and tested.
				if (imageUploadUrl == null)
				{
					if (!apppath.EndsWith("/"))
					{
						apppath += "/";
					}

					string localpath = HttpContext.Current.Request.MapPath(apppath);
					localpath = System.IO.Path.Combine(localpath, _imageUploadPage);
					imageUploadUrl = apppath + _imageUploadPage;
                     
					// The default URL is cached in view state only when the file exists, so later
					// requests take the first branch. A missing file leaves isFileAvailable false.
					if ((localpath != null) && File.Exists(localpath))
					{
						isFileAvailable = true;
						viewState["UploadImageUrl"] = imageUploadUrl;
					}
				}
				else
				{
					// A URL taken from view state or configuration is trusted to exist without any
					// check.
					isFileAvailable = true;
				}
			}
			catch (HttpException e)
			{
				// Lookup failures are only written to the request trace; isFileAvailable stays
				// false, so the script falls back to the alerting upload function.
				HttpContext.Current.Trace.Write("Image upload button attempt to find default " + _imageUploadPage + " path: ",e.ToString());
			}
			catch (Exception e)
			{
				HttpContext.Current.Trace.Write("Image upload Button error: ",e.ToString());
			}

			// The show function resets the dialog, then copies the attributes of a single selected
			// IMG into the fields and marks the matching align button inset. Baseline maps to the
			// central button. The callback inserts an image when none was selected, finds it
			// through RTB_findParentTag, and then copies each non-empty field onto it.
			string script =
				@"
				var RTB_image;
				var RTB_rngMaster;
				var RTB_editor;

				function RTB_ShowImageDialog(editor) {
					var globalDoc = editor.document;
					RTB_editor = editor;
					// Defaults
					document.getElementById('RTB_txtImageLocation').value='';
					document.getElementById('RTB_imageAlignLeft').style.borderStyle='outset';
					document.getElementById('RTB_imageAlignCentral').style.borderStyle='outset';
					document.getElementById('RTB_imageAlignRight').style.borderStyle='outset';
					RTB_image=null;

  					RTB_rngMaster = globalDoc.selection.createRange();
					document.getElementById('RTB_txtImageLocation').value=RTB_ChangeUrl('');
					if ('Control' == globalDoc.selection.type) {
  						if (1 == RTB_rngMaster.length) {
				 			if(RTB_rngMaster.item(0).tagName == 'IMG'){

								RTB_image=RTB_rngMaster.item(0);
	  							if ('' != RTB_image.src){
									document.getElementById('RTB_txtImageLocation').value=RTB_ChangeUrl(RTB_image.src);
								}
								document.getElementById('RTB_imageTooltip').value=RTB_image.alt;
								document.getElementById('RTB_imageBorder').value=RTB_image.border;
								document.getElementById('RTB_imageWidth').value=RTB_image.width;
								document.getElementById('RTB_imageHeight').value=RTB_image.height;
								document.getElementById('RTB_imageHSpace').value=RTB_image.hspace;
								document.getElementById('RTB_imageVSpace').value=RTB_image.vspace;

								if(RTB_image.align=='baseline') {
									document.getElementById('RTB_imageAlignCentral').style.borderStyle='inset';
								} else if(RTB_image.align=='right') {
									document.getElementById('RTB_imageAlignRight').style.borderStyle='inset';
								} else {
									document.getElementById('RTB_imageAlignLeft').style.borderStyle='inset';
								}
  							}
						}	
					}
					RTB_showDialog(editor, RTB_imageDialog, RTB_ImageDialogCallback);

					document.all('RTB_txtImageLocation').focus();
				}
				function RTB_ImageDialogCallback(editor) {
					var url=document.all('RTB_txtImageLocation').value;

					if(RTB_image==null) {
						if(url.length>0) {
   							RTB_rngMaster.select();try{
							editor.document.execCommand('InsertImage',null,RTB_ChangeUrl(url));} catch(e){}
  							RTB_image = RTB_findParentTag('IMG', RTB_rngMaster);
						}
					} 

					if(url.length>0) {						
						RTB_image.src=RTB_ChangeUrl(url);
						if(document.all('RTB_imageBorder').value.length>0) {
							RTB_image.border=document.all('RTB_imageBorder').value;
						}
						if(document.all('RTB_imageTooltip').value.length>0) {
							RTB_image.alt=document.all('RTB_imageTooltip').value;
						}
						if(document.all('RTB_imageHSpace').value.length>0) {
							RTB_image.hspace=document.all('RTB_imageHSpace').value;							
						}
						if(document.all('RTB_imageVSpace').value.length>0) {
							RTB_image.vspace=document.all('RTB_imageVSpace').value;
						}
						if(document.all('RTB_imageWidth').value.length>0) {
							RTB_image.width=document.all('RTB_imageWidth').value;
						}
						if(document.all('RTB_imageHeight').value.length>0) {
							RTB_image.height=document.all('RTB_imageHeight').value;
						}
						if(document.all('RTB_imageAlignCentral').style.borderStyle=='inset') {
							RTB_image.align='baseline';
						} else if(document.all('RTB_imageAlignRight').style.borderStyle=='inset') {
							RTB_image.align='right';
						} else {
							RTB_image.align='left'
						}
						editor.document.refresh;
					} 
				}
				function RTB_InsertImage(editor,htmlmode)
				{
				    if (!htmlmode)
					{
					    editor.focus();
						RTB_ShowImageDialog(editor);
					}
					else
					{
						alert('{TOOLBARERRORTEXT}');
					}
				}
				";
			script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);		

			// When available, the upload function is added to the same script block, so both share
			// RTB_editor with the dialog code.
			if (isFileAvailable)
			{
				// The upload function opens a 300×50 popup centred on the screen, e.g. top = (1000
				// − 50) / 2 = 475 on a 1000-pixel-high screen. It writes a form carrying callback
				// names and ImagePath and posts it to the upload URL. ImagePath must be in view
				// state here, because ToString is called on it.
				script = script +
					@"function RTB_UploadImage() {
							sWinFeat = 'directories=0,menubar=0,titlebar=0,toolbar=0,';
							sWinFeat += 'top='+((screen.availHeight-50)/2)+',';
							sWinFeat += 'left='+((screen.availWidth-300)/2)+',';
							sWinFeat +='width=300,';
							sWinFeat +='height=50,';
							win = window.open('','',sWinFeat);
							win.document.open();
							win.document.writeln('<HTML>');
							win.document.writeln('<HEAD>');
							win.document.writeln('	<TITLE>RichTextBox Image Upload</TITLE>');
							win.document.writeln('</HEAD>');
							win.document.writeln('<BODY onblur=\'self.focus();\' topmargin=0 leftmargin=0 rightmargin=0 bottommargin=0 style=\'background-color: threedface;cursor:wait;\'>');
							win.document.writeln('<span style=\'width:100%;height:18px;font-size:10pt;font-family:MS Shell Dlg;\'>Loading . . .</span>');
							win.document.writeln('<form action=\'" + imageUploadUrl + @"\' method=\'POST\' name=\'UploadForm\' id=\'UploadForm\'>');
							win.document.writeln('	<input type=\'Hidden\' id=\'UploadFunction\' name=\'UploadFunction\' value=\'parent.opener.RTB_upload\'>');
							win.document.writeln('	<input type=\'Hidden\' id=\'CancelFunction\' name=\'CancelFunction\' value=\'parent.opener.RTB_closeWin\'>');
							win.document.writeln('	<input type=\'hidden\' id=\'ImagePath\' name=\'ImagePath\' value=\'" + viewState["ImageUploadPath"].ToString() + @"\'>');
							win.document.writeln('</form>');
							win.document.writeln('</BODY>');
							win.document.writeln('</HTML>');
							win.document.close();
							win.document.UploadForm.submit();				
						}
						function RTB_upload(file,win) {
							document.getElementById('RTB_txtImageLocation').value=file;
							RTB_closeWin(win);
						}
						function RTB_closeWin(win) {win.close();RTB_showDialog(RTB_editor, RTB_imageDialog, RTB_ImageDialogCallback);}
						";			
			}
			else
			{
				// Without an upload page, RTB_UploadImage still exists, so the dialog can call it,
				// but it only alerts with the URL that was tried.
				script = script +
					@"function RTB_UploadImage() {
							alert('Error: Cannot find Image Upload URL in Web.config AppSettings or \'" + imageUploadUrl + @"\' ');						
						}";			
			}
			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the hyperlink tool. Its script widens the selection to cover an existing link
		/// before showing the dialog, then creates or removes the link.
		/// </summary>
		private void CreateHyperlinkButton()
		{
			ToolbarButton btn = new ToolbarButton("insertlink",true);
			btn.ClientOnClickFunction = "button_out(this,'insertlink');RTB_Hyperlink";
			btn.Title = _resources.GetString("Toolbar_InsertLink");

			// For a single selected control, the range becomes a text range around it. For a text
			// selection or caret inside an A element, the range is extended to the link's full
			// start and end so the link is edited whole. The callback reselects the saved range,
			// applies createlink, and sets target from the new-window checkbox. An empty URL
			// unlinks instead.
			string script =	@"
				var RTB_rngMaster;
				function RTB_ShowLinkDialog(editor) {
					var globalDoc = editor.document;
					var rngLink;
					var elmLink;
				 
					if ('Control' == globalDoc.selection.type) {
  						RTB_rngMaster = globalDoc.selection.createRange();
  							if (1 == RTB_rngMaster.length) {
   								RTB_rngMaster = RTB_getTextRange(RTB_rngMaster(0));
   								RTB_rngMaster.select();  
 							}
 					}
 					if (('Text' == globalDoc.selection.type) || ('None' == globalDoc.selection.type)) {
  						RTB_rngMaster = globalDoc.selection.createRange();

  						elmLink = RTB_findParentTag('A', RTB_rngMaster);
  						if (null != elmLink) {
   							rngLink = RTB_getTextRange(elmLink);
   							if (rngLink.compareEndPoints('StartToStart', RTB_rngMaster) < 0) {
    							RTB_rngMaster.setEndPoint('StartToStart', rngLink);
   							}
	   						if (rngLink.compareEndPoints('EndToEnd', RTB_rngMaster) > 0) {
	    						RTB_rngMaster.setEndPoint('EndToEnd', rngLink);
	   						}
   							RTB_rngMaster.select();
	  						if ('' != elmLink.href){
								document.getElementById('RTB_txtUrl').value=RTB_ChangeUrl(elmLink.href);
	   						} else {
								// no href
								document.getElementById('RTB_txtUrl').value=RTB_ChangeUrl('');
							}
  						} else {
							//New Selection
							document.getElementById('RTB_txtUrl').value=RTB_ChangeUrl('');
						}
						RTB_showDialog(editor, RTB_linkDialog, RTB_LinkDialogCallback);
						document.all('RTB_txtUrl').focus();
					}
				}
				function RTB_LinkDialogCallback(editor) {
					var url=document.all('RTB_txtUrl').value;

   					RTB_rngMaster.select();

					if(url.length>0) {
					    editor.document.execCommand('createlink',null,RTB_ChangeUrl(url));
  						var elmLink = RTB_findParentTag('A', RTB_rngMaster);

						if(null != elmLink) {
						if(document.all('RTB_onw').checked==true) {
							elmLink.target=document.all('RTB_frameName').value;
						} else {
							elmLink.target='_self';
						}
						}
					} else {
						// Delete URL
					    editor.document.execCommand('unlink',null,null);
					}
				}
				function RTB_Hyperlink(editor,htmlmode)
				{
				    if (!htmlmode)
					{
					    editor.focus();
						RTB_ShowLinkDialog(editor);
					}
					else
					{
						alert('{TOOLBARERRORTEXT}');
					}
				}
				";

			// Both placeholders are replaced before the script is stored; a placeholder absent
			// from the script leaves it unchanged.
			script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
			script = script.Replace("{RTBID}",ClientID);
			btn.ScriptBlock = script;

			AddToToolbar(btn);
		}	
		/// <summary>
		/// Runs the browser's print command on the editor document without focusing it first.
		/// </summary>
		private void CreatePrintButton()
		{
			ToolbarButton btn = new ToolbarButton("print",true);
			btn.ClientOnClickFunction = "RTB_Print";
			btn.Title = _resources.GetString("Toolbar_Print");
			btn.ScriptBlock =
				@"
				function RTB_Print(editor,htmlmode) { editor.document.execCommand('print','',null); }
				";
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Has no client script: clicking posts the page back with the argument "Save" for
		/// server-side handling.
		/// </summary>
		private void CreateSaveButton()
		{
			ToolbarButton btn = new ToolbarButton("save",true);
			btn.Postback = true;
			btn.PostbackArgs = "Save";
			btn.Title = _resources.GetString("Toolbar_Save");
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Inserts a table with the configured default size. With rows 3 and columns 4, the
		/// generated call is RTB_InsertTable(editor,3,4). The shared RTB_InsertTable helper is
		/// added by GetScript.
		/// </summary>
		private void CreateInsertTableButton()
		{
			ToolbarButton btn = new ToolbarButton("inserttable",true);
			btn.ClientOnClickFunction = "RTB_InsertDefaultTable";
			btn.Title = _resources.GetString("Toolbar_InsertTable");
			string script =
				@"

									function RTB_InsertDefaultTable(editor,htmlmode)
									{
										if (htmlmode) return;
										RTB_InsertTable(editor,{TABLEDEFAULTROWS},{TABLEDEFAULTCOLUMNS});
									}

				";
			// The sizes are written into the script as plain numbers, so the script changes
			// whenever the defaults change.
			script = script.Replace("{TABLEDEFAULTROWS}",TableDefaultRows.ToString());
			script = script.Replace("{TABLEDEFAULTCOLUMNS}",TableDefaultColumns.ToString());

			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the insert-row tool, which edits a clone of the table and swaps it in through
		/// outerHTML.
		/// </summary>
		private void CreateInsertRowButton()
		{
			ToolbarButton btn = new ToolbarButton("insertrow",true);
			btn.ClientOnClickFunction = "RTB_insertRow";
			btn.Title = _resources.GetString("Toolbar_InsertTableRow");
			// TABLE or TBODY: a row is appended with as many cells as the first row. TR: the new
			// row goes after the current one. TD: the new row goes after the cell's row, and the
			// cell in the same column gets the temporary id 'ura' so the caret can be found after
			// the swap, then the id is cleared. Outside a table, a one-row, three-column table is
			// inserted.
			btn.ScriptBlock =
				@"
							function RTB_insertRow(editor,htmlmode)
							{
								if (htmlmode) return;
								rtb_ID = editor;
								objReference=RTB_GetRangeReference(rtb_ID);
								objReference=RTB_CheckTag(objReference,'/^(TABLE)|^(TR)|^(TD)|^(TBODY)/');
								switch(objReference.tagName)
								{
									case 'TABLE' :
										var newTable=objReference.cloneNode(true);
										var newRow= newTable.insertRow();

										for(x=0; x<newTable.rows[0].cells.length; x++)
										{
											var newCell = newRow.insertCell();
										}
										objReference.outerHTML=newTable.outerHTML;
										break;
									case 'TBODY' :
										var newTable=objReference.cloneNode(true);
										var newRow = newTable.insertRow();
										for(x=0; x<newTable.rows[0].cells.length; x++)
										{
											var newCell = newRow.insertCell();
										}
										objReference.outerHTML=newTable.outerHTML;
										break;
									case 'TR' :
										var rowIndex = objReference.rowIndex;
										var parentTable=objReference.parentElement.parentElement;
										var newTable=parentTable.cloneNode(true);
										var newRow = newTable.insertRow(rowIndex+1);
										for(x=0; x< newTable.rows[0].cells.length; x++)
										{
											var newCell = newRow.insertCell();
										}
										parentTable.outerHTML=newTable.outerHTML;
										break;
									case 'TD' :
										var parentRow=objReference.parentElement;
										var rowIndex = parentRow.rowIndex;
										var cellIndex=objReference.cellIndex;
										var parentTable=objReference.parentElement.parentElement.parentElement;
										var newTable=parentTable.cloneNode(true);
										var newRow = newTable.insertRow(rowIndex+1);
										for(x=0; x< newTable.rows[0].cells.length; x++)
										{
											var newCell = newRow.insertCell();
											if (x==cellIndex)	newCell.id='ura';
										}
										parentTable.outerHTML=newTable.outerHTML;
										var r = rtb_ID.document.body.createTextRange();
										var item=rtb_ID.document.getElementById('ura');
										item.id='';
										r.moveToElementText(item);
										r.moveStart('character',r.text.length);
										r.select();
										break;
									default :
										RTB_InsertTable(rtb_ID,1,3);
										return;
								}

							}
				";
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the table and cell editor. Its script fills a dialog from the enclosing table and,
		/// when the caret is in a cell, from that cell, then writes the values back in the
		/// callback.
		/// </summary>
		private void CreateTableEditorButton()
		{
			ToolbarButton btn = new ToolbarButton("edittable",true);
			btn.ClientOnClickFunction = "button_out(this,'edittable');RTB_EditTable";
			btn.Title = _resources.GetString("Toolbar_EditTable");
			// The cell panel shows only for a TD. Align maps to radio indexes center 0, left 1,
			// right 2; vAlign maps to baseline 0, bottom 1, middle 2, top 3. The callback applies
			// numbers only when parseFloat gives a value of at least 0, so blank fields (NaN)
			// leave attributes unchanged. An unchecked border sets both border values to 0.
			string script =
				@"
				var RTB_rngMaster;

				function RTB_ShowEditTableDialog(editor) {
					var globalDoc = editor.document;
  					RTB_rngMaster = globalDoc.selection.createRange();

					if ('Control' == globalDoc.selection.type) {
  						RTB_rngMaster = globalDoc.selection.createRange();
  						if (1 == RTB_rngMaster.length) {
   							RTB_rngMaster = RTB_getTextRange(RTB_rngMaster(0));
   							RTB_rngMaster.select();  
 						}
 					}
 					if (('Text' == globalDoc.selection.type) || ('None' == globalDoc.selection.type)) {
  						var elmTable = RTB_findParentTag('TABLE', RTB_rngMaster);
						if(elmTable!=null) {
							var border = elmTable.style.borderWidth!=''? elmTable.style.borderWidth : elmTable.border;
							document.getElementById('RTB_tableCellPadding').value=elmTable.cellPadding!=null?elmTable.cellPadding:'';
							document.getElementById('RTB_tableCellSpacing').value=elmTable.cellSpacing!=null?elmTable.cellSpacing:'';
							document.getElementById('RTB_tableWidth').value=elmTable.style.width!=''?elmTable.style.width:elmTable.width;
							if (border!=null && border !='' && parseFloat(border)!=0) {
								borderWidthElement= document.getElementById('RTB_tableBorderWidth');
								borderWidthElement.disabled=0;
								borderWidthElement.value=border;
								document.getElementById('RTB_borderEnabled').checked=true;
							}

							document.getElementById('RTB_tableWidth').value=elmTable.style.width!=null?elmTable.style.width:'';
							/*if(elmTable.style.borderColor!='') {
								RTB_setColor(elmTable.style.borderColor,'RTB_tableColorSwatch');
							}*/
							RTB_ClearColorSelection('RTB_tableColorSwatch');
							RTB_tableExpand.style.display='inline';
							RTB_tableColorSwatch.style.display='none'; 
							RTB_tableColorSwatchCell.style.display='none'; 
							RTB_tableCellExpand.style.display='inline';
							RTB_ShowCellDialog(editor);

							RTB_showDialog(editor, RTB_tableDialog, RTB_EditTableDialogCallback);
							document.all('RTB_tableCellPadding').focus();
						} 
					}
				}
				var RTB_TableCell;
				function RTB_ShowCellDialog(rtb_ID) {
					objReference=RTB_GetRangeReference(rtb_ID);
					objReference=RTB_CheckTag(objReference,'/^(TABLE)|^(TR)|^(TD)|^(TBODY)/');
					if(objReference.tagName != 'undefined' && objReference.tagName == 'TD')
					{
						document.getElementById('RichTextBox_CellEdit').style.display='block';
						var checkedValue = -1;
						if(objReference.align != 'undefined' && objReference.align != '')
						{
							switch(objReference.align)
							{
								case 'center':
									checkedValue = 0;
									break;
								case 'left':
									checkedValue = 1;
									break;
								case 'right':
									checkedValue = 2;
									break;
							}
							if(checkedValue >= 0)
							{
								document.getElementById('RTB_CellAlign_'+checkedValue).checked = true;
							}
							checkedValue = -1;
						}
						if(objReference.vAlign !='undefined' && objReference.vAlign != '')
						{
							
							switch(objReference.vAlign)
							{
								case 'baseline':
									checkedValue = 0;
									break;
								case 'bottom':
									checkedValue = 1;
									break;
								case 'middle':
									checkedValue = 2;
									break;
								case 'top':
									checkedValue = 3;
									break;
							}
							if(checkedValue >= 0)
							{
								document.getElementById('RTB_CellVAlign_'+checkedValue).checked = true;
							}
							checkedValue = -1;
						}

						/*if(objReference.bgcolor!='') {
							RTB_setColor(objReference.bgcolor,'RTB_tableColorSwatchCell');
						}
						if(objReference.style.backgroundColor!='') {
							RTB_setColor(objReference.style.backgroundColor,'RTB_tableColorSwatchCell');
						}*/	
						RTB_ClearColorSelection('RTB_tableColorSwatchCell');
						document.getElementById('RTB_Cell_Width').value=objReference.style.width!=''?objReference.style.width:objReference.width;
						document.getElementById('RTB_Cell_Height').value=objReference.style.height!=''?objReference.style.height:objReference.height;
						RTB_TableCell = objReference;
					} else {
						document.getElementById('RichTextBox_CellEdit').style.display='none';
					}	
				}

				function RTB_EditTableDialogCallback(editor) {
					RTB_rngMaster.select();
  					var elmTable = RTB_findParentTag('TABLE', RTB_rngMaster);
					if(elmTable!=null) {
						var cellPadding=parseFloat(document.getElementById('RTB_tableCellPadding').value);
						var cellSpacing=parseFloat(document.getElementById('RTB_tableCellSpacing').value);
						var border =  document.getElementById('RTB_borderEnabled').checked;
						var borderWidth=parseFloat(document.getElementById('RTB_tableBorderWidth').value);
						var width=parseFloat(document.getElementById('RTB_tableWidth').value);
						var borderColor=RTB_tableCurrentColor('RTB_tableColorSwatch');

						if(cellPadding>=0) elmTable.cellPadding=cellPadding;
						if(cellSpacing>=0) elmTable.cellSpacing=cellSpacing;

						if(borderWidth>=0 && border) 
							elmTable.style.borderWidth=borderWidth;
						else 
							elmTable.style.borderWidth=0;
						if(borderWidth>=0 && elmTable.border != 'undefined' && border)
							elmTable.border=borderWidth;
						else
							elmTable.border=0;

						if(width>0) elmTable.style.width=width;
						if(width>0 && elmTable.width != 'undefined') elmTable.width=width;

						if(borderColor!=null) elmTable.style.borderColor=borderColor;
					}
					if (RTB_TableCell!=null) {
						bgColor=RTB_tableCurrentColor('RTB_tableColorSwatchCell');
						width=parseFloat(document.getElementById('RTB_Cell_Width').value);
						height=parseFloat(document.getElementById('RTB_Cell_Height').value);
						if (height>=0)
							RTB_TableCell.height=height;
						if (width>=0)
							RTB_TableCell.width=width;
						if (bgColor!=null) {
							RTB_TableCell.style.backgroundColor=bgColor;
							RTB_TableCell.bgcolor=bgColor;
						}
					}
					document.getElementById('RichTextBox_CellEdit').style.display='none';
				}
				function RTB_EditTable(editor,htmlmode)
				{
					if (!htmlmode)
					{
						editor.focus();
						RTB_ShowEditTableDialog(editor);
					}
					else
					{
						alert('{TOOLBARERRORTEXT}');
					}
				}
				";
			script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
			script = script.Replace("{RTBID}",ClientID);
			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the insert-column tool, using the same clone, swap and 'ura' caret technique as
		/// insert row.
		/// </summary>
		private void CreateInsertColumnButton()
		{
			ToolbarButton btn = new ToolbarButton("insertcolumn",true);
			btn.ClientOnClickFunction = "RTB_insertColumn";
			btn.Title = _resources.GetString("Toolbar_InsertTableColumn");
			// TABLE, TBODY and TR append a cell to the end of every row. TD inserts after the
			// current cell index in every row and marks the new cell in the caret's row. Outside a
			// table, a three-row, one-column table is inserted.
			btn.ScriptBlock = 
				@"
					function RTB_insertColumn(editor,htmlmode)
					{
						if (htmlmode) return;
						rtb_ID = editor;
						objReference= RTB_GetRangeReference(rtb_ID);
						objReference=RTB_CheckTag(objReference,'/^(TABLE)|^(TR)|^(TD)|^(TBODY)/');
						switch(objReference.tagName)
						{
							case 'TABLE' :								// IF a table is selected, it adds a new column on the right hand side of the table.
								var newTable=objReference.cloneNode(true);
								for(x=0; x<newTable.rows.length; x++)
								{
									var newCell = newTable.rows[x].insertCell();
								}
								newCell.focus();
								objReference.outerHTML=newTable.outerHTML;
								break;
							case 'TBODY' :								// IF a table is selected, it adds a new column on the right hand side of the table.
								var newTable=objReference.cloneNode(true);
								for(x=0; x<newTable.rows.length; x++)
								{
									var newCell = newTable.rows[x].insertCell();
								}
								objReference.outerHTML=newTable.outerHTML;
								break;
							case 'TR' :									// IF a table is selected, it adds a new column on the right hand side of the table.
								objReference=objReference.parentElement.parentElement;
								var newTable=objReference.cloneNode(true);
								for(x=0; x<newTable.rows.length; x++)
								{
									var newCell = newTable.rows[x].insertCell();
								}
								objReference.outerHTML=newTable.outerHTML;
								break;
							case 'TD' :									// IF the cursor is in a cell, or a cell is selected, it adds a new column to the right of that cell.
								var cellIndex = objReference.cellIndex;		//Get cellIndex
								var rowIndex=objReference.parentElement.rowIndex;
								var parentTable=objReference.parentElement.parentElement.parentElement;
								var newTable=parentTable.cloneNode(true);
								for(x=0; x<newTable.rows.length; x++)
								{
									var newCell = newTable.rows[x].insertCell(cellIndex+1);
									if (x==rowIndex)	newCell.id='ura';
								}
								parentTable.outerHTML=newTable.outerHTML;
								var r = rtb_ID.document.body.createTextRange();
								var item=rtb_ID.document.getElementById('ura');
								item.id='';
								r.moveToElementText(item);
								r.moveStart('character',r.text.length);
								r.select();
								break;
							default :									// IF the cursor is not in a table, it acts as if they clicked Insert Table.
								RTB_InsertTable(rtb_ID,3,1);
								return;
						}
					}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the delete-row tool. Unlike the insert tools, it edits the live table directly
		/// rather than a clone.
		/// </summary>
		private void CreateDeleteRowButton()
		{
			ToolbarButton btn = new ToolbarButton("deleterow",true);
			btn.ClientOnClickFunction = "RTB_DeleteRow";
			btn.Title = _resources.GetString("Toolbar_DeleteTableRow");
			// After deleting from a TD, the caret moves to the same cell index in the row that now
			// holds that index, or in the last row. Example: with 3 rows and index 2 deleted, 2 ≥
			// 2 gives row 1. If no rows remain, the table is removed.
			btn.ScriptBlock = 
				@"
									function RTB_DeleteRow(editor,htmlmode)
									{
										if (htmlmode) return;
										rtb_ID = editor;
										objReference=RTB_GetRangeReference(rtb_ID);
										objReference=RTB_CheckTag(objReference,'/^(TABLE)|^(TR)|^(TD)|^(TBODY)/');
										switch(objReference.tagName)
										{
											case 'TR' :									var rowIndex = objReference.rowIndex;		//Get rowIndex
												var parentTable=objReference.parentElement.parentElement;
												parentTable.deleteRow(rowIndex);
												break;
											case 'TD' :									var cellIndex=objReference.cellIndex;
												var parentRow=objReference.parentElement;		//Get Parent Row
												var rowIndex = parentRow.rowIndex;		//Get rowIndex
												var parentTable=objReference.parentElement.parentElement.parentElement;
												parentTable.deleteRow(rowIndex);
												if (rowIndex>=parentTable.rows.length)
												{
													rowIndex=parentTable.rows.length-1;
												}		
												if (rowIndex>=0)
												{
													var r = rtb_ID.document.body.createTextRange();
													r.moveToElementText(parentTable.rows[rowIndex].cells[cellIndex]);
													r.moveStart('character',r.text.length);
													r.select();
												}
												else
												{
													parentTable.removeNode(true);
												}
												break;
										
											default :									return;
										}
									}
									";
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Adds the delete-column tool. If the first row has a single cell, the whole table is
		/// removed.
		/// </summary>
		private void CreateDeleteColumnButton()
		{
			ToolbarButton btn = new ToolbarButton("deletecolumn",true);
			btn.ClientOnClickFunction = "RTB_DeleteColumn";
			btn.Title = _resources.GetString("Toolbar_DeleteTableColumn");
			// The cell at the current index is deleted in every row that has one. The caret index
			// is then clamped to the new width of the first row. Example: 3 columns, delete index
			// 2 → 2 ≥ 2 gives 1. The clone replaces the table, and the caret is restored through
			// the 'ura' marker.
			btn.ScriptBlock = 
				@"
									function RTB_DeleteColumn(editor,htmlmode)
									{
										if (htmlmode) return;
										rtb_ID = editor;
										objReference=RTB_GetRangeReference(rtb_ID);
										objReference=RTB_CheckTag(objReference,'/^(TABLE)|^(TR)|^(TD)|^(TBODY)/');
										switch(objReference.tagName)
										{

											case 'TD' :									var rowIndex=objReference.parentElement.rowIndex;
												var cellIndex = objReference.cellIndex;		//Get cellIndex
												var parentTable=objReference.parentElement.parentElement.parentElement;
												var newTable=parentTable.cloneNode(true);
												if (newTable.rows[0].cells.length==1)
												{
													parentTable.removeNode(true);
													return;
												}
												for(x=0; x<newTable.rows.length; x++)
												{
													if (newTable.rows[x].cells[cellIndex]=='[object]')
													{
														newTable.rows[x].deleteCell(cellIndex);
													}
												}
												if (cellIndex>=newTable.rows[0].cells.length)
												{
													cellIndex=newTable.rows[0].cells.length-1;
												}
												if (cellIndex>=0)  newTable.rows[rowIndex].cells[cellIndex].id='ura';
												parentTable.outerHTML=newTable.outerHTML;
												if (cellIndex>=0)							{
													var r = rtb_ID.document.body.createTextRange();
													var item=rtb_ID.document.getElementById('ura');
													item.id='';
													r.moveToElementText(item);
													r.moveStart('character',r.text.length);
													r.select();
												}
												break;
											default :									return;
										}
									}

									";
			AddToToolbar(btn);
		}	
		/// <summary>
		/// Formats only red, green and blue as two lower-case hex digits each, then upper-cases the
		/// result. Example: RGB(255,128,0) → "#ff8000" → "#FF8000". Alpha is dropped.
		/// </summary>
		private string ColorToHex(Color col) 
		{
			string r = col.R.ToString("x2");
			string g = col.G.ToString("x2");
			string b = col.B.ToString("x2");

			string s = "#" + r + g + b;

			return s.ToUpper();
		}

		/// <summary>
		/// Menu items pair a display name with a hex value; the script applies the chosen value
		/// with the forecolor command.
		/// </summary>
		private void CreateFontForeColorMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("fontforecolormenu",true, "forecolor");
			btn.Title = _resources.GetString("Toolbar_FontForeColorMenu");
			btn.OnChange = "RTB_SetFontForeColor";
			if (FontForeColors != null)
			{
				for (int i = 0; i < FontForeColors.Length; i++)
				{
					Color col = FontForeColors[i];
					string name;
					// Names match colours by index. When the names array is shorter, the rest fall
					// back to Color.Name. Example: 3 colours and 2 names gives the third item its
					// colour's own name.
					if (FontForeColorNames != null && i < FontForeColorNames.Length)
					{
						name = FontForeColorNames[i];
					}
					else
					{
						name = col.Name;
					}

					btn.Items.Add(name, this.ColorToHex(col), col); 
				}
			}
			btn.ScriptBlock = 
				@"
						function RTB_SetFontForeColor(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							editor.focus();
							editor.document.execCommand('forecolor','',value);
						}
				";
			AddToToolbar(btn);
		}		
		private void CreateFontBackColorMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("fontbackcolormenu",true, "backcolor");
			btn.Title = _resources.GetString("Toolbar_Highlight");
			btn.OnChange = "RTB_SetFontBackColor";
			// Built from the same FontForeColors and FontForeColorNames lists as the text-colour
			// menu, so both menus always offer the same entries.
			if (FontForeColors != null)
			{
				for (int i = 0; i < FontForeColors.Length; i++)
				{
					Color col = FontForeColors[i]; 
					string name;
					if (FontForeColorNames != null && i < FontForeColorNames.Length)
					{
						name = FontForeColorNames[i];
					}
					else
					{
						name = col.Name;
					}
					btn.Items.Add(name, this.ColorToHex(col), col);
				}
			}
			btn.ScriptBlock = 
				@"
									function RTB_SetFontBackColor(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										editor.document.execCommand('backcolor','',value);
									}
				";

			AddToToolbar(btn);
		}	 
		/// <summary>
		/// Each font name serves as both the label and the value passed to fontname.
		/// </summary>
		private void CreateFontMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("fontmenu",true, "fontname");
			btn.Title = _resources.GetString("Toolbar_Font");
			btn.OnChange = "RTB_SetFont";
			if (FontList != null)
			{
				for (int i = 0; i < FontList.Length; i++)
				{
					string font = FontList[i]; 
					btn.Items.Add(font, font);
				}
			}
			btn.ScriptBlock =
				@"
									function RTB_SetFont(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										editor.document.execCommand('fontname','',value);
									}
				";

			AddToToolbar(btn);
		}
		/// <summary>
		/// Each size string serves as both the label and the value passed to fontsize.
		/// </summary>
		private void CreateFontSizeMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("fontsizemenu",true, "fontsize");
			btn.Title = _resources.GetString("Toolbar_Size");
			btn.OnChange = "RTB_SetFontSize";
			if (FontSizeList != null)
			{
				for (int i = 0; i < FontSizeList.Length; i++)
				{
					string size = FontSizeList[i]; 
					btn.Items.Add(size, size);
				}
			}
			btn.ScriptBlock = 
				@"
									function RTB_SetFontSize(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										editor.document.execCommand('fontsize','',value);
									}
				";

			AddToToolbar(btn);
		}
		/// <summary>
		/// Values are block formats for formatblock, labelled by ParagraphNames by index, falling
		/// back to the value itself.
		/// </summary>
		private void CreateParagraphMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("paragraphmenu",true, "formatblock");
			btn.Title = _resources.GetString("Toolbar_Paragraph");
			btn.OnChange = "RTB_SetParagraph";
			if (ParagraphList != null)
			{
				for (int i = 0; i < ParagraphList.Length; i++)
				{
					string p = ParagraphList[i];
					string name;
					if (ParagraphNames != null && i < ParagraphNames.Length)
					{
						name = ParagraphNames[i];
					}
					else
					{
						name = p;
					}
					btn.Items.Add(name, p);				
				}
			}
			// The special value '<body>' resets the block to Normal and then removes inline
			// formatting, instead of applying a block tag.
			btn.ScriptBlock = 
				@"
						function RTB_SetParagraph(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							editor.focus();
							if (value == '<body>')
							{
								editor.document.execCommand('formatBlock','','Normal');
								editor.document.execCommand('removeFormat');
								return;
							}
							editor.document.execCommand('formatblock','',value);
						}
				";

			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the guideline toggle. Its script swaps the button image between its normal and
		/// "_over" forms, then calls the shared RTB_GuideLines.
		/// </summary>
		private void CreateToggleGuidelinesButton()
		{
			ToolbarButton btn = new ToolbarButton("toggleguidelines",true);
			btn.ClientOnClickFunction = "RTB_ToggleGuidelines";
			btn.Title = _resources.GetString("Toolbar_ToggleGuidelines");
			// The button ID replaces a trailing "x5" in the editor name, e.g. "RTB1_x5" becomes
			// "RTB1_toggleguidelines". The image swap assumes a ".gif" suffix: "guide.gif" loses
			// its last 4 characters to become "guide_over.gif", and on the way back its last 9
			// characters to become "guide.gif" again.
			btn.ScriptBlock = 
				@"
				function RTB_ToggleGuidelines(editor,htmlmode)
				{
					var prefix = editor.name.replace(/x5$/g,'toggleguidelines');
					var button = document.getElementById(prefix);
					if (button.tagName.toLowerCase()=='img') {
						var oldSrc = button.src;
					if (!editor.guidelines) {
							if (oldSrc.indexOf('_over.') == -1) { 
								button.src=oldSrc.substring(0, oldSrc.length-4) + '_over.gif';
							}
								button.select=true;
					} else {
							if (oldSrc.indexOf('_over.') != -1) {
								button.src=oldSrc.substring(0, oldSrc.length-9) + '.gif';
							}
								button.select=false;
							}
						}
					RTB_GuideLines(editor,htmlmode);
				}
				";
			AddToToolbar(btn);
		}

		/// <summary>
		/// Each symbol string serves as both label and value and is pasted as HTML at the caret.
		/// </summary>
		private void CreateSymbolMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("symbolmenu",true);
			btn.Title = _resources.GetString("Toolbar_Symbols");
			btn.OnChange = "RTB_InsertSymbol";

			if (Symbols != null)
			{
				for (int i = 0; i < Symbols.Length; i++)
				{
					string symbol = Symbols[i];
					btn.Items.Add(symbol, symbol);
				}
			}

			btn.ScriptBlock = 
				@"
									function RTB_InsertSymbol(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										sel = editor.document.selection.createRange();
										sel.pasteHTML(value);
									}
				";

			AddToToolbar(btn);
		}
		private void CreateEmoticonMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("emoticonmenu",true);
			btn.Title = _resources.GetString("Toolbar_Emoticons");
			btn.OnChange = "RTB_InsertEmoticon";

			// The list is cloned so that adding the image path changes only this copy, not the
			// configured EmoticonList.
			string[] imgList = (string[])EmoticonList.Clone();
			string[] emotiNames = EmoticonNames;
			string emotiPath = EmoticonImagePath;

			// Each file gets the image path in front, e.g. "/emoticons/" + "smile.gif" gives
			// "/emoticons/smile.gif", which becomes the item's value and, with no name, its label.
			for (int i=0; i < imgList.Length; i++){
				imgList[i] = emotiPath + imgList[i];
			}

			if (imgList != null)
			{
				for (int i = 0; i < imgList.Length; i++)
				{
					string img = imgList[i];
					string name;
					if (emotiNames != null && i < emotiNames.Length)
					{
						name = emotiNames[i];
					}
					else
					{
						name = img;
					}
					// The script pastes the value as an img tag's src at the caret.
					btn.Items.Add(name, img);
				}
			}

			btn.ScriptBlock = 
				@"
									function RTB_InsertEmoticon(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										sel = editor.document.selection.createRange();
										sel.pasteHTML('<img src=' + value + ' />');
									}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Items pair a display name with a URL; the script pastes an anchor whose href is the URL
		/// and whose text is the chosen name.
		/// </summary>
		private void CreateHyperlinkMenu()
		{
			string url="";
			ToolbarMenu btn = new ToolbarMenu("hyperlinkmenu",true);
			btn.Title = _resources.GetString("Toolbar_Links");
			btn.OnChange = "RTB_InsertLink";

			if (HyperlinkList != null)
			{
				for (int i = 0; i < HyperlinkList.Length; i++)
				{
					url = HyperlinkList[i];
					string name;
					if (HyperlinkNames != null && i < HyperlinkNames.Length)
					{
						name = HyperlinkNames[i];
					}
					else
					{
						name = url;
					}
					btn.Items.Add(name, url);
				}
			}

			// The name passed to the handler becomes the link text, so a label-less item shows its
			// own URL.
			btn.ScriptBlock =
				@"
									function RTB_InsertLink(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										sel = editor.document.selection.createRange();
										sel.pasteHTML('<a href=' + value + '>' + name + '</a>');
									}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Items carry raw HTML fragments that are pasted at the caret as they stand; the label
		/// defaults to the fragment itself.
		/// </summary>
		private void CreateInsertMenu()
		{
			string insertHTML="";
			ToolbarMenu btn = new ToolbarMenu("insertmenu",true);
			btn.Title = _resources.GetString("Toolbar_Insert");
			btn.OnChange = "RTB_InsertMenu"; 

			if (InsertList != null)
			{
			for (int i = 0; i < InsertList.Length; i++)
			{
					insertHTML = InsertList[i];
					string name;
					if (InsertNames != null && i < InsertNames.Length)
					{
						name = InsertNames[i];
					}
					else
					{
						name = insertHTML;
					}
					btn.Items.Add(name, insertHTML);
				}
			}

			btn.ScriptBlock = 
				@"
									function RTB_InsertMenu(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										sel = editor.document.selection.createRange();
										sel.pasteHTML(value);
									}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// The script strips formatting, resets to a Normal block, then wraps the selection's HTML
		/// in a font element whose class is the chosen value. An empty value does nothing.
		/// </summary>
		private void CreateStyleMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("stylemenu",true);
			btn.Title = _resources.GetString("Toolbar_Style");
			btn.OnChange = "RTB_SetStyle";

			if (StyleList != null)
			{
				for (int i = 0; i < StyleList.Length; i++)
				{
					string css = StyleList[i]; 
					string name;
					if (StyleNames != null && i < StyleNames.Length)
					{
						name = StyleNames[i];
					}
					else
					{
						name = css;
					}
					btn.Items.Add(name, css);
				}
			}
			btn.ScriptBlock = 
				@"
						function RTB_SetStyle(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							if (value != '')
							{
								editor.focus();
								editor.document.execCommand('removeFormat');
								editor.document.execCommand('formatBlock','','Normal');
								sel = editor.document.selection.createRange();
								html = '<font class=\'' + value + '\'>' + sel.htmlText + '</font>';
								sel.pasteHTML(html);
							}
						}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Each item's value is ImageMenuPath plus the file name, and the chosen value is inserted
		/// with InsertImage. An empty value is ignored even in htmlmode.
		/// </summary>
		private void CreateImageMenu()
		{
			ToolbarMenu btn = new ToolbarMenu("insertimagemenu",true);
			btn.Title = _resources.GetString("Toolbar_Image");
			btn.OnChange = "RTB_ImageMenu";
			if (ImageList != null)
			{
				for (int i = 0; i < ImageList.Length; i++)
				{
					string img = ImageList[i];
					string name;
					if (ImageNames != null && i < ImageNames.Length)
					{
						name = ImageNames[i];
					}
					else
					{
						name = img;
					}
					// The image path goes only into the value; the label stays the bare file name
					// when no name is given.
					btn.Items.Add(name, ImageMenuPath + img);
				}
			}

			btn.ScriptBlock = 
				@"
						function RTB_ImageMenu(editor,htmlmode,name,value)
						{
							if (value != '')
							{
								if (htmlmode) return;
								editor.focus();
								editor.document.execCommand('InsertImage','',value);
							}
						}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the text-colour button, which is always enabled. It uses an external picker page
		/// when ColorPickerPath is set, and the built-in colour dialog otherwise.
		/// </summary>
		private void CreateFontForeColorPicker()
		{
			ToolbarButton btn = new ToolbarButton ("fontforecolorpicker",true);
			btn.Enabled = true;
			btn.Title = _resources.GetString("Toolbar_TextColor");
			btn.ClientOnClickFunction = "button_out(this,'fontforecolorpicker');RTB_ForeColorPicker";
			// The external page opens modally and receives the editor name and the command
			// "forecolor" in its query string, so that page performs the change.
			if (ColorPickerPath.Length > 0)
			{
				btn.ScriptBlock =
					@"
					function RTB_ForeColorPicker(editor,htmlmode)
					{
						if (htmlmode) return;
						showModalDialog('"+ColorPickerPath+@"?editor=' + editor.name + '&command=forecolor',window,'dialogHeight=450px;dialogWidth=220px;status=no');
					}
					";
			}
			else
			{
				// The selection is saved before the dialog opens and reselected in the callback,
				// because the dialog takes focus. Colour is applied only when RTB_currentColor
				// returns a value.
				string script =
					@"
					var RTB_rngMaster;

					function RTB_ShowForeColorDialog(editor) {
						var globalDoc = editor.document;
  						RTB_rngMaster = globalDoc.selection.createRange();

						RTB_showDialog(editor, RTB_colorDialog, RTB_ForeColorDialogCallback);
					}
					function RTB_ForeColorDialogCallback(editor) {
						RTB_rngMaster.select();

						if(RTB_currentColor()!=null) {
							editor.document.execCommand('ForeColor',false, RTB_currentColor());
						}
					}
					function RTB_ForeColorPicker(editor,htmlmode)
					{
						if (!htmlmode)
						{
							editor.focus();
							RTB_ShowForeColorDialog(editor);
						}
						else
						{
							alert('{TOOLBARERRORTEXT}');
						}
					}
					";
				script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
				script = script.Replace("{RTBID}",ClientID);
				btn.ScriptBlock = script;
			}
			AddToToolbar(btn);
		}
		/// <summary>
		/// The same two modes as the text-colour picker, with the command "backcolor" and its own
		/// dialog callback.
		/// </summary>
		private void CreateFontBackColorPicker()
		{
			ToolbarButton btn = new ToolbarButton("fontbackcolorpicker",true);
			btn.Enabled = true;
			btn.Title = _resources.GetString("Toolbar_TextHighlight");
			btn.ClientOnClickFunction = "button_out(this,'fontbackcolorpicker');RTB_BackColorPicker";
			// The external page receives "backcolor" as its command.
			if (ColorPickerPath.Length > 0)
			{
				btn.ScriptBlock =
					@"
					function RTB_BackColorPicker(editor,htmlmode)
					{
						if (htmlmode) return;
						showModalDialog('"+ColorPickerPath+@"?editor=' + editor.name + '&command=backcolor',window,'dialogHeight=450px;dialogWidth=220px;status=no');
					}";
			}
			else
			{
				string script =
					@"
					var RTB_rngMaster;

					function RTB_ShowBackColorDialog(editor) {
						var globalDoc = editor.document;
  						RTB_rngMaster = globalDoc.selection.createRange();

						RTB_showDialog(editor, RTB_colorDialog, RTB_BackColorDialogCallback);
					}
					function RTB_BackColorDialogCallback(editor) {
						RTB_rngMaster.select();

						if(RTB_currentColor()!=null) {
							editor.document.execCommand('BackColor',false, RTB_currentColor());
						}
					}
					function RTB_BackColorPicker(editor,htmlmode)
					{
						if (!htmlmode)
						{
							editor.focus();
							RTB_ShowBackColorDialog(editor);
						}
						else
						{
							alert('{TOOLBARERRORTEXT}');
						}
					}
					";
				script = script.Replace("{TOOLBARERRORTEXT}",ToolbarErrorText);
				script = script.Replace("{RTBID}",ClientID);
				btn.ScriptBlock = script;
			}
			AddToToolbar(btn);
		}
		/// <summary>
		/// Removes inline formatting first, then resets the block to Normal.
		/// </summary>
		private void CreateRemoveFormattingButton()
		{
			ToolbarButton btn = new ToolbarButton("removeformatting",true);
			btn.ClientOnClickFunction = "RTB_RemoveFormatting";
			btn.Title = _resources.GetString("Toolbar_RemoveFormatting");
			btn.ScriptBlock =
				@"
				function RTB_RemoveFormatting(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					editor.document.execCommand('removeFormat');
					editor.document.execCommand('formatBlock','','Normal');
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Strips inline formatting before unlinking, so the selection also loses its other
		/// formatting.
		/// </summary>
		private void CreateRemoveLinkButton()
		{
			ToolbarButton btn = new ToolbarButton("removelink",true);
			btn.ClientOnClickFunction = "RTB_RemoveLink";
			btn.Title = _resources.GetString("Toolbar_RemoveLink");
			btn.ScriptBlock =
				@"
				function RTB_RemoveLink(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					editor.document.execCommand('removeFormat');
					editor.document.execCommand('unlink');
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Unlike most tools, this one passes htmlmode straight through to RTB_Format instead of
		/// checking it here.
		/// </summary>
		private void CreateSelectAllButton()
		{
			ToolbarButton btn = new ToolbarButton("selectall",true);
			btn.ClientOnClickFunction = "RTB_SelectAll";
			btn.Title = _resources.GetString("Toolbar_SelectAll");
			btn.ScriptBlock =
				@"
				function RTB_SelectAll(editor,htmlmode)
				{
					RTB_Format(editor,htmlmode,'SelectAll');
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the absolute-position toggle. Its script switches the selected object between
		/// absolute positioning and normal flow.
		/// </summary>
		private void CreateAbsolutelyPositionButton()
		{
			ToolbarButton btn = new ToolbarButton("absolutelyposition",true);
			btn.ClientOnClickFunction = "RTB_AbsolutelyPosition";
			btn.Title = _resources.GetString("Toolbar_AbsolutePosition");
			// Turning positioning on enables 2D-Position and sets position to absolute. Turning it
			// off disables 2D-Position and removes left, top and position so the object returns to
			// normal flow.
			btn.ScriptBlock =
				@"
				function RTB_AbsolutelyPosition(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					
					objReference=RTB_GetRangeReference(editor);

					if (objReference.style.position != 'absolute')
					{
						editor.document.execCommand('2D-Position', true, true);
						objReference.style.position='absolute';
					}
					else
					{
						editor.document.execCommand('2D-Position', false, true);
						objReference.style.removeAttribute('left');
						objReference.style.removeAttribute('top');
						objReference.style.removeAttribute('position');
					}
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Calls the shared RTB_BringOrder with +1; the send-backwards button uses −1.
		/// </summary>
		private void CreateBringForwardsButton()
		{
			ToolbarButton btn = new ToolbarButton("bringforwards",true);
			btn.ClientOnClickFunction = "RTB_BringForwards";
			btn.Title = _resources.GetString("Toolbar_BringForwards");
			btn.ScriptBlock =
				@"
				function RTB_BringForwards(editor,htmlmode)
				{
					RTB_BringOrder(editor,htmlmode, 1)
				}
				";
			AddToToolbar(btn);
		}
		private void CreateMoveBackwardsButton()
		{
			ToolbarButton btn = new ToolbarButton("movebackwards",true);
			btn.ClientOnClickFunction = "RTB_MoveBackwards";
			btn.Title = _resources.GetString("Toolbar_SendBackwards");
			btn.ScriptBlock =
				@"
				function RTB_MoveBackwards(editor,htmlmode)
				{
					RTB_BringOrder(editor,htmlmode, -1)
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the merge-cells tool, which joins the cell at the caret with its right neighbour in
		/// a clone of the table.
		/// </summary>
		private void CreateMergeCellsButton()
		{
			ToolbarButton btn = new ToolbarButton("mergecells",true);
			btn.ClientOnClickFunction = "RTB_MergeCells";
			btn.Title = _resources.GetString("Toolbar_MergeCells");
			// The neighbour's HTML is appended, the spans are added together (e.g. 1 + 2 = 3) and
			// the neighbour is deleted. In the last cell, nothing merges, but the table is still
			// swapped and the caret moved. RTB_GuideLines is then called twice in a row.
			btn.ScriptBlock =
				@"
				function RTB_MergeCells(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();

					objReference=RTB_GetRangeReference(editor);
					objReference=RTB_CheckTag(objReference,'^(TD)');

					switch(objReference.tagName)
					{
						case 'TD':
							var parentRow=objReference.parentElement;
						var rowIndex = parentRow.rowIndex;
						var cellIndex=objReference.cellIndex;
						var parentTable=objReference.parentElement.parentElement.parentElement;
						var newTable=parentTable.cloneNode(true);

						parentRow=newTable.rows(rowIndex);
						objReference=parentRow.cells(cellIndex);
				
						objReference.id='ura';
						if (cellIndex < parentRow.cells.length-1) { 
							var currColSpan = objReference.colSpan ; 
							var nextCellColSpan = parentRow.cells(cellIndex+1).colSpan; 

							var mergeCell = parentRow.cells(cellIndex+1); 

							objReference.innerHTML = objReference.innerHTML + mergeCell.innerHTML; 
							objReference.colSpan = currColSpan+nextCellColSpan;
							parentRow.deleteCell(cellIndex + 1); 					

						} 

						parentTable.outerHTML=newTable.outerHTML;
						var r = editor.document.body.createTextRange();
						var item=editor.document.getElementById('ura');
						item.id='';
						r.moveToElementText(item);
						r.moveStart('character',r.text.length);
						r.select();

						break;

						default :
									return;
					}
					RTB_GuideLines(editor,htmlmode);
					RTB_GuideLines(editor,htmlmode);
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the split-cell tool. A cell spanning several columns gives up one column to a new
		/// cell. Otherwise a column is added, and the matching cell in every other row is widened
		/// to cover it.
		/// </summary>
		private void CreateSplitCellButton()
		{
			ToolbarButton btn = new ToolbarButton("splitcell",true);
			btn.ClientOnClickFunction = "RTB_SplitCell";
			btn.Title = _resources.GetString("Toolbar_SplitCell");
			// With colSpan > 1, the live cell shrinks by one and a cell is inserted after it.
			// Otherwise, sumColSpan is the caret cell's end column. Example: spans [1,1,1] at
			// index 1 give 2. In each other row, the cell whose range reaches that column gets one
			// more span. Example: row [2,1] has its first cell cover columns 1–2, so it becomes 3.
			btn.ScriptBlock =
				@"
				function RTB_SplitCell(editor,htmlmode)
				{
		if (htmlmode) return;
		editor.focus();

		objReference=RTB_GetRangeReference(editor);
		objReference=RTB_CheckTag(objReference,'^(TD)');

		switch(objReference.tagName)
		 {
			case 'TD':
						var parentRow=objReference.parentElement;
			var rowIndex = parentRow.rowIndex;
			var cellIndex=objReference.cellIndex;
			var parentTable=objReference.parentElement.parentElement.parentElement;
			var currColSpan = objReference.colSpan ; 
			var newTable=parentTable.cloneNode(true);

			if (currColSpan > 1) {
				objReference.colSpan = currColSpan - 1;
				parentRow.insertCell(cellIndex + 1);
			}
			else {
				var sumColSpan=0;
				for (var i=0; i<parentRow.cells.length&&i<=cellIndex; i++) {
					var cell=parentRow.cells(i);
					sumColSpan += cell.colSpan;
				}

				parentRow=newTable.rows(rowIndex);
				objReference=parentRow.cells(cellIndex);
				objReference.id='ura';

				for (var i=0; i< parentTable.rows.length;i++) {
					var currentRow = newTable.rows(i);

					if (i == rowIndex) {
						currentRow.insertCell(cellIndex + 1);
					} 
					else {
						var sColl=0;
						var sCollNew=0;
						for (j=0; j<currentRow.cells.length; j++) {
							var cell=currentRow.cells(j);
							sCollNew += cell.colSpan;
							if ((sumColSpan<=sCollNew)&&(sumColSpan>sColl)) {
								currentCell=cell;
								break;
							}
								
							sColl=sCollNew;
						}
						currentCell.colSpan = currentCell.colSpan + 1;
					}
				}
		
				parentTable.outerHTML=newTable.outerHTML;
				var r = editor.document.body.createTextRange();
				var item=editor.document.getElementById('ura');
				item.id='';
				r.moveToElementText(item);
				r.moveStart('character',r.text.length);
				r.select();
			}

			break;

			default :
						return;
		}

	}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Removes Word markup from the whole editor document through the shared
		/// RTB_RemoveMSWordMarkup helper.
		/// </summary>
		private void CreateCleanMSWordButton()
		{
			ToolbarButton btn = new ToolbarButton("cleanmsword",true);
			btn.ClientOnClickFunction = "RTB_CleanMSWord";
			btn.Title = _resources.GetString("Toolbar_MSWordClean");
			btn.ScriptBlock =
				@"
				function RTB_CleanMSWord(editor,htmlmode)
				{
		if (htmlmode) return;
		editor.focus();

		RTB_RemoveMSWordMarkup(editor.document);
				}
				";
			AddToToolbar(btn);
		}
		/// <summary>
		/// Adds the Paste-from-Word tool. Its script pastes into a hidden frame first, strips Word
		/// markup there, then inserts the cleaned HTML into the editor.
		/// </summary>
		private void CreatePasteMSWordButton()
		{
			ToolbarButton btn = new ToolbarButton("pastemsword",true);
			btn.ClientOnClickFunction = "RTB_PasteMSWord";
			btn.Title = _resources.GetString("Toolbar_MSWordPaste");
			// The frame ID swaps a trailing "_x5" for "_PasteBucket". The editor range is captured
			// before focus moves to the frame. The frame's document is cleared, then receives the
			// paste and the cleanup. Its body HTML then replaces the saved range. If the frame
			// element has no contentWindow, the script falls back to evaluating the ID as a global
			// name.
			string script =
				@"
				function RTB_PasteMSWord(editor,htmlmode)
				{
					editor.focus();
					var id = editor.name.replace(/_x5$/g,'_PasteBucket');
					var pasteBucket = document.getElementById(id);
					var rngEditor=editor.document.selection.createRange();
					var hasContentWindow = (typeof(pasteBucket.contentWindow)!='undefined');
					var range;
					if (hasContentWindow) {
						pasteBucket.contentWindow.document.designMode = 'On';
						pasteBucket.contentWindow.document.open();
						pasteBucket.contentWindow.document.write('');
						pasteBucket.contentWindow.document.close();
						range=pasteBucket.contentWindow.document.body.createTextRange();
					} else {
						(eval(id)).document.designMode = 'On';
						(eval(id)).document.open();
						(eval(id)).document.write('');
						(eval(id)).document.close();
						range=(eval(id)).document.body.createTextRange();
					}
					range.moveStart('textedit', range.text.length);
					range.collapse();
					range.select();
					if (hasContentWindow) {
						pasteBucket.contentWindow.document.execCommand('Paste', '', null);
						RTB_RemoveMSWordMarkup(pasteBucket.contentWindow.document);
						rngEditor.pasteHTML(pasteBucket.contentWindow.document.body.innerHTML);
					} else {
						(eval(id)).document.execCommand('Paste', '', null);
						RTB_RemoveMSWordMarkup((eval(id)).document);
						rngEditor.pasteHTML((eval(id)).document.body.innerHTML);
					}
					editor.focus();
				}
				";
			btn.ScriptBlock = script;
			AddToToolbar(btn);
		}
		
		#endregion
	}
}
