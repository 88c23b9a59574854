/*
 * Registers every toolbar command of the editor as a button, menu or separator keyed by its
 * lowercase name, then turns a layout string of colon-separated rows and comma-separated names
 * into rendered rows of controls. It also collects the client script each enabled command relies
 * on. Build must run first: it fills the shared name table and the ordered element list that
 * CreateControls, GetScript and the indexer all read. Each Create method builds one element, fills
 * menu items from the configured lists, replaces placeholder tokens in its script block with
 * configured values, and registers it; the first element registered under a name wins.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RichTextBoxControl.Common
{
	/// <summary>
	/// all toolbar logic
	/// </summary>
	internal class NSToolbar : AbstractToolbar, IToolbar
	{
		/// <summary>
		/// View state of the owning control; the image button reads UploadImageUrl and
		/// ImageUploadPath from it and stores a discovered upload page back into it, so later
		/// requests take the cached value instead of checking the disk again.
		/// </summary>
		private StateBag viewState;
		/// <summary>
		/// Client ID handed to Build; scripts that contain the RTBID token get it replaced with
		/// this value so that element ids refer to this editor instance.
		/// </summary>
		private string _clientID;
		private AssemblyResourceManager _resources;
		/// <summary>
		/// Every registered element keyed by name. The Hashtable returns null for a missing key and
		/// compares keys case-sensitively, so lookups must use the lowercase names the builders
		/// register.
		/// </summary>
		private Hashtable all					= new Hashtable();
		/// <summary>
		/// Elements in layout order, filled once by Build. GetScript reads only this list, so an
		/// element that is not in the layout when Build runs contributes no per-button script
		/// there.
		/// </summary>
		private ArrayList toolbarElements		= new ArrayList();
		/// <summary>
		/// Image file extension passed to every element's GetControl when rendering.
		/// </summary>
		private string imageType				= "gif";
		/// <summary>
		/// Both layout delimiters, used when the layout only has to be searched for a name rather
		/// than split into rows.
		/// </summary>
		private char[] toolbarSeparators		= new char[] {',',':'};
		/// <summary>
		/// File name looked for under the application root when no upload URL is configured
		/// anywhere else.
		/// </summary>
		private string _imageUploadPage			= "imageUpload.aspx";
		/// <summary>
		/// Paragraph values that the paragraph menu leaves out; menu values are lowercased before
		/// being compared with these entries.
		/// </summary>
		private string[] _ignoreParagraph		= new string[] {"<dir>","<menu>"};

		/// <summary>
		/// Clears the configurable lists, so menus built later have no items unless the caller
		/// assigns the lists after construction and before Build; every menu builder treats a null
		/// list as empty.
		/// </summary>
		public NSToolbar( StateBag vs, AssemblyResourceManager resources )
		{
			viewState = vs;
			_resources = resources;

			// init toolbar elements to null
			FontForeColors				= null;
			FontForeColorNames			= null;
			FontSizeList				= null;
			FontList					= null;
			ImageList					= null;
			ImageMenuPath				= null;
			ImageNames					= null;
			InsertNames					= null;
			InsertList					= null;
			HyperlinkList				= null;
			HyperlinkNames				= null;
			HyperlinkList				= null;
			HyperlinkNames				= null;
			ParagraphList				= null;
			ParagraphNames				= null;
			StyleList					= null;
			StyleNames					= null;
		}


		/// <summary>
		/// indexed getter for toolbar items
		/// </summary>
		public ToolbarElement this[ string key ]
		{
			get
			{
				// Returns null for an unknown or differently cased name. GetScript dereferences
				// built-in names through this indexer, which is why it can only run after Build
				// has registered them.
				return (ToolbarElement) all[ key ];
			}
		}

		/// <summary>
		/// enable a toolbar element
		/// </summary>
		public void EnableItem(string name)
		{
			// An unknown name is ignored rather than reported, and the lookup is case-sensitive,
			// so 'Bold' changes nothing while 'bold' finds the built-in bold button.
			ToolbarElement te = Get(name);
			if( te != null )
			{
				te.Enabled = true;
			}
		}

		/// <summary>
		/// disable a toolbar element
		/// </summary>
		public void DisableItem(string name)
		{
			// Same lookup as EnableItem. A disabled element is skipped both by CreateControls when
			// rendering and by GetScript when collecting script.
			ToolbarElement te = Get(name);

			if( te != null )
			{
				te.Enabled = false;
			}
		}

		/// <summary>
		/// add a button to the toolbar
		/// </summary>
		public void Add( string name, string title, string onclick )
		{
			// Registration goes through AddToToolbar, so if the name is already taken, including
			// by a built-in element once Build has run, the existing element stays and this button
			// is dropped.
			ToolbarButton tbb	= new ToolbarButton(name);
			tbb.Title				= title;
			tbb.ClientOnClickFunction = onclick;
			this.AddToToolbar(tbb);
		}

		/// <summary>
		/// add a button to the toolbar
		/// </summary>
		public void Add( string name, string title, string url, string target )
		{
			// A link button: HRef and Target are set instead of a click function, the same way the
			// help button is built.
			ToolbarButton tbb	= new ToolbarButton(name);
			tbb.Title				= title;
			tbb.HRef				= url;
			tbb.Target				= target;
			this.AddToToolbar(tbb);
		}
    
		/// <summary>
		/// adds a button to the toolbar
		/// </summary>
		public void Add(ToolbarButton button)
		{
			// Adding before Build lets a custom element take a built-in name, because Build's own
			// registration of that name is then skipped by the first-wins rule.
			this.AddToToolbar(button);
		}

		/// <summary>
		/// add a menu to the toolbar
		/// </summary>
		public void Add(ToolbarMenu menu)
		{
			this.AddToToolbar(menu);
		}

		/// <summary>
		/// field getter for clientID
		/// </summary>
		private string ClientID
		{
			get
			{
				return _clientID;
			}
		}

		/// <summary>
		/// return a toolbar element from the toolbar hashtable
		/// </summary>
		private ToolbarElement Get( string name )
		{
			// Same lookup as the indexer, returning null for a name that was never registered.
			return (ToolbarElement) all[name];
		}


		/// <summary>
		/// add a button instance to the toolbar
		/// </summary>
		private void AddToToolbar( ToolbarElement element )
		{
			// basic checks
			if( element == null )
			{
				// A null element is dropped without any error.
				return;
			}

			// only add if not already there
			if( all[element.Name] == null )
			{
				// First registration wins: a later element with the same name is ignored rather
				// than replacing the first, which also keeps Hashtable.Add from throwing on the
				// repeated key.
				all.Add( element.Name, element );
			}
		}


		/// <summary>
		/// builds the toolbar
		/// </summary>
		public void Build(string clientID)
		{
			// The client ID has to be stored before the Create calls, because the hyperlink,
			// colour picker and table editor builders substitute it into their scripts.
			_clientID = clientID;
			// build all buttons
			CreateBulletsButton();
			// The order of these calls does not decide where buttons appear, which comes from
			// Layout below; it only matters when two builders register the same name, in which
			// case the earlier call wins.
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
			CreateMediaButton();
			CreateFlashButton();

			// build arraylist, starting with valid toolbar buttons
			string[] lines 	= Layout.Split( new char[] {':'});
			// Rows are separated by ':' and names within a row by ','. Each name is looked up
			// exactly as written, with no trimming or lowercasing: 'bold,italic:cut' yields bold,
			// italic and cut, while 'bold, italic' loses italic because ' italic' matches nothing.
			foreach( string line in lines )
			{
				string[] cols	= line.Split( new char[] {','} );
				foreach( string name in cols )
				{
					// check to see if we need to show this button
					ToolbarElement te	= (ToolbarElement)all[name];

					if( te != null )
					{
						// A name listed twice in the layout is added twice here; GetScript then
						// keeps its script once.
						toolbarElements.Add( te );
					}
				}
			}
		}

		/// <summary>
		/// checks whether a command is in the layout
		/// </summary>
		public bool CommandIsInLayout(string name)
		{
			bool found = false;

			// Splits on both delimiters so row boundaries don't matter. The argument is lowercased
			// but the layout entries are not, so only lowercase layout entries can match: with
			// Layout 'bold:Italic', CommandIsInLayout('BOLD') is true and
			// CommandIsInLayout('italic') is false.
			string[] layout 	= Layout.Split( toolbarSeparators );
			foreach( string command in layout )
			{
				if( command == name.ToLower() )
				{
					// The scan keeps going after a match; the result only depends on whether any
					// entry matched.
					found		= true;
				}
			}

			return found;
		}

		/// <summary>
		/// modify the names of toolbar buttons
		/// </summary>
		public void SetTitle( string key, string title )
		{
			// Lowercases the key before the lookup, unlike EnableItem and DisableItem, so
			// SetTitle('Bold', ...) still finds the bold button; an unknown key changes nothing.
			ToolbarElement element	= (ToolbarElement)all[key.ToLower()];
			if( element != null )
			{
				element.Title			= title;
			}
		}

		/// <summary>
		/// build controls 
		/// </summary>
		public Control CreateControls(string documentID)
		{
			// A disabled toolbar still returns a Table, so the caller can always add the result to
			// its control tree; in that case Layout is not touched either.
			Table main	= new Table();

			// NOTE: we return an empty table if disabled
			if( !Enabled )
			{
				return main;
			}

			// basic table stuff
			main.Width			= Unit.Parse("100%");
			main.CellPadding	= 0;
			main.CellSpacing	= 0;

			// border
			main.Style.Add("border-style",			"1");
			main.Style.Add("border-color",			BorderColor.Name);
			main.Style.Add("border-width",			BorderWidth.Value.ToString());
			main.Style.Add("border-style",			BorderStyle.ToString());


			// top most table row
			TableRow maintr		= new TableRow();
			// All rows are nested inside this one cell as separate tables, so the alignment and
			// background colour set here apply to the whole toolbar.
			TableCell maintc	= new TableCell();
			// spacing
			maintc.HorizontalAlign		= HorizontalAlign;
			maintc.BackColor			= BackColor;
			main.Controls.Add( maintr );
			maintr.Controls.Add( maintc );


			// append default methods if not in layout
			string layout		= "";
			// Collects elements whose Default flag is false and whose name is not yet in the
			// layout, so they can be shown without the caller editing the layout; their order
			// follows Hashtable enumeration, not registration order.
			foreach( string key in all.Keys )
			{
				ToolbarElement te = (ToolbarElement) all[key];
		
				if( te != null && !te.Default && !this.CommandIsInLayout(key))
				{
					// Names are lowercased and each gets a trailing comma, so after prepending
					// they join the first layout row. Example: Layout 'bold,italic:cut' plus such
					// an element 'x' becomes 'x,bold,italic:cut'.
					layout		+= te.Name.ToLower() + ",";
				}
			}
			// make sure new buttons appear in editor
			Layout	= layout + Layout;


			// process each line
			string[] lines 	= Layout.Split( new char[] {':'} );
			// Because Layout itself was reassigned above, a second call finds the prepended names
			// already in the layout and does not add them again. Build's element list was filled
			// before this step, so prepended names render but do not appear in it.
			for( int i = 0; i < lines.Length; i++ )
			{
				// a new table for each line of buttons to support 
				// spacing attribute
				Table cells			= new Table();
				// Each row is its own table, which is how the Spacing padding is applied per row
				// of buttons.
				cells.CellPadding	= Spacing;
				cells.CellSpacing	= 0;

				// a tr to hold the buttons
				TableRow tableTR	= new TableRow();

				string[] cols	= lines[i].Split( new char[] {','} );
				// done starts true and becomes false only if the row has an enabled element other
				// than the separator; a row holding only separators, disabled names or unknown
				// names renders nothing but still adds an empty table.
				bool done		= true;
				for( int j = 0; j < cols.Length; j++ )
				{
					// get element
					string name				= cols[j];
					ToolbarElement test		= (ToolbarElement)all[name];

					// if valid, we need to render
					if( test != null && test.Enabled && !(test.Name.ToLower() == "separator"))
					{
						done = false;
					}
				}

				// render buttons if any are not separators
				if(!done)
				{
					// build controls
					for( int j = 0; j < cols.Length; j++ )
					{
						// get element
						string name				= cols[j];
						// Second pass renders every enabled element in layout order, separators
						// included, one per cell; unknown names are skipped here just as in Build.
						ToolbarElement test		= (ToolbarElement)all[name];

						// if valid, we need to render
						if( test != null && test.Enabled )
						{
							// render
							Control item = test.GetControl( 
                                ButtonType,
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

							// add to a new table cell
							TableCell td			= new TableCell();
							// Each rendered control gets its own cell, and all cells of a layout
							// row share the single TableRow of that row's table.
							td.Controls.Add( item );
							tableTR.Controls.Add( td );
						}
					}
				}

				// add cells
				cells.Controls.Add( tableTR );
				// The row table is added even when nothing in it was rendered.
				maintc.Controls.Add( cells );
			}

			return main;
		}

		/// <summary>
		/// creates runtime JS altering the baseline functions
		/// </summary>
		public Hashtable GetScript()
		{
			// Keys become script names; a button listed twice in the layout gives its script once.
			Hashtable runtimeScript		= new Hashtable();

			// always add defaults
			runtimeScript.Add( "RTB_InsertObject", RichTextBoxScript.GetScriptMozilla_InsertObject() );
			runtimeScript.Add( "RTB_mozillaFindParentTag", RichTextBoxScript.GetScriptMozilla_FindParentTag() );

			// script reference
			ToolbarElement te;

			// always add enabled buttons
			foreach( object tbe in toolbarElements )
			{
				te = (ToolbarElement) tbe;
				// Only elements in Build's layout list qualify, and only when enabled, with a
				// non-empty script block and Default set; the key is 'RTB_' plus the element name,
				// e.g. 'RTB_bold'.
				if(te != null && te.Enabled && te.ScriptBlock.Length > 0 && te.Default)
				{
					runtimeScript[ "RTB_" + te.Name ] = te.ScriptBlock;
				}
			}

			// look for tables, only add if something needs it
			te			= this["inserttable"];
			// The helper checks below test Enabled only, not whether the command is in the layout.
			// The table helper is added once if any of these three commands is enabled; the
			// inserttable script calls a client RTB_InsertTable function.
			if( te.Enabled || this["insertcolumn"].Enabled || this["insertrow"].Enabled )
			{
				runtimeScript.Add( "RTB_InsertTable", RichTextBoxScript.InsertTable() );
			}

			// determine if range functions are needed
			te			= this["absolutelyposition"];
			// One range helper is shared by the positioning command and all table-editing
			// commands; a single enabled command among them is enough for it to be added.
			if( te.Enabled || this["mergecells"].Enabled ||
				this["splitcell"].Enabled || 
				this["inserttable"].Enabled ||
				this["insertcolumn"].Enabled ||
				this["insertrow"].Enabled ||
				this["deleterow"].Enabled || 
				this["deletecolumn"].Enabled
				)
			{
				runtimeScript.Add( "RTB_GetRangeReference", RichTextBoxScript.GetRangeReference() );
			}

			// determine if bringorder functions are needed
			te			= this["bringforwards"];
			// The z-order helper is shared by the two stacking commands and added once if either
			// is enabled.
			if( te.Enabled || this["movebackwards"].Enabled )
			{
				runtimeScript.Add( "RTB_GetBringOrder", RichTextBoxScript.GetBringOrder() );
			}

			// determine if lines functions are needed
			te			= this["toggleguidelines"];
			// The toggleguidelines script calls RTB_GuideLines directly; enabling mergecells also
			// brings this helper in.
			if( te.Enabled || this["mergecells"].Enabled )
			{
				runtimeScript.Add( "RTB_GuideLines", RichTextBoxScript.GetGuidelines() );
			}

			// if cleanmsword enabled
			te			= this["cleanmsword"];
			// The cleanmsword script calls RTB_RemoveMSWordMarkup, so the helper is added exactly
			// when that command is enabled.
			if( te.Enabled )
			{
				runtimeScript.Add( "RTB_RemoveMSWordMarkup", RichTextBoxScript.GetRemoveMSWordMarkup() );
			}

			return runtimeScript;
		}

		#region flash button
		/// <summary>
		/// insert flash creates a span containing the embed tag
		/// to insert the flash into the editor.
		/// </summary>
		private void CreateFlashButton()
		{
			// The script defines a dialog opener, its callback and the click handler; the click
			// handler refuses to work in HTML mode and alerts ToolbarErrorText instead.
			ToolbarButton button	= new ToolbarButton( "insertflash", true );
			button.ClientOnClickFunction = "RTB_InsertFlash";
			button.Title			  = _resources.GetString("Toolbar_InsertFlash");
    
			// When the selection is a single OBJECT element, its width, height and source prefill
			// the dialog. The callback builds an embed tag inside a new span, falling back to 10
			// for a width or height parseFloat cannot read: 'abc' gives NaN and so 10, while
			// '200px' gives 200.
			string script = 
@"
				var RTB_rngObjMaster;
				function RTB_ShowFlashDialog(editor) {
					RTB_object = null;
  					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
						RTB_df = range.cloneContents();
						if (RTB_df.childNodes.length==1) {
							RTB_object=RTB_df.childNodes[0];
							if (RTB_object.nodeType != 3) {
								if (RTB_object.tagName.toUpperCase()=='OBJECT') {
									document.getElementById('RTB_FlashWidth').value=RTB_object.getAttribute('width');
									document.getElementById('RTB_FlashHeight').value=RTB_object.getAttribute('height');
									document.getElementById('RTB_txtFlashLocation').value=RTB_ChangeUrl(RTB_object.getAttribute('src'));
								}
							}
  						}
					}
					RTB_showDialog(editor, document.getElementById('RTB_FlashDialog'), RTB_FlashDialogCallback);
					document.all('RTB_txtFlashLocation').focus();
				}
				function RTB_FlashDialogCallback(editor) {
					var url=document.getElementById('RTB_txtFlashLocation').value;
					var classID='{0}';
					if(url.length>0) {
						var string='';
						RTB_object = editor.contentWindow.document.createElement('span');
						var width = parseFloat(document.getElementById('RTB_FlashWidth').value);
						var height = parseFloat(document.getElementById('RTB_FlashHeight').value);
						if(isNaN(width)) {
							width = 10;			
						}
						if(isNaN(height)) {
							height = 10;			
						}
						string += '<embed src=\'' + url + '\' type=\'' + classID + '\' pluginspage=\'{1}\' bgcolor=#000000 align=baseline';
						string += ' width=' + width + ' height=' + height + '>';
						RTB_object.innerHTML=string;
						RTB_insertObject(editor,RTB_object);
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
						alert('TOOLBARERRORTEXT');
					}
				}
				";

			// Placeholders are swapped with string.Replace rather than String.Format, because the
			// script's own braces would break format parsing; '{0}' becomes the embed type and
			// '{1}' the plugin page.
			script					  = script.Replace("{0}", FlashFile.TYPE);
			script					  = script.Replace("{1}", FlashFile.pluginspage);
			// The error text is inserted inside single quotes in the script, as in every other
			// builder that uses this token.
			script					  = script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
			button.ScriptBlock		  = script;
      
			this.AddToToolbar(button);
		}
		#endregion

		#region media button
		private void CreateMediaButton()
		{
			// Same dialog flow as insertflash, with its own element ids and WMFile's type and
			// plugin page substituted into the embed tag.
			ToolbarButton button			 = new ToolbarButton("insertmedia",true);
			button.ClientOnClickFunction	 = "RTB_InsertMedia";
			button.Title					 = _resources.GetString("Toolbar_InsertMedia");

			string script					= 
@"
				var RTB_rngObjMaster;
				function RTB_ShowMediaDialog(editor) {
					RTB_object = null;
  					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
						RTB_df = range.cloneContents();
						if (RTB_df.childNodes.length==1) {
							RTB_object=RTB_df.childNodes[0];
							if (RTB_object.nodeType != 3) {
								if (RTB_object.tagName.toUpperCase()=='OBJECT') {
									document.getElementById('RTB_MediaWidth').value=RTB_object.getAttribute('width');
									document.getElementById('RTB_MediaHeight').value=RTB_object.getAttribute('height');
									document.getElementById('RTB_txtMediaLocation').value=RTB_ChangeUrl(RTB_object.getAttribute('src'));
								}
							}
  						}
					}
					RTB_showDialog(editor, document.getElementById('RTB_MediaDialog'), RTB_MediaDialogCallback);
					document.all('RTB_txtMediaLocation').focus();
				}
				function RTB_MediaDialogCallback(editor) {
					var url=document.getElementById('RTB_txtMediaLocation').value;
					var classID='{0}';
					if(url.length>0) {
						var string='';
						RTB_object = editor.contentWindow.document.createElement('span');
						var width = parseFloat(document.getElementById('RTB_MediaWidth').value);
						var height = parseFloat(document.getElementById('RTB_MediaHeight').value);
						if(isNaN(width)) {
							width = 10;			
						}
						if(isNaN(height)) {
							height = 10;			
						}
							string += '<embed src=\'' + url + '\' type=\'' + classID + '\' pluginspage=\'{1}\' bgcolor=#000000 align=baseline';
							string += ' width=' + width + ' height=' + height + '>';
						RTB_object.innerHTML=string;
						RTB_insertObject(editor,RTB_object);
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
						alert('TOOLBARERRORTEXT');
					}
				}
				";
			script						= script.Replace("{0}",WMFile.TYPE);
			script						= script.Replace("{1}",WMFile.pluginspage);
			script						= script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
			button.ScriptBlock			= script;

			this.AddToToolbar(button);
		}
		#endregion

		#region style menu
		private void CreateStyleMenu()
		{
			// Each item's label comes from StyleNames at the same index, falling back to the value
			// itself when the names array is missing or shorter: StyleList {'a','b'} with
			// StyleNames {'Alpha'} gives items Alpha/a and b/b.
			ToolbarMenu menu	= new ToolbarMenu("stylemenu",true);
			menu.Title			= _resources.GetString("Toolbar_Style");
			menu.OnChange		= "RTB_SetStyle";
			if( StyleList != null )
			{
				for(int i=0; i < StyleList.Length; i++)
				{
					string   style  = StyleList[i];
					string name;
					if( StyleNames != null && StyleNames.Length > i )
					{
						name = StyleNames[i];
					}
					else
					{
						name = style;
					}
					menu.Items.Add( name, style );
				}
			}
			// For a non-empty value the script first resets the block format and removes inline
			// formatting, then moves the selected content into a new font element whose class is
			// the chosen value, splitting a text container at the start offset so the element
			// lands between the two halves.
			menu.ScriptBlock	= @"
						function RTB_SetStyle(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							if (value != '')
							{
								editor.focus();
								editor.document.execCommand('formatBlock','','Normal');
								editor.document.execCommand('removeFormat','','');
								sel = editor.getSelection();
						var range;
						if (sel.rangeCount>0) { 
							range = sel.getRangeAt(0);
								} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0); return;}
						var container = range.startContainer;
								var elem = editor.document.createElement('font');
								elem.className = value;
								var st = range.startOffset;
								var end = range.endOffset;
								var inner = range.extractContents();
						sel.removeAllRanges();
								elem.appendChild(inner);
								if (st != end) {
						if (container.nodeType == 3) {
							var textNode = container;
							container = textNode.parentNode;
							var text = textNode.nodeValue;
									var textBefore = text.substr(0,st);
									var textAfter = text.substr(st);
							var beforeNode = document.createTextNode(textBefore);
							var afterNode = document.createTextNode(textAfter);
							container.replaceChild(afterNode,textNode);
							container.insertBefore(beforeNode,afterNode);
									container.insertBefore(elem,afterNode);
						} else {
							range = document.createRange();
									var after = container.childNodes[st];
									container.insertBefore(elem, after);
									range.setEnd(container, 1);
									range.setStart(container,1);
							sel.addRange(range);
						}
								} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);}
					}
						}";
			this.AddToToolbar(menu);
		}
		#endregion

		#region image button
		/// <summary>
		/// imageinsert button checks web.config for AppSetting's 
		///  RichTextBoxUploadImageUrl
		/// if can't find it, it then checks the application root
		/// for imageUpload.aspx
		/// </summary>
		private void CreateImageButton()
		{
			// image button
			ToolbarButton button	= new ToolbarButton( "insertimage", true );
			// The click string first calls button_out for this button and then names
			// RTB_InsertImage as the handler.
			button.ClientOnClickFunction = "button_out(this,'insertimage');RTB_InsertImage";
			button.Title			= _resources.GetString("Toolbar_InsertImage");
      
      
			// GET APPLICATION PATH
			string applicationRoot = System.Web.HttpContext.Current.Request.ApplicationPath;
    
      
			// LOOK FOR UPLOAD PAGE 
			// default values
			string uploadPage	= string.Empty;
			// Precedence for the upload page: a value cached in view state, then the
			// RichTextBoxUploadImageUrl app setting, then imageUpload.aspx under the application
			// root, counted only if that file exists.
			bool uploadPageFound	= false;

			// find upload page reference
			try
			{
				// try to find it in viewstate cache
				uploadPage	= (string) viewState["UploadImageUrl"];
        
				// manual override, look into AppSettings in web.config
				if( uploadPage == null )
				{
					// Reached only when view state has no value; AppSettings returns null for a
					// missing key, which leaves the default lookup below in play.
					uploadPage = System.Configuration.ConfigurationSettings.AppSettings["RichTextBoxUploadImageUrl"];
				}

				// if uploadpage has been set to an empty string, use the current directory
				if(uploadPage != null && uploadPage.Length < 1)
				{
					// An empty configured value becomes '.', a relative URL; any non-null
					// configured value counts as found without any file check.
					uploadPage = ".";
				}

				// default lookup
				if( uploadPage == null )
				{
					// make sure has a / on the end for IIS root
					if( !applicationRoot.EndsWith("/") )
					{
						// Example: ApplicationPath '/app' becomes '/app/', so uploadPage is
						// '/app/imageUpload.aspx'; a root path '/' already ends with the slash and
						// is left as it is.
						applicationRoot += "/";
					}

					// find file, form queries are on application root at runtime
					string mPath = System.Web.HttpContext.Current.Request.MapPath( applicationRoot );

					// combine root with file we are looking for
					mPath = System.IO.Path.Combine( mPath, _imageUploadPage );


					// store path we are looking for
					uploadPage = applicationRoot + _imageUploadPage;

					// if exists, store in viewstate
					if( mPath != null && System.IO.File.Exists( mPath ) )
					{
						// Only a file that exists on disk counts. Its virtual path is stored in
						// view state so the next request takes the first branch; if the file is
						// absent, uploadPage keeps the virtual path and appears in the error
						// message below.
						uploadPageFound = true;

						// switch to virtualpath
						viewState["UploadImageUrl"] 		= uploadPage;
					}
				}
				else
				{
					// A configured value from view state or AppSettings is trusted as found
					// without a disk check.
					uploadPageFound	= true;
				}

			}
				// not found
			catch( System.Web.HttpException hex )
			{
				// An HttpException, for example from MapPath, is only written to the trace;
				// uploadPageFound stays false unless it was already set, so the alert variant of
				// RTB_UploadImage is emitted.
				System.Web.HttpContext.Current.Trace.Write("Image upload button attempt to find default " + _imageUploadPage + " path: ", hex.ToString() );
			}
			catch( System.Exception ex )
			{
				// Any other error is traced the same way; neither handler rethrows, so the button
				// is always registered whatever the lookup does.
				System.Web.HttpContext.Current.Trace.Write("Image upload Button error: ", ex.ToString() );
			}
      
      
			// INJECT UPLOAD JAVASCRIPT
      
			string script = 
@"
				var RTB_image;
				var RTB_editor;
				var RTB_df;
				function RTB_ShowImageDialog(editor) {
					RTB_editor=editor;
					document.getElementById('RTB_txtImageLocation').value='';
					document.getElementById('RTB_imageAlignLeft').style.borderStyle='outset';
					document.getElementById('RTB_imageAlignCentral').style.borderStyle='outset';
					document.getElementById('RTB_imageAlignRight').style.borderStyle='outset';
					RTB_image=null;
					editor.focus();
  					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					RTB_df = range.cloneContents();
					document.getElementById('RTB_txtImageLocation').value=RTB_ChangeUrl('');
					if (RTB_df.childNodes.length==1) {
						RTB_image=RTB_df.childNodes[0];
						if (RTB_image.nodeType != 3) {
							if (RTB_image.tagName.toUpperCase()=='IMG') {
								if ('' != RTB_image.src){
									document.getElementById('RTB_txtImageLocation').value=RTB_ChangeUrl(RTB_image.src);
								}
								document.getElementById('RTB_imageTooltip').value=RTB_image.alt;
								document.getElementById('RTB_imageBorder').value=RTB_image.border;
								document.getElementById('RTB_imageWidth').value=RTB_image.style.width;
								document.getElementById('RTB_imageHeight').value=RTB_image.style.height;
								document.getElementById('RTB_imageHSpace').value=RTB_image.hspace;
								document.getElementById('RTB_imageVSpace').value=RTB_image.vspace;
								if(RTB_image.align=='bottom') {
									document.getElementById('RTB_imageAlignCentral').style.borderStyle='inset';
								} else if(RTB_image.align=='right') {
									document.getElementById('RTB_imageAlignRight').style.borderStyle='inset';
								} else {
									document.getElementById('RTB_imageAlignLeft').style.borderStyle='inset';
								}
							}
						}
					}	
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);}
					RTB_showDialog(editor, document.getElementById('RTB_imageDialog'), RTB_ImageDialogCallback);
				}
				function RTB_ImageDialogCallback(editor) {
					var url=document.getElementById('RTB_txtImageLocation').value;
					if(url.length>0) {
						RTB_image = editor.contentWindow.document.createElement('img');
						RTB_image.src = RTB_ChangeUrl(url);					
						if(document.getElementById('RTB_imageBorder').value.length>0) {
							RTB_image.border=document.getElementById('RTB_imageBorder').value;
						}
						if(document.getElementById('RTB_imageTooltip').value.length>0) {
							RTB_image.alt=document.getElementById('RTB_imageTooltip').value;
						}
						if(document.getElementById('RTB_imageHSpace').value.length>0) {
							RTB_image.hspace=document.getElementById('RTB_imageHSpace').value;							
						}
						if(document.getElementById('RTB_imageVSpace').value.length>0) {
							RTB_image.vspace=document.getElementById('RTB_imageVSpace').value;
						}
						if(document.getElementById('RTB_imageWidth').value.length>0) {
							RTB_image.style.width=document.getElementById('RTB_imageWidth').value;
						}
						if(document.getElementById('RTB_imageHeight').value.length>0) {
							RTB_image.style.height=document.getElementById('RTB_imageHeight').value;
						}

						if(document.getElementById('RTB_imageAlignCentral').style.borderStyle.substr(0,5)=='inset') {
							RTB_image.align='bottom';
						} else if(document.getElementById('RTB_imageAlignRight').style.borderStyle.substr(0,5)=='inset') {
							RTB_image.align='right';
						} else {
							RTB_image.align='left';
						}
						RTB_insertObject(editor,RTB_image);	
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
						alert('TOOLBARERRORTEXT');
					}
				}
				";
      
			// REPLACE SCRIPT DEFAULTS
			script = script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
      
			// IF FOUND, INJECT MORE SCRIPT
			if ( uploadPageFound )
			{
				// The upload variant writes a small popup page whose form posts to uploadPage with
				// RTB_upload and RTB_closeWin as callback names and ImagePath from view state;
				// ImageUploadPath must be in view state here, since ToString is called on it. The
				// popup is centred by subtracting its 300 by 50 size from the available screen and
				// halving: 1024 wide gives screenX 362.
				script += 
					@"function RTB_UploadImage() {
						sWinFeat = 'directories=0,menubar=0,titlebar=0,toolbar=0,';
						sWinFeat += 'screenY='+((screen.availHeight-50)/2)+',';
						sWinFeat += 'screenX='+((screen.availWidth-300)/2)+',';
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
						win.document.writeln('<form action=\'" + uploadPage + @"\' method=\'POST\' name=\'UploadForm\' id=\'SpellingForm\'>');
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
				// Without an upload page the function only alerts, naming the path that was looked
				// for.
				script						= script + @"function RTB_UploadImage() {
								alert('Error: Cannot find Image Upload URL in Web.config AppSettings or \'" + uploadPage + @"\' ');						
						}";
			}

			// The final script always holds the image dialog functions plus exactly one
			// RTB_UploadImage. The dialog prefills from a lone selected IMG, showing its alignment
			// as an inset button; the callback creates a new IMG, setting only fields that are
			// non-empty, and maps the inset button to align: central gives 'bottom', right gives
			// 'right', anything else 'left'.
			button.ScriptBlock			= script;

			this.AddToToolbar(button);
		}
		#endregion	

		#region hyperlink button
		/// <summary>
		/// create hyperlink button
		/// </summary>
		private void CreateHyperlinkButton()
		{
			// The click handler opens the link dialog, prefilled with the href of the A element
			// around the caret, or with an empty URL when there is none.
			ToolbarButton link		= new ToolbarButton("insertlink",true);
			link.ClientOnClickFunction = "button_out(this,'insertlink');RTB_Hyperlink";
			link.Title			= _resources.GetString("Toolbar_InsertLink");
			// The callback updates href and target of a link whose text holds the caret, or
			// otherwise moves the selection into a new A element at the start offset, splitting a
			// text node in two around it. An empty URL unlinks instead; the target comes from
			// RTB_frameName unless that field is disabled.
			string script		= @"
				var RTB_ShowLinkDialogRange	;			
				var RTB_InserLink;
				function RTB_ShowLinkDialog(editor) {
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					var container = range.startContainer;
					if (container.nodeType!=3) {
					} else {container=container.parentNode;}
					if ('A' == container.tagName) {
						document.getElementById('RTB_txtUrl').value=RTB_ChangeUrl(container.href);
					} else {
						document.getElementById('RTB_txtUrl').value=RTB_ChangeUrl('');
					}
					RTB_showDialog(editor, document.getElementById('RTB_linkDialog'), RTB_LinkDialogCallback);
				}
				function RTB_LinkDialogCallback(editor) {
					var url=document.getElementById('RTB_txtUrl').value;
					if(url.length>0) {
							var sel = editor.contentWindow.getSelection();
							var range;
							if (sel.rangeCount>0) {
								range = sel.getRangeAt(0);
							} else {sel.collapse(editor.contentWindow.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
							var container = range.startContainer;
							var st = range.startOffset;
							var tar = document.getElementById('RTB_frameName');
							var lnk;
							if (container.parentNode.tagName.toUpperCase()=='A') {
								sel.removeAllRanges();
								lnk=container.parentNode;
								lnk.href=RTB_ChangeUrl(url);
								if (tar.disabled!='1') {
									lnk.target=tar.value;
								} else {lnk.target='';}	
							} else {
								lnk = document.createElement('a');
								lnk.href=RTB_ChangeUrl(url);
								if (tar.disabled!='1') {
									lnk.target=tar.value;
								} else {lnk.target='';}	
								var inner = range.extractContents();
								sel.removeAllRanges();
								lnk.appendChild(inner);
								if (container.nodeType == 3) {								
									var textNode = container;
									container = textNode.parentNode;
									var text = textNode.nodeValue;
									var textBefore = text.substr(0,st);
									var textAfter = text.substr(st);
									var beforeNode = document.createTextNode(textBefore);
									var afterNode = document.createTextNode(textAfter);
									container.replaceChild(afterNode,textNode);
									container.insertBefore(beforeNode,afterNode);
									container.insertBefore(lnk,afterNode);
								} else {
									range = document.createRange();
									var after = container.childNodes[st];
									container.insertBefore(lnk, after);
									range.setEnd(container, 1);
									range.setStart(container,1);
									sel.addRange(range);
								} 
							}
  					} else {
					    editor.contentWindow.document.execCommand('unlink','','');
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
						alert('TOOLBARERRORTEXT');
					}
				}
				";
			script			= script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
			script			= script.Replace("RTBID",ClientID);
			link.ScriptBlock = script;
			this.AddToToolbar(link);
		}
		#endregion
	
		#region insert menu
		/// <summary>
		/// create a insert menu 
		/// </summary>
		private void CreateInsertMenu()
		{
			string   insert		= "";
			// Item labels fall back to the inserted value when InsertNames is missing or shorter
			// than InsertList, the same pairing rule the style menu uses.
			ToolbarMenu menu	= new ToolbarMenu("insertmenu",true);
			menu.Title			= _resources.GetString("Toolbar_Insert");
			menu.OnChange		= "RTB_InsertMenu";
			if( InsertList != null )
			{
				for(int i=0; i < InsertList.Length; i++)
				{
					insert			= InsertList[i];
					string name;
					if( InsertNames != null && InsertNames.Length > i )
					{
						name = InsertNames[i];
					}
					else
					{
						name = insert;
					}
					menu.Items.Add( name, insert );
				}
			}
			// The script deletes the selection and inserts value at the caret: as text into a text
			// node, or as a parsed fragment before the child at the offset. Example: text 'abc'
			// with the caret at offset 1 and value 'XY' becomes 'aXYbc', with the caret placed at
			// 3.
			menu.ScriptBlock	= @"
									function RTB_InsertMenu(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										var sel = editor.getSelection();
										var range;
										if (sel.rangeCount>0) {
											range = sel.getRangeAt(0);
										} else {sel.collapse(editor.contentWindow.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
										sel.removeAllRanges();
										range.deleteContents();
										var container = range.startContainer;
										var pos = range.startOffset;
										var df = range.createContextualFragment(value);
										range = document.createRange();
										if (container.nodeType==3) {
											container.insertData(pos, value);
											range.setEnd(container, pos+value.length);
											range.setStart(container, pos+value.length);
										} else {
											container.insertBefore(df, container.childNodes[pos]);
											range.setEnd(container, pos+1);
											range.setStart(container, pos+1);
										}
										sel.addRange(range);	
									}
				";
			this.AddToToolbar(menu);
		}
		#endregion

		/// <summary>
		/// converts a color to hex 
		/// </summary>
		private string ColorToHex(Color col)
		{
			// Each channel becomes two lowercase hex digits and the whole string is uppercased, so
			// R=255, G=128, B=0 gives '#FF8000'; the alpha channel is dropped.
			string r	= col.R.ToString("x2");
			string g	= col.G.ToString("x2");
			string b	= col.B.ToString("x2");
			string key	= "#" + r + g + b;
			return key.ToUpper();
		}

		#region small buttons
		/// <summary>
		/// toolbar separator
		/// </summary>
		private void CreateSeparator()
		{
			// Registered under the name 'separator', which CreateControls does not count when
			// deciding whether a row has anything to show.
			ToolbarSeparator   sep	= new ToolbarSeparator("separator", true);

			this.AddToToolbar( sep );
		}

		/// <summary>
		/// help button
		/// </summary>
		private void CreateHelpButton()
		{
			ToolbarButton btn		= new ToolbarButton("help",true);
			btn.Title				= _resources.GetString("Toolbar_Help");
			// A plain link to HelpUrl opened in a new window, with no client script.
			btn.HRef				= HelpUrl;
			btn.Target				= "_blank";

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// bold button
		/// </summary>
		private void CreateBoldButton()
		{
			// The third argument is the same command string the script passes to RTB_Format; the
			// simple formatting buttons below follow this pattern.
			ToolbarButton bold		= new ToolbarButton("bold",true,"bold");
			bold.ClientOnClickFunction = "RTB_Bold";
			bold.Title				= _resources.GetString("Toolbar_Bold");
			bold.ScriptBlock		= 
				@"
				function RTB_Bold(editor,htmlmode) { RTB_Format(editor,htmlmode,'bold'); }";

			this.AddToToolbar(bold);
		}

		/// <summary>
		/// underline
		/// </summary>
		private void CreateUnderlineButton()
		{
			ToolbarButton btn		= new ToolbarButton("underline",true,"underline");
			btn.ClientOnClickFunction = "RTB_Underline";
			btn.Title				= _resources.GetString("Toolbar_Underline");
			btn.ScriptBlock		=
				@"
				function RTB_Underline(editor,htmlmode) { RTB_Format(editor,htmlmode,'underline'); }
				";
			
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// italic
		/// </summary>
		private void CreateItalicButton()
		{
			ToolbarButton btn		= new ToolbarButton("italic",true,"italic");
			btn.ClientOnClickFunction = "RTB_Italic";
			btn.Title				= _resources.GetString("Toolbar_Italic");
			btn.ScriptBlock		=
				@"
				function RTB_Italic(editor,htmlmode) { RTB_Format(editor,htmlmode,'italic'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// left justify
		/// </summary>
		private void CreateLeftJustifyButton()
		{
			// The justify buttons differ only in the justify command string handed to RTB_Format.
			ToolbarButton btn		= new ToolbarButton("leftjustify",true,"justifyleft");
			btn.ClientOnClickFunction = "RTB_LJustify";
			btn.Title				= _resources.GetString("Toolbar_LeftJustify");
			btn.ScriptBlock			=  
				@"
				function RTB_LJustify(editor,htmlmode) { 
					RTB_Format(editor,htmlmode,'justifyleft'); 
				}
				";
		
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// center justify
		/// </summary>
		private void CreateCenterJustifyButton()
		{
			ToolbarButton btn		= new ToolbarButton("centerjustify",true,"justifycenter");
			btn.ClientOnClickFunction = "RTB_CJustify";
			btn.Title				= _resources.GetString("Toolbar_CenterJustify");
			btn.ScriptBlock			=  
				@"
				function RTB_CJustify(editor,htmlmode) { 
					RTB_Format(editor,htmlmode,'justifycenter'); 
				}
				";

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// number list
		/// </summary>
		private void CreateNumberedListButton()
		{
			ToolbarButton btn		= new ToolbarButton("numberedlist",true,"insertorderedlist");
			btn.ClientOnClickFunction = "RTB_Numbered";
			btn.Title				= _resources.GetString("Toolbar_NumberedList");
			btn.ScriptBlock			=  
				@"
				function RTB_Numbered(editor,htmlmode) { RTB_Format(editor,htmlmode,'insertorderedlist'); }
				";

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// bullet list
		/// </summary>
		private void CreateBulletsButton()
		{
			ToolbarButton btn		= new ToolbarButton("bullets",true,"insertunorderedlist");
			btn.ClientOnClickFunction = "RTB_Bullets";
			btn.Title				= _resources.GetString("Toolbar_BulletList");
			btn.ScriptBlock		=  

				@"
				function RTB_Bullets(editor,htmlmode) { RTB_Format(editor,htmlmode,'insertunorderedlist'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// indent button
		/// </summary>
		private void CreateIndentButton()
		{
			// Indent and outdent pass no command string to the constructor, although their scripts
			// still call RTB_Format with one.
			ToolbarButton btn		= new ToolbarButton("indent",true);
			btn.ClientOnClickFunction = "RTB_Indent";
			btn.Title				= _resources.GetString("Toolbar_Indent");
			btn.ScriptBlock			=  
				@"
				function RTB_Indent(editor,htmlmode) { RTB_Format(editor,htmlmode,'indent'); }
				";

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// Outdent button
		/// </summary>
		private void CreateOutdentButton()
		{
			ToolbarButton btn		= new ToolbarButton("outdent",true);
			btn.ClientOnClickFunction = "RTB_Outdent";
			btn.Title				= _resources.GetString("Toolbar_Outdent");
			btn.ScriptBlock		=  
				@"
				function RTB_Outdent(editor,htmlmode) { RTB_Format(editor,htmlmode,'outdent'); }
				";

			this.AddToToolbar(btn);
		}


		/// <summary>
		/// gets the mozilla browser version from the user agent
		/// </summary>
		private decimal BrowserVersion
		{
			get
			{
				// Returns 0 when the header is missing, does not match or cannot be parsed,
				// because any exception is swallowed. The pattern needs three semicolons before
				// 'rv:' and captures the shortest text up to a dot plus one word character:
				// 'Mozilla/5.0 (a; b; c; rv:1.7.5)' captures '1.7', parsed with the invariant
				// culture so '.' is the decimal separator.
				decimal vers		= new decimal(0);
				try
				{
					System.Text.RegularExpressions.Regex uaregex	= new System.Text.RegularExpressions.Regex(@"^Mozilla/(.*;.*;.*;[ ]?rv:(?'ver'.*?[.]\w))");
					System.Text.RegularExpressions.Match match		= uaregex.Match( HttpContext.Current.Request.UserAgent );
					if( match.Success )
					{
						vers	+= decimal.Parse( match.Groups["ver"].Value, System.Globalization.CultureInfo.InvariantCulture );
					}
				}
				catch
				{
				}
				return vers;
			}
		}

		/// <summary>
		/// right justify
		/// </summary>
		private void CreateRightJustifyButton()
		{

			ToolbarButton btn		= new ToolbarButton("rightjustify",true,"justifyright");
			btn.ClientOnClickFunction = "RTB_RJustify";
			btn.Title				= _resources.GetString("Toolbar_RightJustify");
			btn.ScriptBlock			=  
				@"
				function RTB_RJustify(editor,htmlmode) { 
					RTB_Format(editor,htmlmode,'justifyright'); 
				}
				";
				
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// cut
		/// </summary>
		private void CreateCutButton()
		{
			// If execCommand throws, the confirm text attributes the failure to security settings
			// and offers to open a page about them in a new window.
			ToolbarButton btn		= new ToolbarButton("cut",true);
			btn.ClientOnClickFunction = "RTB_Cut";
			btn.Title				= _resources.GetString("Toolbar_Cut");
			btn.ScriptBlock		=  
								@"
								function RTB_Cut(editor,htmlmode)
								{
									editor.focus();
									try {
										editor.document.execCommand('cut','',null);
									}	catch(e) {
										bConfirmed = confirm('The Cut, Copy, and Paste buttons below are disabled for security reasons.\r\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html');
										if (bConfirmed)
											window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html','_blank');
							}
								}";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// copy
		/// </summary>
		private void CreateCopyButton()
		{
			// Copy uses the same try-and-confirm fallback as cut.
			ToolbarButton btn		= new ToolbarButton("copy",true);
			btn.ClientOnClickFunction = "RTB_Copy";
			btn.Title				= _resources.GetString("Toolbar_Copy");
			btn.ScriptBlock		=  
				@"
				function RTB_Copy(editor,htmlmode)
				{
					editor.focus();
					try {
						editor.document.execCommand('copy','',null);
					}	catch(e) {
						bConfirmed = confirm('The Cut, Copy, and Paste buttons below are disabled for security reasons.\r\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html');
						if (bConfirmed)
							window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html','_blank');
		}
				}";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// paste
		/// </summary>
		private void CreatePasteButton()
		{
			// Paste passes false rather than an empty string as the second execCommand argument
			// but otherwise matches cut and copy.
			ToolbarButton btn		= new ToolbarButton("paste",true);
			btn.ClientOnClickFunction = "RTB_Paste";
			btn.Title				= _resources.GetString("Toolbar_Paste");
			btn.ScriptBlock		=  
				@"
				function RTB_Paste(editor,htmlmode)
				{
					editor.focus();
					try{
					 editor.document.execCommand('paste',false,null);
					}	catch(e) {
						bConfirmed = confirm('The Cut, Copy, and Paste buttons below are disabled for security reasons.\r\nDo you want to see more on http://www.mozilla.org/editor/midasdemo/securityprefs.html');
						if (bConfirmed)
							window.open('http://www.mozilla.org/editor/midasdemo/securityprefs.html','_blank');
		}
				}";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// undo
		/// </summary>
		private void CreateUndoButton()
		{
			// Undo and redo skip the HTML-mode check that most other scripts make and run
			// execCommand directly.
			ToolbarButton btn		= new ToolbarButton("undo",true);
			btn.ClientOnClickFunction = "RTB_Undo";
			btn.Title				= _resources.GetString("Toolbar_Undo");
			btn.ScriptBlock		=  
				@"
				function RTB_Undo(editor,htmlmode)
				{
					editor.focus();
					editor.document.execCommand('undo','',null);
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// redo
		/// </summary>
		private void CreateRedoButton()
		{

			ToolbarButton r		= new ToolbarButton("redo",true);
			r.ClientOnClickFunction = "RTB_Redo";
			r.Title				= _resources.GetString("Toolbar_Redo");
			r.ScriptBlock		= 
				@"
				function RTB_Redo(editor,htmlmode)
				{
					editor.focus();
				    editor.document.execCommand('redo','',null);
				}
				";
			this.AddToToolbar(r);
		}

		/// <summary>
		/// rule insert
		/// </summary>
		private void CreateHorizontalRuleButton()
		{
			// The element is named insertrule while the command string passed to RTB_Format is
			// inserthorizontalrule.
			ToolbarButton btn		= new ToolbarButton("insertrule", true);
			btn.ClientOnClickFunction = "RTB_HRule";
			btn.Title				= _resources.GetString("Toolbar_InsertRule");
			btn.ScriptBlock		=  
				@"
				function RTB_HRule(editor,htmlmode) { RTB_Format(editor,htmlmode,'inserthorizontalrule'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// subscript button
		/// </summary>
		private void CreateSubscriptButton()
		{
			ToolbarButton btn		= new ToolbarButton("subscript", true, "subscript");
			btn.ClientOnClickFunction = "RTB_Subscript";
			btn.Title				= _resources.GetString("Toolbar_Subscript");
			btn.ScriptBlock		=  
				@"
				function RTB_Subscript(editor,htmlmode) { RTB_Format(editor,htmlmode,'subscript'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// superscript button
		/// </summary>
		private void CreateSuperscriptButton()
		{
			ToolbarButton btn		= new ToolbarButton("superscript",true,"superscript");
			btn.ClientOnClickFunction = "RTB_Superscript";
			btn.Title				= _resources.GetString("Toolbar_Superscript");
			btn.ScriptBlock		=  
				@"
				function RTB_Superscript(editor,htmlmode) { RTB_Format(editor,htmlmode,'superscript'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// strikethrough button
		/// </summary>
		private void CreateStrikethroughButton()
		{
			ToolbarButton btn		= new ToolbarButton("strikethrough",true, "strikethrough");
			btn.ClientOnClickFunction = "RTB_Strikethrough";
			btn.Title				= _resources.GetString("Toolbar_Strikethrough");
			btn.ScriptBlock		=  
				@"
				function RTB_Strikethrough(editor,htmlmode) { RTB_Format(editor,htmlmode,'strikethrough'); }
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// save button posts the form
		/// </summary>
		private void CreateSaveButton()
		{
			// Save has no script block set: Postback with the argument 'Save' makes the button
			// post the page back instead of running client code.
			ToolbarButton save		= new ToolbarButton("save",true);
			save.Postback			= true;
			save.PostbackArgs		= "Save";
			save.Title				= _resources.GetString("Toolbar_Save");

			this.AddToToolbar(save);
		}
		#endregion

		#region color menus
		/// <summary>
		/// font fore color menu
		/// </summary>
		private void CreateFontForeColorMenu()
		{
			// Each item carries the label, the '#RRGGBB' value the script passes to the forecolor
			// command, and the Color itself; labels fall back to Color.Name.
			ToolbarMenu fcolor	= new ToolbarMenu("fontforecolormenu",true,"forecolor");
			fcolor.Title		= _resources.GetString("Toolbar_FontForeColorMenu");
			fcolor.OnChange		= "RTB_SetFontForeColor";
			if( FontForeColors  != null )
			{
				for(int i=0;i< FontForeColors.Length;i++)
				{
					Color color = FontForeColors[i];
					string name;
					if( FontForeColorNames != null && FontForeColorNames.Length > i )
					{
						name = FontForeColorNames[i];
					}
					else
					{
						name = color.Name;
					}
					fcolor.Items.Add( name, ColorToHex(color),color );
				}
			}
			fcolor.ScriptBlock	= 
				  @"
						function RTB_SetFontForeColor(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							editor.focus();
							editor.document.execCommand('forecolor','',value);
						}
				";
			this.AddToToolbar(fcolor);
		}

		/// <summary>
		/// creates a font back color selection menu, 
		/// mozilla uses css style highlighting to make it work
		/// </summary>
		private void CreateFontBackColorMenu()
		{
			// Built from the same FontForeColors and FontForeColorNames lists as the foreground
			// menu, so both menus offer identical colours.
			ToolbarMenu bcolor	= new ToolbarMenu("fontbackcolormenu",true, "hilitecolor");
			bcolor.Title		= _resources.GetString("Toolbar_Highlight");
			bcolor.OnChange		= "RTB_SetFontBackColor";
			if( FontForeColors  != null )
			{
				for(int i=0;i< FontForeColors.Length;i++)
				{
					Color color = FontForeColors[i];
					string name;
					if( FontForeColorNames != null && FontForeColorNames.Length > i )
					{
						name = FontForeColorNames[i];
					}
					else
					{
						name = color.Name;
					}
					bcolor.Items.Add( name, ColorToHex(color),color );
				}
			}
			// The hilitecolor command is wrapped between two useCss calls; the first, given false,
			// has the browser apply the highlight as CSS, and the second switches that setting
			// back.
			bcolor.ScriptBlock	= 
				@"
								function RTB_SetFontBackColor(editor,htmlmode,name,value)
								{
									if (htmlmode) return;
									editor.focus();
									editor.document.execCommand('useCss',false,false);
									editor.document.execCommand('hilitecolor','',value);
									editor.document.execCommand('useCss',false,true);
								}
				";
			this.AddToToolbar(bcolor);
		}

		/// <summary>
		/// font menu adds a font face changing menu
		/// </summary>
		private void CreateFontMenu()
		{
			// Each face name serves as both label and value; no separate names list applies to
			// this menu.
			ToolbarMenu font	= new ToolbarMenu("fontmenu",true, "fontname");
			font.Title			= _resources.GetString("Toolbar_Font");
			font.OnChange		= "RTB_SetFont";
			if( FontList != null )
			{
				for(int i=0; i < FontList.Length; i++)
				{
					string faceName		= FontList[i];
					font.Items.Add( faceName, faceName );
				}
			}
			font.ScriptBlock	= 
				@"
								function RTB_SetFont(editor,htmlmode,name,value)
								{
									if (htmlmode) return;
									editor.focus();
									editor.document.execCommand('fontname','',value);
								}
				";
			this.AddToToolbar(font);
		}

		/// <summary>
		/// font size makes a font size menu
		/// </summary>
		private void CreateFontSizeMenu()
		{
			// Size values are passed unchanged to the fontsize command and double as labels.
			ToolbarMenu fsize	= new ToolbarMenu("fontsizemenu",true,"fontsize");
			fsize.Title			= _resources.GetString("Toolbar_Size");
			fsize.OnChange		= "RTB_SetFontSize";
			if( FontSizeList != null )
			{
				for(int i=0; i < FontSizeList.Length; i++)
				{
					string size		= FontSizeList[i];
					fsize.Items.Add( size,size );
				}
			}
			fsize.ScriptBlock	= 
				@"
								function RTB_SetFontSize(editor,htmlmode,name,value)
								{
									if (htmlmode) return;
									editor.focus();
									editor.document.execCommand('fontsize','',value);
								}
				";
			this.AddToToolbar(fsize);
		}
		#endregion

		#region emoticons
		/// <summary>
		/// draws an emoticon menu from the emoticon image list
		/// </summary>
		private void CreateEmoticonMenu()
		{
			ToolbarMenu emote	= new ToolbarMenu("emoticonmenu", true );
			emote.Title			= _resources.GetString("Toolbar_Emoticons");
			emote.OnChange		= "RTB_InsertEmoticon";

			// combine path+file
			string[] files				= (string[]) EmoticonList.Clone();
			// The list is cloned so prefixing the path leaves EmoticonList itself unchanged;
			// EmoticonList must be non-null, since Clone is called before any null check. Example:
			// path '/img/' and file 'smile.gif' give '/img/smile.gif', which is also the label
			// when no name is given.
			string[] names				= EmoticonNames;
			string path					= EmoticonImagePath;
			for( int i=0; i < files.Length; i++ )
			{
				files[i]					= path + files[i];
			}

			if( files != null )
			{
				for(int i=0; i < files.Length; i++)
				{
					string image		= files[i];
					string name;
					// set or derive a name from img file
					if( names != null && names.Length > i )
					{
						name = names[i];
					}
					else
					{
						name = image;
					}
					emote.Items.Add( name, image );
				}
			}

			// The emoticon handler has no HTML-mode check and inserts the image URL through
			// InsertImage.
			emote.ScriptBlock	= 
					@"
								function RTB_InsertEmoticon(editor,htmlmode,name,value)
								{
									editor.focus();
									editor.document.execCommand('InsertImage', false, value);
								}
				";
			this.AddToToolbar(emote);
		}
		#endregion

		/// <summary>
		/// paragraph format menu
		/// </summary>
		private void CreateParagraphMenu()
		{
			ToolbarMenu format	= new ToolbarMenu("paragraphmenu",true, "formatblock");
			format.Title = _resources.GetString("Toolbar_Paragraph");
			format.OnChange		= "RTB_SetParagraph";
			if( ParagraphList != null )
			{
				for(int i=0; i < ParagraphList.Length; i++)
				{
					string style		= ParagraphList[i];
					string name;
					if( ParagraphNames != null && ParagraphNames.Length > i )
					{
						name = ParagraphNames[i];
					}
					else
					{
						name = style;
					}

					// look for values we can't have
					bool allowed	= false;
					// allowed becomes true when the lowercased value matches an entry of
					// _ignoreParagraph, and such values are skipped: '<DIR>' lowercases to '<dir>'
					// and is left out, while '<h1>' is added.
					foreach( string paragraph in this._ignoreParagraph )
					{
						if( paragraph == style.ToLower() )
						{
							allowed = true;
						}
					}

					// skip ignored paragraph values
					if( !allowed )
					{
						format.Items.Add( name, style );
					}
				}
			}
			// The value '<body>' stands for plain text: the block format is reset and inline
			// formatting removed; any other value goes straight to formatblock.
			format.ScriptBlock = 
				@"
						function RTB_SetParagraph(editor,htmlmode,name,value)
						{
							if (htmlmode) return;
							editor.focus();
							if (value == '<body>')
							{
								editor.document.execCommand('formatBlock','','Normal');
								editor.document.execCommand('removeFormat','','');
								return;
							}
							editor.document.execCommand('formatblock','',value);
						}
				";
			this.AddToToolbar(format);
		}

		/// <summary>
		/// image menu
		/// </summary>
		private void CreateImageMenu()
		{
			ToolbarMenu image	= new ToolbarMenu("insertimagemenu",true);
			image.Title	= _resources.GetString("Toolbar_Image");
			image.OnChange		= "RTB_ImageMenu";
			if( ImageList != null )
			{
				for(int i=0; i < ImageList.Length; i++)
				{
					string img		= ImageList[i];
					string name;

					// override name
					if( ImageNames != null && ImageNames.Length > i )
					{
						name = ImageNames[i];
					}
					else
					{
						name = img;
					}
					// ImageMenuPath is prefixed to each file; if it is null, C# concatenation
					// treats it as empty and the value is just the file name. The label falls back
					// to the bare file name.
					image.Items.Add( name, ImageMenuPath + img );
				}
			}
			image.ScriptBlock	= 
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
			this.AddToToolbar(image);
		}

		/// <summary>
		/// select
		/// </summary>
		private void CreateSelectAllButton()
		{
			ToolbarButton btn	= new ToolbarButton("selectall",true);
			btn.ClientOnClickFunction = "RTB_SelectAll";
			btn.Title				= _resources.GetString("Toolbar_SelectAll");
			// Select all goes through RTB_Format with the SelectAll command rather than calling
			// execCommand itself.
			btn.ScriptBlock		=  
				@"
				function RTB_SelectAll(editor,htmlmode)
				{
					RTB_Format(editor,htmlmode,'SelectAll');
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// fully justify
		/// </summary>
		private void CreateFullyJustifyButton()
		{
			ToolbarButton btn	= new ToolbarButton("fullyjustify",true,"JustifyFull");
			btn.ClientOnClickFunction = "RTB_FullyJustify";
			btn.Title				= _resources.GetString("Toolbar_FullJustify");
			btn.ScriptBlock		=  
				@"
				function RTB_FullyJustify(editor,htmlmode)
				{
					RTB_Format(editor,htmlmode,'JustifyFull');
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// print button
		/// </summary>
		private void CreatePrintButton()
		{
			ToolbarButton btn	= new ToolbarButton("print",true);
			btn.ClientOnClickFunction = "RTB_Print";
			btn.Title				= _resources.GetString("Toolbar_Print");
			// Prints the editor's window object; there is no HTML-mode check.
			btn.ScriptBlock		= 
				@"
				function RTB_Print(editor,htmlmode) { 
						editor.print(); 
						}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// insert date
		/// </summary>
		private void CreateInsertDateButton()
		{
			ToolbarButton btn	= new ToolbarButton("insertdate",true);
			btn.ClientOnClickFunction = "RTB_Date";
			btn.Title				= _resources.GetString("Toolbar_InsertDate");
			// Inserts the browser's locale date string at the caret, using the same deletion and
			// insertion steps as the insert menu script.
			btn.ScriptBlock		=  
				@"
				function RTB_Date(editor,htmlmode)
				{
					if (htmlmode) return;
					var d = new Date();
					var value = d.toLocaleDateString();
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					sel.removeAllRanges();
					range.deleteContents();
					var container = range.startContainer;
					var pos = range.startOffset;
					var df = range.createContextualFragment(value);
					range = document.createRange();
					if (container.nodeType==3) {
						container.insertData(pos, value);
						range.setEnd(container, pos+value.length);
						range.setStart(container, pos+value.length);
					} else {
						container.insertBefore(df, container.childNodes[pos]);
						range.setEnd(container, pos+1);
						range.setStart(container, pos+1);
					}
					sel.addRange(range);	
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// insert time
		/// </summary>
		private void CreateInsertTimeButton()
		{
			// time button
			ToolbarButton btn	= new ToolbarButton("inserttime",true);
			btn.ClientOnClickFunction = "RTB_Time";
			btn.Title				= _resources.GetString("Toolbar_InsertTime");
			// Same insertion steps as the date button, with the locale time string.
			btn.ScriptBlock		=  
				@"
				function RTB_Time(editor,htmlmode)
				{
					if (htmlmode) return;
					var d = new Date();
					var value = d.toLocaleTimeString();
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					sel.removeAllRanges();
					range.deleteContents();
					var container = range.startContainer;
					var pos = range.startOffset;
					var df = range.createContextualFragment(value);
					range = document.createRange();
					if (container.nodeType==3) {
						container.insertData(pos, value);
						range.setEnd(container, pos+value.length);
						range.setStart(container, pos+value.length);
					} else {
						container.insertBefore(df, container.childNodes[pos]);
						range.setEnd(container, pos+1);
						range.setStart(container, pos+1);
					}
					sel.addRange(range);	
				}
				";
			this.AddToToolbar(btn);
		}
    
		/// <summary>
		/// foreground picker dialog
		/// </summary>
		private void CreateFontForeColorPicker()
		{
			ToolbarButton btn			= new ToolbarButton("fontforecolorpicker",true);
			btn.Enabled					= true;
			btn.Title					= _resources.GetString("Toolbar_TextColor");
			btn.ClientOnClickFunction	= "button_out(this,'fontforecolorpicker');RTB_ForeColorPicker";

			// A non-empty ColorPickerPath switches to a popup window at that path, passing the
			// editor name and the command in the query string, e.g.
			// '?editor=ed1&command=forecolor'; otherwise the in-page colour dialog is used.
			// ColorPickerPath must not be null, since its Length is read.
			if( ColorPickerPath.Length > 0 )
			{
				btn.ScriptBlock= @"
					function RTB_ForeColorPicker(editor,htmlmode)
					{
						if (htmlmode) return;
						window.open('" + ColorPickerPath + @"?editor=' + editor.name + '&command=forecolor',window,'dialogHeight=450px;dialogWidth=220px;status=no');
					}
					";
			}
			// no-popup win alternative
			else
			{
				// The in-page variant saves the selection before the dialog opens; the callback
				// applies forecolor only when RTB_currentColor returns a colour, so closing
				// without a choice changes nothing.
				string script			= @"
					var RTB_rngMaster;

					function RTB_ShowForeColorDialog(editor) {
						RTB_rngMaster = editor.getSelection();
						RTB_showDialog(editor, document.getElementById('RTB_colorDialog'), RTB_ForeColorDialogCallback);
					}
					function RTB_ForeColorDialogCallback(editor) {
						col = RTB_currentColor();
						if(col!=null) {
							editor.contentWindow.focus();
							editor.contentWindow.document.execCommand('forecolor','',col);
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
							alert('TOOLBARERRORTEXT');
						}
					}
					";
				script			= script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
				script			= script.Replace("RTBID",ClientID);
				btn.ScriptBlock 	= script;
			}

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// background picker dialog
		/// </summary>
		private void CreateFontBackColorPicker()
		{
			ToolbarButton btn			= new ToolbarButton("fontbackcolorpicker",true);
			btn.Enabled					= true;
			btn.Title					= _resources.GetString("Toolbar_TextHighlight");
			btn.ClientOnClickFunction	= "button_out(this,'fontbackcolorpicker');RTB_BackColorPicker";

			// Same choice between popup and in-page dialog as the foreground picker, with the
			// command 'backcolor' in the popup query string.
			if( ColorPickerPath.Length > 0 )
			{
				btn.ScriptBlock= @"
					function RTB_BackColorPicker(editor,htmlmode)
					{
						if (htmlmode) return;
						window.open('" + ColorPickerPath + @"?editor=' + editor.name + '&command=backcolor',window,'dialogHeight=450px;dialogWidth=220px;status=no');
					}";
			}
			// default no-popup win
			else
			{
				// The in-page callback applies the chosen colour with hilitecolor, and only when
				// RTB_currentColor returns one.
				string script			= @"
					var RTB_rngMaster;

					function RTB_ShowBackColorDialog(editor) {
						RTB_rngMaster = editor.getSelection();
						RTB_showDialog(editor, document.getElementById('RTB_colorDialog'), RTB_BackColorDialogCallback);
					}
					function RTB_BackColorDialogCallback(editor) {
						col = RTB_currentColor();
						if(col!=null) {
							editor.contentWindow.focus();
							editor.contentWindow.document.execCommand('hilitecolor',false,col);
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
							alert('TOOLBARERRORTEXT');
						}
					}
					";
				script			= script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
				script			= script.Replace("RTBID",ClientID);
				btn.ScriptBlock 	= script;
			}
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// creates a symbol menu 
		/// </summary>
		private void CreateSymbolMenu()
		{
			ToolbarMenu menu	= new ToolbarMenu("symbolmenu",true);
			menu.Title	= _resources.GetString("Toolbar_Symbols");
			menu.OnChange		= "RTB_InsertSymbol";
			if( Symbols != null )
			{
				for(int i=0; i < Symbols.Length; i++)
				{
					string   symbol  = Symbols[i];
					// Each symbol is both label and value.
					menu.Items.Add( symbol, symbol );
				}
			}
			// A text container is split at the caret into two new text nodes with the symbol's
			// parsed fragment between them, and the caret ends just before the second half, which
			// is right after the symbol.
			menu.ScriptBlock	= 
				@"
									function RTB_InsertSymbol(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
										sel.removeAllRanges();
										range.deleteContents();
										var container = range.startContainer;
										var pos = range.startOffset;
										var df = range.createContextualFragment(value);
										range = document.createRange();
										if (container.nodeType==3) {
											var textNode = container;
											container = textNode.parentNode;
											var text = textNode.nodeValue;
											var textBefore = text.substr(0,pos);
											var textAfter = text.substr(pos);
											var beforeNode = editor.document.createTextNode(textBefore);
											var afterNode = editor.document.createTextNode(textAfter);
											container.replaceChild(afterNode,textNode);
											container.insertBefore(beforeNode,afterNode);
											container.insertBefore(df,afterNode);
						range.setEndBefore(afterNode);
						range.setStartBefore(afterNode);
										} else {
											container.insertBefore(df, container.childNodes[pos]);
											range.setEnd(container, pos+1);
											range.setStart(container, pos+1);
										}
										sel.addRange(range);								
				}";

			this.AddToToolbar(menu);
		}

		/// <summary>
		/// remove formatting button
		/// </summary>
		private void CreateRemoveFormattingButton()
		{
			ToolbarButton btn		= new ToolbarButton("removeformatting",true);
			btn.ClientOnClickFunction = "RTB_RemoveFormatting";
			btn.Title				= _resources.GetString("Toolbar_RemoveFormatting");
			// Removes inline formatting first and then resets the block format of the selection.
			btn.ScriptBlock		=  
				@"
				function RTB_RemoveFormatting(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					editor.document.execCommand('removeformat','','');
					editor.document.execCommand('formatBlock','','Normal');
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// remove hyperlinks
		/// </summary>
		private void CreateRemoveLinkButton()
		{
			ToolbarButton btn		= new ToolbarButton("removelink",true);
			btn.ClientOnClickFunction = "RTB_RemoveLink";
			btn.Title				= _resources.GetString("Toolbar_RemoveLink");
			// Unlinks the selection and then also removes its inline formatting.
			btn.ScriptBlock		=  
				@"
				function RTB_RemoveLink(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					editor.document.execCommand('unlink','','');
					editor.document.execCommand('removeFormat','','');
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// insert hyperlink 
		/// </summary>
		private void CreateHyperlinkMenu()
		{
			string   link		= "";
			ToolbarMenu menu	= new ToolbarMenu("hyperlinkmenu",true);
			menu.Title			= _resources.GetString("Toolbar_Links");
			menu.OnChange		= "RTB_InsertLink";
			if( HyperlinkList != null )
			{
				for(int i=0; i < HyperlinkList.Length; i++)
				{
					link			= HyperlinkList[i];
					string name;
					if( HyperlinkNames != null && HyperlinkNames.Length > i )
					{
						name = HyperlinkNames[i];
					}
					else
					{
						name = link;
					}
					// Labels fall back to the URL itself when HyperlinkNames is missing or shorter
					// than HyperlinkList.
					menu.Items.Add( name, link );
				}
			}
			// The menu label becomes the link text and the value its href. The selection is
			// deleted first, and a text node at the caret is replaced by the text before, the link
			// and the text after, in that order.
			menu.ScriptBlock	= 
				@"
									function RTB_InsertLink(editor,htmlmode,name,value)
									{
										if (htmlmode) return;
										editor.focus();
										var sel = editor.getSelection();
						var range;
						if (sel.rangeCount>0) {
							range = sel.getRangeAt(0);
						} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
										sel.removeAllRanges();
										range.deleteContents();
										var container = range.startContainer;
										var pos = range.startOffset;
										var lnk = editor.document.createElement('a');
										lnk.href=value;
										lnk.innerHTML=name;
										range = document.createRange();
										if (container.nodeType==3) {
											var textNode = container;
											container = textNode.parentNode;
											var text = textNode.nodeValue;
											var textBefore = text.substr(0,pos);
											var textAfter = text.substr(pos);
											var beforeNode = document.createTextNode(textBefore);
											var afterNode = document.createTextNode(textAfter);
											container.insertBefore(afterNode, textNode);
											container.insertBefore(lnk, afterNode);
											container.insertBefore(beforeNode, lnk);
											container.removeChild(textNode);
							range.setEndBefore(afterNode);
							range.setStartBefore(afterNode);
										} else {
											container.insertBefore(lnk, container.childNodes[pos]);
											range.setEnd(container, pos+1);
											range.setStart(container, pos+1);
										}
										sel.addRange(range);	
					}";

			this.AddToToolbar(menu);
		}

		/// <summary>
		/// position a span element
		/// </summary>
		private void CreateAbsolutelyPositionButton()
		{
			ToolbarButton btn		= new ToolbarButton("absolutelyposition",true);
			btn.ClientOnClickFunction = "RTB_AbsolutelyPosition";
			btn.Title				= _resources.GetString("Toolbar_AbsolutePosition");
			// The target is a lone selected IMG, otherwise the selection's container element, or
			// the parent of a text container; the body is never changed. Each click toggles: a
			// non-absolute target becomes absolute, an absolute one returns to static with left
			// and top reset to 0. A moved IMG is reinserted because the working element came from
			// a cloned fragment.
			btn.ScriptBlock		=  
				@"
				function RTB_AbsolutelyPosition(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.contentWindow.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					sel.removeAllRanges();
					var pos = range.startOffset;
					var container = range.startContainer;
					df = range.cloneContents();
					var objReference=container;
					if (container.nodeType!=3) {
						if (df.childNodes.length==1) {
							try{
								objReference=df.childNodes[0];								
							} catch(e) {}
							if (objReference.tagName!='IMG')
								objReference=container;
						}
					} else {objReference=container.parentNode;}
					if (objReference.tagName.toUpperCase()!='BODY') {
						if (objReference.style.position != 'absolute')
						{
							objReference.style.position='absolute';
							if (objReference.tagName=='IMG') {
								range.deleteContents();
								container.insertBefore(objReference, container.childNodes[pos]);
							}
						}
						else
						{
							objReference.style.left='0';
							objReference.style.top='0';
							objReference.style.position='static';
							if (objReference.tagName=='IMG') {
								range.deleteContents();
								container.appendChild(objReference);
							}
						}					
					}
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// sendtoBack
		/// </summary>
		private void CreateMoveBackwardsButton()
		{
			ToolbarButton btn		= new ToolbarButton("movebackwards",true);
			btn.ClientOnClickFunction = "RTB_MoveBackwards";
			btn.Title				= _resources.GetString("Toolbar_SendBackwards");
			// Uses the negated comparison, keeping an element's z-index whenever it is at or below
			// the running value, which starts at 0; the result maps to 0 when at most 1 and
			// otherwise drops by one. Only an absolutely positioned target receives it.
			btn.ScriptBlock		=  
				@"
				function RTB_MoveBackwards(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();

					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else return;
					sel.removeAllRanges();
					var pos = range.startOffset;
					var container = range.startContainer;
					df = range.cloneContents();
					var objReference=container;
					if (container.nodeType!=3) {
						if (df.childNodes.length==1) {
							try{
								objReference=df.childNodes[0];								
							} catch(e) {}
							if (objReference.tagName!='IMG')
								objReference=container;
						}
					} else {objReference=container.parentNode;}
					var elm = editor.document.getElementsByTagName('*');
					var maxZindex=0;
					for (var i = 0; i < elm.length; i++) {
						el = elm[i];
						if (-(parseFloat(el.style.zIndex)-maxZindex)>=0) {
							maxZindex=parseFloat(el.style.zIndex);
						}
					}
					maxZindex = (maxZindex<=1) ? 0 : maxZindex-1;
					if (objReference.tagName.toUpperCase()!='BODY') {
						if (objReference.style.position == 'absolute')
						{
							objReference.style.zIndex=maxZindex;
							if (objReference.tagName=='IMG') {
								range.deleteContents();
								container.appendChild(objReference);
							}
						}
					}
					range = editor.document.createRange();
					range.setEndAfter(objReference);
					range.setStartAfter(objReference);
					sel.addRange(range);
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// bring forwards
		/// </summary>
		private void CreateBringForwardsButton()
		{
			ToolbarButton btn		= new ToolbarButton("bringforwards",true);
			btn.ClientOnClickFunction = "RTB_BringForwards";
			btn.Title				= _resources.GetString("Toolbar_BringForwards");
			// Scans every element for the highest numeric inline z-index, starting from 0; an
			// empty z-index parses to NaN, fails the comparison and is ignored. An absolutely
			// positioned target gets that value plus one, so a highest value of 3 gives 4, and the
			// caret is then placed after the target.
			btn.ScriptBlock		=  
				@"
				function RTB_BringForwards(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();

					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
							range = sel.getRangeAt(0);
						} else return;
					sel.removeAllRanges();
					var pos = range.startOffset;
					var container = range.startContainer;
					df = range.cloneContents();
					var objReference=container;
					if (container.nodeType!=3) {
						if (df.childNodes.length==1) {
							try{
								objReference=df.childNodes[0];								
							} catch(e) {}
							if (objReference.tagName!='IMG')
								objReference=container;
						}
					} else {objReference=container.parentNode;}
					var elm = editor.document.getElementsByTagName('*');
					var maxZindex=0;
					for (var i = 0; i < elm.length; i++) {
						el = elm[i];
						if ((parseFloat(el.style.zIndex)-maxZindex)>=0) {
							maxZindex=parseFloat(el.style.zIndex);
						}
					}
					maxZindex++;
					if (objReference.tagName.toUpperCase()!='BODY') {
						if (objReference.style.position == 'absolute')
						{
							objReference.style.zIndex=maxZindex;
							if (objReference.tagName=='IMG') {
								range.deleteContents();
								container.appendChild(objReference);
							}
						}
					}
					range = editor.document.createRange();
					range.setEndAfter(objReference);
					range.setStartAfter(objReference);
					sel.addRange(range);
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// insert table
		/// </summary>
		private void CreateInsertTableButton()
		{
			ToolbarButton btn		= new ToolbarButton("inserttable",true);
			btn.ClientOnClickFunction = "RTB_InsertDefaultTable";
			btn.Title				= _resources.GetString("Toolbar_InsertTable");
			string script		=  
				@"

								function RTB_InsertDefaultTable(editor,htmlmode)
								{
									if (htmlmode) return;
									RTB_InsertTable(editor,TABLEDEFAULTROWS,TABLEDEFAULTCOLUMNS);
								}

				";
			// The defaults are substituted as text when the button is built: TableDefaultRows 3
			// and TableDefaultColumns 4 produce RTB_InsertTable(editor,3,4) in the script.
			script				= script.Replace("TABLEDEFAULTROWS",TableDefaultRows.ToString());
			script				= script.Replace("TABLEDEFAULTCOLUMNS",TableDefaultColumns.ToString());
			btn.ScriptBlock		= script;

			this.AddToToolbar(btn);
		}

		/// <summary>
		/// edit/change cell/table
		/// </summary>
		private void CreateTableEditorButton()
		{
			ToolbarButton btn		= new ToolbarButton("edittable",true);
			btn.ClientOnClickFunction = "button_out(this,'edittable');RTB_EditTable";
			btn.Title				= _resources.GetString("Toolbar_EditTable");
			// The dialog resolves the table from the caret: a text node is first mapped by
			// RTB_mozillaFindParentTag, then a TD, TR or TBODY is walked up three, two or one
			// levels to the table, and anything else ends the function. Only a TD sets
			// RTB_TableCell, which shows the cell section of the dialog.
			string script		= 
				@"
				var RTB_rngMaster;
				var RTB_TableCell=null;
				function RTB_ShowEditTableDialog(editor) {
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					//sel.removeAllRanges();
					var container = range.startContainer;
					if (container.nodeType==3)
						container = RTB_mozillaFindParentTag('table',container);
					var elmTable;
					RTB_TableCell=null;
					switch(container.tagName.toUpperCase())
					{
						case 'TD' :	
							RTB_TableCell=container;
							elmTable=container.parentNode.parentNode.parentNode;
							break;
						case 'TR' :	
							elmTable=container.parentNode.parentNode;
							break;
						case 'TBODY' :	
							elmTable=container.parentNode;
							break;
						case 'TABLE' :	
							elmTable=container;
							break;
						default: return;
					}
 					if(elmTable!=null) {
						document.getElementById('RTB_tableCellPadding').value=elmTable.cellPadding!=null?elmTable.cellPadding:'';
						document.getElementById('RTB_tableCellSpacing').value=elmTable.cellSpacing!=null?elmTable.cellSpacing:'';
						var border = elmTable.style.borderWidth!=''? elmTable.style.borderWidth : elmTable.border;
						document.getElementById('RTB_tableWidth').value=elmTable.style.width!=null?elmTable.style.width:'';
						/*if(elmTable.style.borderColor!='') {
							RTB_setColor(elmTable.style.borderColor,'RTB_tableColorSwatch');
						}*/
						RTB_ClearColorSelection('RTB_tableColorSwatch');
						if (border!=null && border !='' && parseFloat(border)!=0) {
							borderWidthElement= document.getElementById('RTB_tableBorderWidth');
							borderWidthElement.disabled=0;
							borderWidthElement.value=border;
							document.getElementById('RTB_borderEnabled').checked=true;
						}

						document.getElementById('RTB_tableExpand').style.display='inline';
						document.getElementById('RTB_tableColorSwatch').style.display='none'; 
						document.getElementById('RTB_tableCellExpand').style.display='inline';
						document.getElementById('RTB_tableColorSwatchCell').style.display='none'; 
						RTB_ShowCellDialog(editor);
						RTB_showDialog(editor, document.getElementById('RTB_tableDialog'), RTB_EditTableDialogCallback);
					}
				}
				function RTB_ShowCellDialog(rtb_ID) {
					if (RTB_TableCell!=null) 
					{
						document.getElementById('RichTextBox_CellEdit').style.display='block';
						var checkedValue = -1;
						if(RTB_TableCell.align != undefined && RTB_TableCell.align != '')
						{
							switch(RTB_TableCell.align)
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
						if(RTB_TableCell.vAlign != undefined && RTB_TableCell.vAlign != '')
						{

							switch(RTB_TableCell.vAlign)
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
							RTB_setColor(RTB_TableCell.bgcolor,'RTB_tableColorSwatchCell');
						}
						if(objReference.style.backgroundColor!='') {
							RTB_setColor(RTB_TableCell.style.backgroundColor,'RTB_tableColorSwatchCell');
						}*/	
						RTB_ClearColorSelection('RTB_tableColorSwatchCell');	
						document.getElementById('RTB_Cell_Width').value=RTB_TableCell.style.width!=''?RTB_TableCell.style.width:RTB_TableCell.width;
						document.getElementById('RTB_Cell_Height').value=RTB_TableCell.style.height!=''?RTB_TableCell.style.height:RTB_TableCell.height;
					} else {
						document.getElementById('RichTextBox_CellEdit').style.display='none';
					}	
				}
				function RTB_EditTableDialogCallback(editor) {
					editor.contentWindow.focus();
					var sel = editor.contentWindow.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					} else {sel.collapse(editor.contentWindow.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
					sel.removeAllRanges();
					var container = range.startContainer;
					if (container.nodeType==3)
						container = RTB_mozillaFindParentTag('table',container);
					var elmTable;
					switch(container.tagName.toUpperCase())
					{
						case 'TD' :	
							elmTable=container.parentNode.parentNode.parentNode;
							break;
						case 'TR' :	
							elmTable=container.parentNode.parentNode;
							break;
						case 'TBODY' :	
							elmTable=container.parentNode;
							break;
						case 'TABLE' :	
							elmTable=container;
							break;
						default: return;
					}
					if(elmTable!=null) {
						var border =  document.getElementById('RTB_borderEnabled').checked;
						var cellPadding=parseFloat(document.getElementById('RTB_tableCellPadding').value);
						var cellSpacing=parseFloat(document.getElementById('RTB_tableCellSpacing').value);
						var borderWidth=parseFloat(document.getElementById('RTB_tableBorderWidth').value);
						var width=parseFloat(document.getElementById('RTB_tableWidth').value);
						var borderColor=RTB_tableCurrentColor('RTB_tableColorSwatch');
						if(cellPadding>=0) elmTable.cellPadding=cellPadding;
						if(cellSpacing>=0) elmTable.cellSpacing=cellSpacing;

						if(borderColor!=null) {
						elmTable.style.borderWidth=1;
						elmTable.style.borderStyle='solid';
						elmTable.style.borderColor='#'+borderColor;}
						
						if(borderWidth>=0 && border) {
							elmTable.style.borderWidth=borderWidth;
						} else {
							elmTable.style.borderWidth=0;
						}
						if(borderWidth>=0 && elmTable.border != undefined && border)
							elmTable.border=borderWidth;
						else
							elmTable.border=0;

						if(width>0) elmTable.style.width=width;
						if(width>0 && elmTable.width != undefined) elmTable.width=width;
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
						alert('TOOLBARERRORTEXT');
					}
				}
				";
			// In the callback, padding, spacing and width keep their current value when their
			// field is blank or not numeric, because NaN fails every comparison. Border width
			// falls to 0 whenever it is blank or the border checkbox is off. Cell width and height
			// apply only when they parse to zero or more.
			script				= script.Replace("TOOLBARERRORTEXT",ToolbarErrorText);
			script				= script.Replace("RTBID",ClientID);
			btn.ScriptBlock		= script;
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// toggle table edit lines
		/// </summary>
		private void CreateToggleGuidelinesButton()
		{
			ToolbarButton btn		= new ToolbarButton("toggleguidelines",true);
			btn.ClientOnClickFunction = "RTB_ToggleGuidelines";
			btn.Title				= _resources.GetString("Toolbar_ToggleGuidelines");
			// Finds its own button by replacing a trailing 'x5' in the editor name with
			// 'toggleguidelines', then swaps its image by cutting 4 or 9 characters: 'guides.gif'
			// becomes 'guides_over.gif' and back. It then calls RTB_GuideLines, which GetScript
			// supplies when this command or mergecells is enabled.
			btn.ScriptBlock		=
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
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// inserts a row
		/// </summary>
		private void CreateInsertRowButton()
		{
			ToolbarButton btn		= new ToolbarButton("insertrow",true);
			btn.ClientOnClickFunction = "RTB_insertRow";
			btn.Title				= _resources.GetString("Toolbar_InsertTableRow");
			// Inserts a new row below the current one by cloning the current row, placing an empty
			// row with the same number of cells after the clone and removing the existing row, so
			// the cells above keep their content. Outside a table it inserts a one-row table with
			// three empty cells and width 75, that is 25 times 3.
			btn.ScriptBlock		= 
							@"
							function RTB_insertRow(editor,htmlmode)
							{
								if (htmlmode) return;
								editor.focus();
								rtb_ID = editor;
								var sel = editor.getSelection();
								var range;
								if (sel.rangeCount>0) {
									range = sel.getRangeAt(0);
								} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
								sel.removeAllRanges();
								var container = range.startContainer;
								if (container.nodeType==3)
									container = RTB_mozillaFindParentTag('td',container);
								var parentTable;
								switch(container.tagName)
								{
									case 'TR' :
										var parentRow=container;
										var newRow=parentRow.cloneNode(true);
										tr = rtb_ID.document.createElement('tr');
										for (j=0; j < newRow.cells.length; j++) 
										{
											td = editor.document.createElement('td');
											br =editor.document.createElement('br');
											td.appendChild(br);
											tr.appendChild(td);
										}
										parentTable=container.parentNode;
										parentTable.insertBefore(tr,parentRow);
										parentTable.insertBefore(newRow,tr);
										parentTable.removeChild(parentRow);
										range = editor.document.createRange();
										range.setEndBefore(parentTable.firstChild.firstChild.firstChild);
										range.setStartBefore(parentTable.firstChild.firstChild.firstChild);
										sel.addRange(range);
										break;
									case 'TD' :
										var parentRow=container.parentNode;
										var newRow=parentRow.cloneNode(true);
										tr = rtb_ID.document.createElement('tr');
										for (j=0; j < newRow.cells.length; j++) 
										{
											td = rtb_ID.document.createElement('td');
											td.colSpan = newRow.cells[j].colSpan;
											br =rtb_ID.document.createElement('br');
											td.appendChild(br);
											tr.appendChild(td);
										}
										parentTable=container.parentNode.parentNode;
										parentTable.insertBefore(tr,parentRow);
										parentTable.insertBefore(newRow,tr);
										parentTable.removeChild(parentRow);
										range = editor.document.createRange();
										range.setEndBefore(tr.firstChild.firstChild);
										range.setStartBefore(tr.firstChild.firstChild);
										sel.addRange(range);
										break;
									default:
										parentTable = rtb_ID.document.createElement('table');
										parentTable.setAttribute('border',1);
										parentTable.setAttribute('width',25 * 3)							
										tr = rtb_ID.document.createElement('tr');
										for (var j=0; j < 3; j++) 
										{
											td =rtb_ID.document.createElement('td');
											br =rtb_ID.document.createElement('br');
											td.appendChild(br);
											tr.appendChild(td);
										}
										parentTable.appendChild(tr);
										range.deleteContents();
										range.insertNode(parentTable);
										range = editor.document.createRange();
										range.setEndBefore(parentTable.firstChild.firstChild.firstChild);
										range.setStartBefore(parentTable.firstChild.firstChild.firstChild);
										sel.addRange(range);
										return;
								}
							}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// inserts a column
		/// </summary>
		private void CreateInsertColumnButton()
		{
			ToolbarButton btn		= new ToolbarButton("insertcolumn",true);
			btn.ClientOnClickFunction = "RTB_insertColumn";
			btn.Title				= _resources.GetString("Toolbar_InsertTableColumn");
			// In a TD it finds the cell's index by testing which cell of the row intersects a
			// range around it, then in every row replaces the cell at that index with a clone
			// followed by an empty cell, adding a column to its right. A TR appends a cell to each
			// row; outside a table it inserts a three-row, one-column table.
			btn.ScriptBlock		=
								@"
					function RTB_insertColumn(editor,htmlmode)
					{
						if (htmlmode) return;
						rtb_ID = editor;
						editor.focus();
						var sel = editor.getSelection();
						var range;
						if (sel.rangeCount>0) {
							range = sel.getRangeAt(0);
						} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);range = sel.getRangeAt(0);}
						sel.removeAllRanges();
						var container = range.startContainer;
						if (container.nodeType==3)
							container =  RTB_mozillaFindParentTag('td',container);
						switch(container.tagName)
						{
							case 'TR' :																						// IF a table is selected, it adds a new column on the right hand side of the table.
								var parentTable=container.parentNode;
								var rows = parentTable.getElementsByTagName('tr');
								for(x=0; x<rows.length; x++)
								{
									td = editor.document.createElement('td');
									br = editor.document.createElement('br');
									td.appendChild(br);
									rows[x].appendChild(td);
								}
								range = editor.document.createRange();
								range.setEndBefore(parentTable.firstChild.lastChild.firstChild);
								range.setStartBefore(parentTable.firstChild.lastChild.firstChild);
								sel.addRange(range);
								break;
							case 'TD' :
								var parentCell=container;
								var parentRow = container.parentNode;
								var parentTable=container.parentNode.parentNode;
								//DONT know why parentTable.rows.length did't work
								var rows = parentTable.getElementsByTagName('tr');
								range = rtb_ID.document.createRange();
								range.selectNode(parentCell); 
								var i;
								for (i=0;i<parentRow.cells.length;i++) {
									if (range.intersectsNode(parentRow.cells[i]))  {
										break;
									}
								}
								for (j=0; j<rows.length; j++) 
								{
									td = editor.document.createElement('td');
									br = editor.document.createElement('br');
									td.appendChild(br);
									parentCell=rows[j].cells[i];
									newPCell = parentCell.cloneNode(true);
									rows[j].insertBefore(td,parentCell);
									rows[j].insertBefore(newPCell,td);
									rows[j].removeChild(parentCell);
								}
								range = editor.document.createRange();
								range.setEndBefore(rows[0].cells[i+1].firstChild);
								range.setStartBefore(rows[0].cells[i+1].firstChild);
								sel.addRange(range);		
								break;
							default :																				// IF the cursor is not in a table, it acts as if they clicked Insert Table.
								table = rtb_ID.document.createElement('table');
								table.setAttribute('border',1);
								table.setAttribute('width',25)							
								for (var j=0; j < 3; j++) 
								{
									tr = rtb_ID.document.createElement('tr');
									td =rtb_ID.document.createElement('td');
									br =rtb_ID.document.createElement('br');
									td.appendChild(br);
									tr.appendChild(td);
									table.appendChild(tr);
								}								
								range.deleteContents();
								range.insertNode(table);
								range = editor.document.createRange();
								range.setEndBefore(table.firstChild.lastChild.firstChild);
								range.setStartBefore(table.firstChild.lastChild.firstChild);
								sel.addRange(range);
								return;
						}
					}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// deletes a row
		/// </summary>
		private void CreateDeleteRowButton()
		{
			ToolbarButton btn		= new ToolbarButton("deleterow",true);
			btn.ClientOnClickFunction = "RTB_DeleteRow";
			btn.Title				= _resources.GetString("Toolbar_DeleteTableRow");
			// Removes the caret's row. When the row's parent has no TR left afterwards, that
			// parent's parent is removed, which for a TD caret is the table around the emptied
			// TBODY; otherwise the caret moves into the first row.
			btn.ScriptBlock		=
								@"
									function RTB_DeleteRow(editor,htmlmode)
									{
										if (htmlmode) return;
										editor.focus();
										rtb_ID = editor;
										var sel = editor.getSelection();
										var range;
										if (sel.rangeCount>0) {
											range = sel.getRangeAt(0);
										sel.removeAllRanges();
										var container = range.startContainer;
										if (container.nodeType==3)
												container =  RTB_mozillaFindParentTag('td',container);
										switch(container.tagName)
										{
											case 'TR' :	
												var parentTable=container.parentNode;
												parentTable.removeChild(container);
												break;
											case 'TD' :
												var parentRow=container.parentNode;			//Get Parent Row
												var parentTable=container.parentNode.parentNode;
												parentTable.removeChild(parentRow);
												break;
												default : sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0); return;
										}
										if (parentTable.getElementsByTagName('tr').length<1) {
											parentTable.parentNode.parentNode.removeChild(parentTable.parentNode);
										} else {
											range = editor.document.createRange();
												range.setEndBefore(parentTable.firstChild.firstChild.lastChild);
												range.setStartBefore(parentTable.firstChild.firstChild.lastChild);
											sel.addRange(range);
										}
										} else {
											sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);
										}
									}
									";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// deletes a column
		/// </summary>
		private void CreateDeleteColumnButton()
		{
			ToolbarButton btn		= new ToolbarButton("deletecolumn",true);
			btn.ClientOnClickFunction = "RTB_DeleteColumn";
			btn.Title				= _resources.GetString("Toolbar_DeleteTableColumn");
			// For each row, removes the cell at the caret's column index, or the last child when
			// the row is shorter, and drops rows left without a TD; if no rows remain the table is
			// removed as in delete row. Example: caret in column 1 with rows of 3, 3 and 1 cells,
			// and the third row loses its only cell and is removed.
			btn.ScriptBlock		=
				@"
									function RTB_DeleteColumn(editor,htmlmode)
									{
										if (htmlmode) return;
										editor.focus();
										rtb_ID = editor;
										var sel = editor.getSelection();
										var range;
										if (sel.rangeCount>0) {
											range = sel.getRangeAt(0);
										var container = range.startContainer;
										if (container.nodeType==3)
												container =  RTB_mozillaFindParentTag('td',container);
										var parentTable;
										switch(container.tagName)
										{
											case 'TD' :	
												var parentCell=container;
												var parentRow = container.parentNode;
												parentTable=container.parentNode.parentNode;
												//DONT know why parentTable.rows.length did't work
												var rows = parentTable.getElementsByTagName('tr');
												range = rtb_ID.document.createRange();
												range.selectNode(parentCell); 
												var i;
												for (i=0;i<parentRow.cells.length;i++) {
													if (range.intersectsNode(parentRow.cells[i]))  {
														break;
													}
												}
												for(j=0; j<rows.length;j++) {
													if (rows[j].cells.length-1<i) {	
														rows[j].removeChild(rows[j].lastChild);
													} else {
														rows[j].removeChild(rows[j].cells[i]);
													}
													if (rows[j].getElementsByTagName('td').length<1) {
														rows[j].parentNode.removeChild(rows[j]);
													}
												}
												break;
												default :sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0); return;
										}
										if (parentTable.getElementsByTagName('tr').length<1) {
											parentTable.parentNode.parentNode.removeChild(parentTable.parentNode);
										} else {
											range = editor.document.createRange();
												range.setEndBefore(parentTable.firstChild.firstChild.firstChild);
												range.setStartBefore(parentTable.firstChild.firstChild.firstChild);
											sel.addRange(range);
										}
										} else {
											sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);
										}
									}
									";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// merge cells/td
		/// </summary>
		private void CreateMergeCellsButton()
		{
			ToolbarButton btn		= new ToolbarButton("mergecells",true);
			btn.ClientOnClickFunction = "RTB_MergeCells";
			btn.Title				= _resources.GetString("Toolbar_MergeCells");
			// Merges the caret cell with the cell to its right by appending that cell's HTML and
			// adding the column spans, so spans 1 and 2 give one cell spanning 3. In a row's last
			// cell nothing is merged, but the caret still moves to the start of the cell.
			btn.ScriptBlock		=
								@"
				function RTB_MergeCells(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					sel.removeAllRanges();
					var container = range.startContainer;
					if (container.nodeType==3)
							container =  RTB_mozillaFindParentTag('td',container);
					switch(container.tagName)
					{
						case 'TD':
						var parentRow=container.parentNode;			
						var parentTable=container.parentNode.parentNode;
						var cellIndex;
						range = editor.document.createRange();
						range.selectNode(container); 
						for (cellIndex=0;cellIndex<parentRow.cells.length;cellIndex++) {
							if (range.intersectsNode(parentRow.cells[cellIndex]))  {
								break;
							}
						}
						if (cellIndex < parentRow.cells.length-1) { 
							var currColSpan = container.colSpan ; 
							var nextCellColSpan = parentRow.cells[cellIndex+1].colSpan; 
							var mergeCell = parentRow.cells[cellIndex+1]; 
							container.innerHTML = container.innerHTML + mergeCell.innerHTML; 
							container.colSpan = currColSpan+nextCellColSpan;
							parentRow.deleteCell(cellIndex + 1); 					
						} 
						range = editor.document.createRange();
						range.setEndBefore(container.firstChild);
						range.setStartBefore(container.firstChild);	
						sel.addRange(range);
						break;
							default :sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0); return;
					}
					}  else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);}
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// split cells/td
		/// </summary>
		private void CreateSplitCellButton()
		{
			ToolbarButton btn		= new ToolbarButton("splitcell",true);
			btn.ClientOnClickFunction = "RTB_SplitCell";
			btn.Title				= _resources.GetString("Toolbar_SplitCell");
			// A cell spanning several columns gives up one to a new empty cell after it: span 3
			// becomes 2 plus 1. A single-column cell gets a new cell after it, and every other row
			// widens the cell covering the same column position, found from sumColSpan, the
			// column count up to and including the split cell. Example: rows with spans 1,1 and 2;
			// splitting the second cell gives sumColSpan 2, and the other row's cell grows to
			// span 3.
			btn.ScriptBlock		=
				@"
				function RTB_SplitCell(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					var sel = editor.getSelection();
					var range;
					if (sel.rangeCount>0) {
						range = sel.getRangeAt(0);
					sel.removeAllRanges();
					var container = range.startContainer;
					if (container.nodeType==3)
							container =  RTB_mozillaFindParentTag('td',container);
				switch(container.tagName)
				{
					case 'TD':
						var parentRow=container.parentNode;			
						var parentTable=container.parentNode.parentNode;
						var cellIndex;
						range = editor.document.createRange();
						range.selectNode(container); 
						for (cellIndex=0;cellIndex<parentRow.cells.length;cellIndex++) {
							if (range.intersectsNode(parentRow.cells[cellIndex]))  {
								break;
							}
						}
						var currColSpan = container.colSpan;
						var newPCell;
						if (currColSpan > 1) {
							container.colSpan = currColSpan - 1;
							td = editor.document.createElement('td');
							br = editor.document.createElement('br');
							td.appendChild(br);
							newPCell = container.cloneNode(true);
							parentRow.insertBefore(td,container);
							parentRow.insertBefore(newPCell,td);
							parentRow.removeChild(container);
						}
						else {
							var sumColSpan=0;
							for (var i=0; i<parentRow.cells.length&&i<=cellIndex; i++) {
								var cell=parentRow.cells[i];
								sumColSpan += cell.colSpan;
							}
							var rows = parentTable.getElementsByTagName('tr');
							var rowIndex;
							range = editor.document.createRange();
							range.selectNode(parentRow); 
							for (rowIndex=0;rowIndex<rows.length;rowIndex++) {
								if (range.intersectsNode(rows[rowIndex]))  {
									break;
								}
							}
							for (var i=0; i< rows.length;i++) {
								var currentRow = rows[i];
								if (i == rowIndex) {
									td = editor.document.createElement('td');
									br = editor.document.createElement('br');
									td.appendChild(br);
									newPCell = container.cloneNode(true);
									parentRow.insertBefore(td,container);
									parentRow.insertBefore(newPCell,td);
									parentRow.removeChild(container);
								} 
								else {
									var sColl=0;
									var sCollNew=0;
									for (j=0; j<currentRow.cells.length; j++) {
										var cell=currentRow.cells[j];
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
					}
					range = editor.document.createRange();
					range.setEndBefore(newPCell.firstChild);
					range.setStartBefore(newPCell.firstChild);	
					sel.addRange(range);
					break;
						default :sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0); return;
				}
				} else {sel.collapse(editor.document.getElementsByTagName('body')[0].firstChild,0);}
			}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// clean microsoft word content 
		/// </summary>
		private void CreateCleanMSWordButton()
		{
			// control if word button
			ToolbarButton btn		= new ToolbarButton("cleanmsword",true);
			// Runs the markup cleaner over the editor's document; the helper comes from GetScript,
			// which adds it only while this command is enabled.
			btn.ClientOnClickFunction = "RTB_CleanMSWord";
			btn.Title				= _resources.GetString("Toolbar_MSWordClean");
			btn.ScriptBlock		=
				@"
				function RTB_CleanMSWord(editor,htmlmode)
				{
					if (htmlmode) return;
					editor.focus();
					RTB_RemoveMSWordMarkup(editor.document);
				}
				";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// fullscreen
		/// </summary>
		private void CreateFullScreen()
		{
			ToolbarButton btn		= new ToolbarButton("fullscreen",true);
			btn.ClientOnClickFunction = "RTB_FullScreen";
			btn.Title				= _resources.GetString("Toolbar_Full_screen");
			// Climbs eight parents from the element whose id is the editor name to reach the
			// editor's outer table, and stores window position, window size and table size as
			// properties on it so the second click can restore them. The first click moves and
			// resizes the window to the available screen and sizes the table to the viewport,
			// showing the button cell inset; the second reverses all of it. Either way the page
			// scrolls to the table.
			btn.ScriptBlock		=
				@"
				function RTB_FullScreen(editor,htmlmode) {
					var parent = document.getElementById(editor.name);
					var parentTable = parent.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode.parentNode;
					var prefix = editor.name.replace(/_x5$/g,'_fullscreen');
					var button = document.getElementById(prefix);
					if (!parentTable.isSetFullScreen) {
						parentTable.oldX=window.screenX;
						parentTable.oldY=window.screenY;
						parentTable.oldWwidth=window.outerWidth;
						parentTable.oldWheight=window.outerHeight;
						window.moveTo(0,0);
						window.resizeTo(window.screen.availWidth,window.screen.availHeight);						
						if (document.body.clientWidth>parentTable.offsetWidth) {
						document.body.style.overflow = 'hidden';
						editor.document.designMode = 'on';
						}
						parentTable.oldWidth = parentTable.getAttribute('width');
						parentTable.oldHeight = parentTable.getAttribute('height');
						parentTable.setAttribute('height',parseFloat(window.innerHeight));
						parentTable.setAttribute('width',document.body.clientWidth);
						parentTable.isSetFullScreen=true;
						button.parentNode.style.borderStyle='inset';
						button.parentNode.style.borderWidth='2px';
					} else {
						parentTable.setAttribute('height',parentTable.oldHeight);
						parentTable.setAttribute('width',parentTable.oldWidth);
						parentTable.isSetFullScreen=false;
						document.body.style.overflow = 'visible';
						editor.document.designMode = 'on';
						button.parentNode.style.borderStyle='none';
						button.parentNode.style.borderWidth='';
						window.resizeTo(parentTable.oldWwidth,parentTable.oldWheight);
						window.moveTo(parentTable.oldX,parentTable.oldY);
						}
					left = RTB_offsetLeft(parentTable);
					var top = RTB_offsetTop(parentTable);
					document.body.scrollTop=top;
					document.body.scrollLeft=left;
					document.documentElement.scrollTop=top;
					document.documentElement.scrollLeft=left;
				}";
			this.AddToToolbar(btn);
		}

		/// <summary>
		/// paste from microsoft word button, disabled by default
		/// </summary>
		private void CreatePasteMSWordButton()
		{
			// control if word button
			ToolbarButton btn		= new ToolbarButton("pastemsword",true);
			// Built with the RTBID token replaced by the client ID, so the script addresses a
			// paste frame named after this editor; it pastes into that frame, cleans it with
			// RTB_RemoveMSWordMarkup and inserts the frame's HTML at the editor's selection.
			btn.ClientOnClickFunction = "RTB_PasteMSWord";
			btn.Title				= _resources.GetString("Toolbar_MSWordPaste");

			string script		=
				@"
				function RTB_PasteMSWord(editor,htmlmode)
				{
					editor.focus();

					var rngEditor=editor.document.selection.createRange();

					RTBID_PasteBucket.document.designMode = 'On';
					RTBID_PasteBucket.document.open();
					RTBID_PasteBucket.document.write('');
					RTBID_PasteBucket.document.close();
					RTBID_PasteBucket.document.body.contentEditable = 'True';

					var range=RTBID_PasteBucket.document.body.createTextRange();
					range.moveStart('textedit', range.text.length);
					range.collapse(true);
					RTBID_PasteBucket.document.execCommand('Paste', '', null);
					
					// cleanse the content
					RTB_RemoveMSWordMarkup(RTBID_PasteBucket.document);

					rngEditor.pasteHTML(RTBID_PasteBucket.document.body.innerHTML);
					editor.focus();
				}
				";
			script				= script.Replace("RTBID",ClientID);
			btn.ScriptBlock	    = script;
			// Registered disabled, so CreateControls and GetScript both skip it unless
			// EnableItem('pastemsword') is called.
			btn.Enabled			= false;

			this.AddToToolbar( btn );
		}
    

	}
}
