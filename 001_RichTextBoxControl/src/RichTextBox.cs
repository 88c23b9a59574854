namespace RichTextBoxControl {
    using System;
    using System.Configuration;
    using System.Drawing;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using System.Threading;
    using System.Reflection;
    using System.IO;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Security.Principal;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using System.Drawing.Design;
    using RichTextBoxControl.Common;
    using RichTextBoxControl.Designer;

    /// <summary>
    /// The RichTextBox control generates HTML to provide Rich-Text editing facilities on
    /// Internet Explorer version 5.5+ browsers, Netscape 7.1+ browsers and it can be configured
    /// to provide a downlevel message to other versions.
    /// </summary>
    [
        Designer(typeof(RichTextBoxDesigner)),
        ValidationProperty("Text"),
        ToolboxData("<{0}:RichTextBox runat=server></{0}:RichTextBox>"),
        DefaultEvent("Load"),
        TypeConverter(typeof(ColorsConverter))
    ]
    /// <devdoc>
    /// The RichTextBox control generates HTML to provide Rich-Text editing facilities on
    /// Internet Explorer version 5.5+ browsers, Netscape 7.1+ browsers and it can be configured
    /// to provide a downlevel message to other versions.
    /// The <see cref="public System.String Text"><c>Text</c></see> property is read/write and can also be data-bound.
    ///  <para>RichTextBox generates:
    ///  <list type="table">
    ///       <listheader> <term>Client behaviour Base Render for:</term></listheader>
    ///       <item> <term>Down Level Browsers</term> <description>An HTML textarea</description></item>
    ///       <item> <term>Netscape 7.01 and 7.1 Browsers</term> <description>Netscape Mozilla support in 0.0.2-alpha</description></item>       
    ///       <item> <term>Internet Explorer 5.5+ Browsers</term> <description>Full support</description></item>       
    ///  </list>
    ///	<list type="table">
    ///       <listheader><term>Client-side script</term></listheader>
    ///       <item>None</item>
    ///  </list>
    ///	<list type="table">
    ///       <listheader><term>Server-side script</term><description><c>Trancate()</c> and <c>CopyText()</c> functions are always used if <see cref="public System.Boolean WordLimitIsEnabled"><c>WordLimitIsEnabled</c></see> is <c>True</c> otherwise only <c>CopyText()</c> will be used.</description></listheader>
    ///       <item>Yes</item>
    ///  </list>
    ///	<list type="table">
    ///       <listheader><term>Browsers Supported</term></listheader>
    ///       <item><term>Netscape 7.01 and 7.1 Browsers</term><description>Netscape Mozilla listed for informational purpose. Only <c>Text</c> with word counter work for all Netscape browsers.</description></item>       
    ///       <item><term>Internet Explorer 5.5</term><description>Basic support, no toolbar support.</description></item>
    ///       <item><term>Internet Explorer 6.0+</term><description>Full support.</description></item>
    ///  </list>
    ///  </para>
    ///  <para>Namespace:  <see cref="RichTextBoxControl" /></para>
    /// </devdoc>
    ///	<example> 
    ///  <code lang="C#" >
    ///  void Page_Load(object sender, System.EventArgs e)
    ///   {
    ///       SimpleRich1.LoadHtml(Server.MapPath("") + @"HTML Files\test2.html");
    ///   }
    ///  </code>
    ///	</example>
    public class RichTextBox : WebControl, INamingContainer, IPostBackDataHandler, IPostBackEventHandler {

        private const string _codeCopyrightStart = "\n\n<!-- ======= This page contains code that is Copyright Contoso Software 2002-2003 ========\n     ==== You may not copy it without permission from Contoso Software ===== -->\n";
        private const string _codeCopyrightEnd = "\n<!-- ======= This page contains code that is Copyright Contoso Software 2002-2003 ====== -->\n";
        
        private const string _imageType = "gif";

        //beginning + end of script block to promote forward compatibility to XHTML
        private const string _scriptStart = "<script language=\"JavaScript\" type=\"text/javascript\" ><!-- \n";
        private const string _scriptEnd = " //-->\n</script>\n";
        //end

        //Start and end tags for the created files
        private const string _contentHeader = "<!-- RichTextBox content starts -->";
        private const string _contentFooter = "<!-- RichTextBox content ends -->";
        private const string _netPageHeader = "<%@ Page Language='C#' %>\r\n";
        private const string _netControlHeader = "<%@ Control Language='C#' %>\r\n";

        private Hashtable _buttonImageFlags = new Hashtable();
        private Hashtable _commandIsEnabled = new Hashtable();
        private Hashtable _commandTitle = new Hashtable();
        private bool _debug = false;
        private RichTextBoxControl.Common.IToolbar toolbar;
        private AssemblyResourceManager _resources;
        private RTBUrlReplacer _urlReplacer;

        /// <devdoc>
        /// Keys for the events stored in the Events list.
        /// </devdoc>
        private static readonly object TextChangedEvent = new Object();
        private static readonly object TextSavedEvent = new Object();

        /// <devdoc>
        /// <para>OnChange fires when the text in the RichTextBox changes</para>
        /// </devdoc>
        public event TextChangedEventHandler TextChange {
            add { Events.AddHandler(TextChangedEvent, value); }
            remove { Events.RemoveHandler(TextChangedEvent, value); }
        }

        /// <devdoc>
        /// <para>OnChange fires when the text in the RichTextBox changes</para>
        /// </devdoc>
        protected virtual void OnTextChange(EventArgs e) {
            if (Events != null) {
                TextChangedEventHandler onTextChangedHandler = (TextChangedEventHandler)Events[TextChangedEvent];
                if (onTextChangedHandler != null) {
                    onTextChangedHandler(this, e);
                }
            }
        }

        /// <devdoc>
        /// <para>OnSave fires when the saved RichTextBox</para>
        /// </devdoc>
        public event SavedEventHandler TextSave {
            add { Events.AddHandler(TextSavedEvent, value); }
            remove { Events.RemoveHandler(TextSavedEvent, value); }
        }

        /// <devdoc>
        /// <para>OnSave fires when the saved RichTextBox</para>
        /// </devdoc>
        protected virtual void OnTextSave(EventArgs e) {
            if (Events != null) {
                SavedEventHandler onTextSavedHandler = (SavedEventHandler)Events[TextSavedEvent];
                if (onTextSavedHandler != null) {
                    onTextSavedHandler(this, e);
                }
            }
        }

        /// <devdoc>
        /// <para>Initializes a new instance of the <see cref="RichTextBox"/> class.</para>
        /// </devdoc>
        public RichTextBox() {
            _resources = new AssemblyResourceManager();
            SetToolbarDefaults();
            SetPropertyDefaults();
            toolbar = GetToolbar();
            SetDebugFlag();
        }

        private IToolbar GetToolbar() {
            if (!IsIE) {
                return new NSToolbar(ViewState, _resources);
            } else {
                return new MSToolbar(ViewState, _resources);
            }
        }

        #region Event Handlers

        /// <devdoc>
        /// <para>OnInit fires when the RichTextBox loads</para>
        /// </devdoc>
        protected override void OnInit(System.EventArgs e) {
			base.OnInit(e);
        }

        #endregion

        #region File Manipulation Helpers

        /// <summary>
        /// Reads a file into a string. If the file doesn't exist, 
        /// it is created and a RichTextBox content header and footer added.
        /// </summary>
        /// <param name="fileName">Relative path to the file to read or create</param>
        /// <returns>A rtbstring containing whatever is within the two RichTextBox comments</returns>
        private string GetContent(string fileName) {
			string fullFileName = MapPathSecure(fileName) ;
			if (!System.IO.File.Exists(fullFileName)) {
				CreateNewFile(fullFileName);
				return "";
			}

			CheckFileAccess(fullFileName);
			string fullFileText = GetFullFileText(fullFileName);

			Regex r = new Regex(@"\w", RegexOptions.Singleline);
			if (!r.IsMatch(fullFileText)) {
				AddContentBreaker(fullFileName);
				return fullFileText;
			}
			
			int end = 0;
			if ((end = fullFileText.IndexOf(_contentFooter)) == -1) {
				throw new RichTextBoxException
					(string.Format("RichTextBox cannot save to the destination file {0} as it is not empty, and does not contain the tags " +
							"<!-- RichTextBox content starts --> and <!-- RichTextBox content ends --> within which the content will be saved. " +
							"Either add these comments to the file, or remove all content from the file.", fullFileName));
			}

			int begin = 0;
			if ((begin = fullFileText.IndexOf(_contentHeader)) == -1) {
				throw new RichTextBoxException
					(string.Format("RichTextBox cannot save to the destination file {0} as it is not empty, and does not contain the tags " +
						"<!-- RichTextBox content starts --> and <!-- RichTextBox content ends --> within which the content will be saved. " +
						"Either add these comments to the file, or remove all content from the file.", fullFileName));
			}

			return fullFileText.Substring(begin + _contentHeader.Length, end - begin - _contentHeader.Length);
		}

		private string GetFullFileText(string fullFileName) {
			using (StreamReader sr = new System.IO.StreamReader(fullFileName, Encoding.UTF8)) {
				return sr.ReadToEnd();
			}			
		}

		/// <summary>
		/// Checks to see the file is writable by the ASPNET user. Throws a description exception if the file is read-only for any reason.
		/// </summary>
		/// <param name="fullFileName">Full path to the file to inspect</param>
		private void CheckFileAccess(string fullFileName) {
			string error = string.Format("Before this page can save file entries to the hard drive, you need to give ASP.NET write " + 
						"permission to the file {0}. ", fullFileName);
			FileStream stream = null;

			if ((File.GetAttributes(fullFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
				throw new RichTextBoxException(error + "To do this, right-click on it in Explorer, select Properties, " + 
					"and uncheck the Read-only property.");
			}

			try {
				stream = File.OpenWrite(fullFileName);
			} catch (UnauthorizedAccessException) {
				throw new RichTextBoxException(error + "To do this, right-click on it in Explorer, select Properties, " +
					"then Security, and give the ASPNET account Write access.");
			} finally {
				if (stream != null) {
					stream.Close();
				}
			}
		}

		private void AddText(FileStream fs, string value) {
			using(StreamWriter sw = new StreamWriter(fs, Encoding.UTF8)) {
				sw.Write(value);
			}
		}
		
		/// <summary>
		/// Creates a new empty file, if required creating the folder, and gives the file the content tags.
		/// </summary>
		/// <param name="fullFileName">Full path to the file to create.</param>
		private void CreateNewFile(string fullFileName) {
			string fullFolder = "";
			try {
				fullFolder = Path.GetDirectoryName(fullFileName);
				if (!Directory.Exists(fullFolder)) {
					Directory.CreateDirectory(fullFolder);
				}
				AddContentBreaker(fullFileName);
			} catch (UnauthorizedAccessException) {
				throw new RichTextBoxException(string.Format("RichTextBox cannot create file {0}. You need to give ASP.NET write " +
					"permission to folder {1}. To do this, right-click on it in Explorer, select Properties, then Security, and give the ASPNET account Write access.", fullFileName, fullFolder));
			}
		}

		private void AddContentBreaker(string fullFileName) {

			using (FileStream fs = File.Create(fullFileName)) {
				string extension = Path.GetExtension(fullFileName);

				switch (extension) {
					case ".aspx":
						AddText(fs, _netPageHeader + _contentHeader + _contentFooter);
						break;
					case ".ascx":
						AddText(fs, _netControlHeader + _contentHeader + _contentFooter);
						break;
				}
			}
		}

		#endregion 

		private void ProcessEditableFiles(bool isSave) {
			ProcessFile(AspxFileName, isSave);
			ProcessFile(AscxFileName, isSave);
		}

		/// <summary>
		/// Processes either read or writing for a .aspx or .ascx file.
		/// </summary>
		/// <param name="fileName">The path to the fill to either read or save to.</param>
		/// <param name="isSave">Should the file be read, or saved.</param>
		private void ProcessFile(string fileName, bool isSave) {
			if (!(fileName.Length > 0)) {
				return;
			}
			if (isSave) {
				SaveFile(fileName);
			} else {
				TextRaw = GetContent(fileName);
			}
		}

		/// <summary>
		/// Saves the current contents of the RichTextBox to the file specified.
		/// </summary>
		/// <param name="fileName">Relative path to the file to be saved into.</param>
		private void SaveFile(string fileName) {
			string fullFileName = MapPathSecure(fileName);
			CheckFileAccess(fullFileName);
			string fullFileText = GetFullFileText(fullFileName);

			Regex r = new Regex(_contentHeader + ".*" + _contentFooter , RegexOptions.Singleline);
			string newFullFileText = r.Replace(fullFileText, m => _contentHeader + Text + _contentFooter);
			
			//The old backup is deleted first, because System.IO.File.Move always throws an exception if the new file already exists
			if (File.Exists(fullFileName + ".old")) {
				File.Delete(fullFileName + ".old");
			}
			File.Move(fullFileName, fullFileName + ".old");
			using (FileStream fs = File.Create(fullFileName)) {
				fs.Seek(0, SeekOrigin.Begin);
				AddText(fs, newFullFileText);
			}
		}

		private void Log(string title, string message) {
			if (_debug) {
				HttpContext.Current.Trace.Write(title, message);
			}
		}

		private void Log(string message) {
			Log("RichTextBox", message);
		}

		/// <summary>
		/// Absolutises a web page path relative to the web root, by appending the web root as required.
		/// </summary>
		/// <param name="path">A string containing a web page path.</param>
		/// <returns></returns>
		private string ProcessWebPath(string path) {
			
			if (!path.EndsWith("/")) {
				path = path + "/";
			}
			
			return ProcessUrl(path);
		}

		/// There'a a bug in the ASP.NET code that is used to process images and other URLs in user controls - the root path is not processed.
		/// This method corrects that by appending the application root in such cases.
		private string ProcessUrl(string url) {
			if ((url.StartsWith("~/")) && (HttpContext.Current != null)) {
				url = url.Substring(1);
				string fullAppPath = HttpContext.Current.Request.ApplicationPath;
				if (fullAppPath != "/") {
					url = fullAppPath + url;
				}
			} 
			return url;
		}

		private CultureInfo LocalizationUICulture {
			get {
				switch (this.UICultureBehavior) {
					case CultureBehavior.CustomCulture:
						return this.Culture;
					case CultureBehavior.ClientUICulture:
						if ((this.Page.Request.UserLanguages != null) && (this.Page.Request.UserLanguages.Length > 0)) {
							try {
								return CultureInfo.CreateSpecificCulture(this.Page.Request.UserLanguages[0]);
							} catch (ArgumentException) {
								return Thread.CurrentThread.CurrentUICulture;
							}
						} else {
							return Thread.CurrentThread.CurrentUICulture;
						}
					case CultureBehavior.ServerCurrentCulture:
						return Thread.CurrentThread.CurrentCulture;
					default:
						return Thread.CurrentThread.CurrentUICulture;
				}
			}
		}

		private void DisableAllToolbarItems() {
			string[] commands = new string[_commandIsEnabled.Keys.Count];
			_commandIsEnabled.Keys.CopyTo(commands, 0);
			DisableToolbarItems(commands);
		}
        
		private void EnableAllToolbarItems() {
			string[] commands = new string[_commandIsEnabled.Keys.Count];
			_commandIsEnabled.Keys.CopyTo(commands, 0);
			EnableToolbarItems(commands);
		}

  		private void EnableToolbarItems(string[] items) {
			foreach (string item in items) {
				EnableToolbarItem(item.ToLower(new CultureInfo("en-US", true)));
			}
		}

		private void DisableToolbarItems(string[] items) {
			foreach (string item in items) {
				DisableToolbarItem(item.ToLower(new CultureInfo("en-US", true)));
			}
		}

		/// <summary>
		/// Creates the an iframe tag to set Designmode=On for the RichTextBox
		/// </summary>
		/// <returns>A table tag with an iframe tag inside.</returns>
		private Control GetEditor() {
			
			Table metaTable = new System.Web.UI.WebControls.Table();

			metaTable.CellPadding = 0;
			metaTable.CellSpacing = 0;
			metaTable.Width = new Unit("100%");
			metaTable.Height = new Unit("100%");
			metaTable.BorderColor = EditorBorderColor;
			metaTable.BorderWidth = EditorBorderWidth;
			metaTable.BorderStyle = EditorBorderStyle;
			
			//Browsers other than IE also need the border set through CSS attributes

			if (!IsIE) {
				metaTable.Style.Add("border-color", EditorBorderColor.Name);
				metaTable.Style.Add("border-width", EditorBorderWidth.Value.ToString()); 
				metaTable.Style.Add("border-style", EditorBorderStyle.ToString());
			}

			TableRow metaRow = new TableRow();
			metaRow.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;
			metaRow.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			metaTable.Controls.Add(metaRow);

			TableCell metaCell = new TableCell();
			metaCell.Height = new Unit("100%");
			metaRow.Controls.Add(metaCell);

			PlaceHolder control = new PlaceHolder();

			if (RichEditingIsAvailable) {

				HtmlGenericControl iframe = new HtmlGenericControl();			
				iframe.TagName = "iframe";
				iframe.ID = this.ClientID + "_x5";
                iframe.Attributes.Add("name", this.ClientID + "_x5");

				iframe.Attributes.Add("isEnableWordsCounter", WordLimitIsEnabled.ToString().ToLower());
				if (WordLimitIsEnabled) {
					iframe.Attributes.Add("WordsLimit", WordLimitCount.ToString());
				}

				if (HttpContext.Current.Request.IsSecureConnection)
					iframe.Attributes.Add("src", "/richtextbox_ssl.gif");

                string size = IsIE ? "99%" : "100%";
                iframe.Attributes.Add("width", size);
                iframe.Attributes.Add("height", size);
				iframe.Attributes.Add("onblur", "CopyData" + this.ClientID + "();");
				iframe.Attributes.Add("style", "Background:white;");
				control.Controls.Add(iframe);

				AddTextArea(control, "HtmlBox");
			} else {
				switch (DownlevelMode) {
					case DownlevelMode.Document:
						metaCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
						control.Controls.Add(new LiteralControl((string)ViewState["Text"]));
						HtmlGenericControl hiddenField0 = new HtmlGenericControl();
						hiddenField0.TagName = "input";
						hiddenField0.ID = this.ClientID;
						hiddenField0.Attributes.Add("name", this.UniqueID);
						hiddenField0.Attributes.Add("type", "hidden");
						hiddenField0.Attributes.Add("value", (string)ViewState["Text"]);
						control.Controls.Add(hiddenField0);

						break;
					case DownlevelMode.Message:
						metaCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;
						control.Controls.Add(new LiteralControl(GetDownlevelMessage()));
						HtmlGenericControl hiddenField1 = new HtmlGenericControl();
						hiddenField1.TagName = "input";
						hiddenField1.ID = this.ClientID;
						hiddenField1.Attributes.Add("name", this.UniqueID);
						hiddenField1.Attributes.Add("type", "hidden");
						hiddenField1.Attributes.Add("value", (string)ViewState["Text"]);
						control.Controls.Add(hiddenField1);
						break;

					case DownlevelMode.TextArea:
						if (Enabled) {
							AddTextArea(control);
						} else {
							metaCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
							control.Controls.Add(new LiteralControl((string) ViewState["Text"]));
							
							HtmlGenericControl hiddenField = new HtmlGenericControl();
							hiddenField.TagName = "input";
							hiddenField.ID = this.ClientID;
							hiddenField.Attributes.Add("name", this.UniqueID);
							hiddenField.Attributes.Add("type", "hidden");
							hiddenField.Attributes.Add("value", (string) ViewState["Text"]);
							control.Controls.Add(hiddenField);
						}
						break;
				}
			}
            
			if (RichEditingIsAvailable) {
				metaCell.Attributes.Add("style", "vertical-align: top");
			}
			metaCell.Controls.Add(control);

			return metaTable;
		}

		private void AddTextArea(Control control) {
			AddTextArea(control, "");
		}

		private void AddTextArea(Control control, string postprefix) {
			HtmlGenericControl textArea = new HtmlGenericControl();
			textArea.TagName = "textarea";
			textArea.ID = this.ClientID + postprefix;
			textArea.Attributes.Add("name", this.UniqueID + postprefix);

			if (postprefix.Length < 1) {
				textArea.Attributes.Add("wrap", "virtual");
				textArea.Attributes.Add("rows", DownlevelRows.ToString());
				textArea.Attributes.Add("cols", DownlevelCols.ToString());
				if (WordLimitIsEnabled) {
					textArea.Attributes.Add("WordsLimit", WordLimitCount.ToString());
				}
			} else {
				textArea.Attributes.Add("class", EditorHtmlModeCssClass);
				string size = IsIE ? "99%" : "100%";
                textArea.Attributes.Add("style", string.Format("width:{0};font-size:10pt;font-family: Courier New, Courier;display:none", size));
				textArea.Attributes.Add("onchange", string.Format("RTB_fromHTMLView(\'{0}\')", this.ClientID));
			}

			textArea.InnerText = (string)ViewState["Text"];
			control.Controls.Add(textArea);
		}

        /// <summary>
        /// Gets the hidden field whose value tell the form whether any changes occured on RichTextBox.
        /// </summary>
		private Control GetHiddenField() {
			HtmlGenericControl hiddenField = new HtmlGenericControl();
			
			hiddenField.TagName = "input";
			hiddenField.Attributes.Add("name", this.UniqueID);
			hiddenField.EnableViewState = false;
            if (_debug)
            {
                hiddenField.Attributes.Add("type", "text");
            }
            else
            {
                hiddenField.Attributes.Add("type", "hidden");
            }
			hiddenField.ID = this.ClientID;
			
			Log("RichTextBox", "GetHiddenField (" + hiddenField.ID + ")");

			if (((string)ViewState["Text"]).Length == 0) {
				hiddenField.Attributes.Add("value", "<p>&nbsp;</p>");
			} else {
				hiddenField.Attributes.Add("value", (string)ViewState["Text"]);
			}

			return hiddenField;
		}

		/// <summary>
        /// Gets the content of TableRow element used for rendering Status Bar.
		/// </summary>
        /// <param name="htmlBoxLabel">Text of hat appers on the checkbox.</param>
		private Control GetStatusBarRow(string htmlBoxLabel) {
            TableRow statusBarContentRow = new TableRow();
            if (!Enabled) return statusBarContentRow;


            TableCell containerCell = new TableCell();
            containerCell.Width = new Unit("100%");
            containerCell.HorizontalAlign = HtmlOptionHorizontalAlign;
            statusBarContentRow.Controls.Add(containerCell);

            Table mainTable = new Table();

            TableRow statusBarCell = new TableRow();
            mainTable.HorizontalAlign = HtmlOptionHorizontalAlign;
            statusBarCell.HorizontalAlign = HorizontalAlign.Center;
            if (HtmlOptionBackColor != Color.Empty) {
                containerCell.BackColor = mainTable.BackColor = statusBarCell.BackColor = HtmlOptionBackColor;
            }
			//this is the word count
            statusBarCell.Controls.Add(GetWordsLimitLabel());
			//this is the 'html box checkbox'
            statusBarCell.Controls.Add(GetHtmlSettingButton(htmlBoxLabel));
            mainTable.Controls.Add(statusBarCell);
            containerCell.Controls.Add(mainTable);

			return statusBarContentRow;
		}

        /// <summary>
        /// Gets options Cell using specified background color.
        /// </summary>
        private TableCell GetOptionCell() {
			TableCell optionCell = new TableCell();

			if (HtmlOptionBackColor != Color.Empty) {
				optionCell.BackColor = HtmlOptionBackColor;
			}
			optionCell.HorizontalAlign = HorizontalAlign.Center;
			return optionCell;
		}

        /// <summary>
        /// Gets option cell used for toggling between standard and HTML edit-box.
        /// </summary>
        /// <param name="htmlBoxLabel">Text on the checkbox.</param>
		private Control GetHtmlSettingButton(string htmlBoxLabel) {
			TableCell settingCell = GetOptionCell();

			if (RichEditingIsAvailable) {
				if (!this.HtmlOptionIsEnabled) {
					return settingCell;
				}
				
					
				HtmlGenericControl optionCheckBox = new HtmlGenericControl("input");
				optionCheckBox.Attributes.Add("type", "checkbox");
				optionCheckBox.Attributes.Add("onclick", "RTB_ChangeMode_" + this.ClientID + "(" + this.ClientID + "_x5,'" + this.ClientID + "_toolbar',this.checked," +  ToolbarAutoHideIsEnabled.ToString().ToLower(new CultureInfo("en-US", true)) +  ");" + this.ClientID + "_x5.focus();");				
				optionCheckBox.ID = this.ClientID + "_ShowHTML";
				optionCheckBox.EnableViewState = false;
				
				LiteralControl optionLabel = new LiteralControl();
				optionLabel.Text = "<label unselectable=on class=\"" + this.HtmlOptionTextCssClass + "\"" + " for='" + this.ClientID + "_ShowHTML'>" + htmlBoxLabel + "</label>";
	
				if (HtmlOptionHorizontalAlign == HorizontalAlign.Right) {
					settingCell.Controls.Add(optionLabel);
					settingCell.Controls.Add(optionCheckBox);
				} else {
					settingCell.Controls.Add(optionCheckBox);
					settingCell.Controls.Add(optionLabel);
				}				
			}
				return settingCell;
		}
        
        /// <summary>
        /// Gets the words limit label.
        /// </summary>
        /// <returns></returns>
		private Control GetWordsLimitLabel() {
			TableCell wordLimitCell = GetOptionCell();

			if (HtmlOptionBackColor != Color.Empty) {
				wordLimitCell.BackColor = HtmlOptionBackColor;
			}

            if (WordLimitIsEnabled) {
				wordLimitCell.ID = this.ClientID + "_wordsLimitRow";
				wordLimitCell.HorizontalAlign = HorizontalAlign.Center;

				Label wordsLimitTextLabel = new Label();
				wordsLimitTextLabel.Text = this.WordsLimitText;
				wordsLimitTextLabel.EnableViewState = false;

				Label wordCounterLabel = new Label();
				wordCounterLabel.ID = this.ClientID + "_wordCounter";
				wordCounterLabel.Text = "-";

				wordLimitCell.Controls.Add(wordsLimitTextLabel);
				wordLimitCell.Controls.Add(wordCounterLabel);
			}
			return wordLimitCell;
		}

		#region Color Helpers
		private string GetHexColor(Color col) {
			return ColorTranslator.ToHtml(col);
		}
		#endregion

		#region Client Script
        /* ******************** */
        /* Client Script Region */
        /* ******************** */


        /// <summary>
        /// Gets the script that changed button image while MouseOver event occurred.
        /// </summary>
        /// <returns></returns>
		private string GetScript_ButtonMouseOver() {
			if (!this.ButtonRolloversAreEnabled || this.ButtonType == ButtonType.Button) {
				return "";
			}
			
			StringBuilder sb = new StringBuilder (500);
			sb.Append("function button_over(eButton,command)\n");
			sb.Append("{\n");
			sb.Append("eButton.src = '" + ButtonImagePath + "' + command + '_over.gif';\n");
			sb.Append("}\n");

			return sb.ToString();
		}

        /// <summary>
        /// Gets the script that changed button image while MouseOut event occurred.
        /// </summary>
        /// <returns></returns>
		private string GetScript_ButtonMouseOut() {
			if (!this.ButtonRolloversAreEnabled || this.ButtonType == ButtonType.Button) {
				return "";
			}
			
			StringBuilder sb = new StringBuilder (500);
			sb.Append("function button_out(eButton,command)\n");
			sb.Append("{");
			sb.Append("if (!eButton.select)\n");
			sb.Append("eButton.src = '" + ButtonImagePath + "' + command + '.gif';\n");
			sb.Append("}\n");

			return sb.ToString();
		}

        /// <summary>
        /// Gets the script that changed button image while MouseClick event occurred.
        /// </summary>
        /// <returns></returns>
		private string GetScript_ButtonMouseClick() {
			if (!this.ButtonRolloversAreEnabled || this.ButtonType == ButtonType.Button) {
				return "";
			}
			
			StringBuilder sb = new StringBuilder (1000);
			sb.Append("function button_onclick(eButton,editorID){\n");
			sb.Append("eButton.select=true;");
			sb.Append("RTB_SetToolbarItems(editorID);");
			sb.Append("}\n");

			return sb.ToString();
		}

        /// <summary>
        /// Gets script calling handled command.
        /// </summary>
        /// <returns>string. Message with generated script, method name changed to ClientId of control for unambiguity</returns>
		private string GetScript_Command() {
			StringBuilder sb = new StringBuilder (200);
			sb.Append("function RTB_EditDocument" + this.ClientID + "(command,arg)\n");
			sb.Append("{\n");

			// '<body>' means the current formatting is BODY and has to be cleared
			sb.Append("if (arg == '<body>')\n");
			sb.Append("{\n");
			sb.Append(this.ClientID + "_x5.document.execCommand('formatBlock','','Normal');\n");
			sb.Append(this.ClientID + "_x5.document.execCommand('removeFormat');\n");
			sb.Append("return;\n");
			sb.Append("}");
            
            // check if command calls for applyStyle
			sb.Append("if (command == 'style')\n");
			sb.Append("{\n");
			sb.AppendFormat("ApplyStyle_{0}(arg);\n", ClientID);
			sb.Append("return;\n");
			sb.Append("}");

            // check if command calls for image menu
            sb.Append("if (command == 'imagemenu')\n");
            sb.Append("{\n");
            sb.AppendFormat("InsertImageFromMenu_{0}('{1}' + arg);\n", this.ClientID,this.ImageMenuPath);
            sb.Append("return;\n");
            sb.Append("}");

            // check if html mode is true
			sb.Append("if (");
			sb.Append(this.ClientID);
			sb.Append("_HtmlIsVisible)\n");
			sb.Append("{\n");
			sb.Append("alert('" + HttpUtility.JavaScriptStringEncode(ToolbarErrorText) + "');\n");
			sb.Append("return;\n");
			sb.Append("}\n");
			sb.Append(this.ClientID + "_x5.focus();\n");

			sb.Append("if (arg=='removeFormat') {command=arg;arg=null}\n");
			sb.Append("if (arg==null)\n");
			sb.Append(this.ClientID + "_x5.document.execCommand(command);\n");
			sb.Append("else\n");
			sb.Append(this.ClientID + "_x5.document.execCommand(command,'',arg);\n");
			//return focus to control
			sb.Append(this.ClientID + "_x5.focus();\n");
			sb.Append("}\n");
			sb.Append("\n");
			return sb.ToString();
		}

        /// <summary>
        /// Gets script used for inserting images.
        /// </summary>
        /// <returns></returns>
		private string GetScript_ImageInsertion() {
			StringBuilder sb = new StringBuilder (575);

			sb.Append("function insertImage" + this.ClientID + "()\n");
			sb.Append("{\n");
			sb.Append("if (");
			sb.Append(this.ClientID);
			sb.Append("_HtmlIsVisible){alert('" + HttpUtility.JavaScriptStringEncode(ToolbarErrorText) + "');\n");
			sb.Append("return;\n");
			sb.Append("}\n");
			sb.Append(this.ClientID + "_x5.focus();\n");

			sb.Append(this.ClientID + "_x5.document.execCommand('InsertImage','1','');\n");
			sb.Append("}\n");

			return sb.ToString();
		}

        /// <summary>
        /// Gets script for inserting images from the image menu by specified path.
        /// </summary>
        /// <returns></returns>
        private string GetScript_InsertImageFromMenu() {
            StringBuilder sb = new StringBuilder (200);

            sb.Append("function InsertImageFromMenu_" + this.ClientID + "(arg)\n");
            sb.Append("{\n");
            sb.Append("if (");
            sb.Append(this.ClientID);
            sb.Append("_HtmlIsVisible){alert('" + HttpUtility.JavaScriptStringEncode(ToolbarErrorText) + "');\n");
            sb.Append("return;\n");
            sb.Append("}\n");
            sb.Append(this.ClientID + "_x5.focus();\n");

            sb.Append(this.ClientID + "_x5.document.execCommand('InsertImage','',arg);\n");
            sb.Append("}\n");

            return sb.ToString();
        }

        /// <summary>
        /// Gets string that represent script for initializing Editor
        /// </summary>
        /// <returns></returns>
		private string GetScript_Initialization() {
			return "RTB_Setup_" + this.ClientID + "(" + this.ClientID + "_x5,document.getElementById('" + this.ClientID + "'));";
		}

        /// <summary>
        /// Gets string that represent script for formatting 
        /// </summary>
        /// <returns></returns>
		private string GetScript_SetStyle() {
			StringBuilder sb = new StringBuilder (400);
			
                sb.Append("function ApplyStyle_" + this.ClientID + "(cssclass)\n");
                sb.Append("{\n");

                // Start by clearing formatting from the selected text (or the insertion point for subsequent typing)
                sb.Append(this.ClientID + "_x5.document.execCommand('removeFormat');\n");
                // Remove any formatting from the selected text if it's a Heading tag
                sb.Append(this.ClientID + "_x5.document.execCommand('formatBlock','','Normal');\n");
                // if they are selecting anything other than "No Css Class", then apply the style

                sb.Append("if (cssclass != '')\n");
                sb.Append("{;\n");
                //Apply the style to the currently selected range
                sb.Append("sel = " + this.ClientID + "_x5.document.selection.createRange();\n");
                sb.Append("html = '<font class=\\'' + cssclass + '\\'>' + sel.htmlText + '</font>';\n");
                sb.Append("sel.pasteHTML(html);\n");
                //Move the focus back to the editor
                sb.Append(this.ClientID + "_x5.focus();\n");
                sb.Append("}\n");
                sb.Append("}\n");

			return sb.ToString();
        }
		#endregion

		private bool ItemEnabled(string name) {
			bool itemEnabled = false;
			name = name.ToLower(new CultureInfo("en-US", true));
			Hashtable buttons = (Hashtable)ViewState["CommandIsEnabled"];
			
			object o = buttons[name];
			
			if (o != null) {
				itemEnabled = bool.Parse(o.ToString());
			}

			return itemEnabled;
		}

        /// <summary>
        /// Gets javascript that preload images used within javascript snippets. 
        /// Used for overcoming rollover images delay. 
        /// </summary>
        /// <returns></returns>
		private string GetScript_ButtonImagePreload() {
			if (!Enabled) {
				return "";
			}

			if (!this.ButtonRolloversAreEnabled) {
				return "";
			}

			if (this.ButtonType == ButtonType.Button) {
				return "";
			}
							
			StringBuilder scripts = new StringBuilder(2500);
			StringBuilder jsParameters = new StringBuilder(2500);
			
			string layoutText = this.ToolbarLayout.Replace(":" , ",");
			string[] layout = layoutText.Split(',');

			foreach (string item in layout) {

				ToolbarElement te = toolbar[item];

				if ((te != null) && (toolbar.CommandIsInLayout(item)) && (te.Enabled)) {
					
					if (te is ToolbarButton) {
						string name = te.Name.ToLower(new CultureInfo("en-US", true));
						scripts.Append("image" + name + " = new Image();\n");
						scripts.Append("image" + name + ".src = \"" + this.ButtonImagePath + name + ".gif\";\n");
						if (name.ToLower(new CultureInfo("en-US", true)) != "separator") {
							scripts.Append("image" + name + "o = new Image();\n");
							scripts.Append("image" + name + "o.src = \"" + this.ButtonImagePath + name + "_over.gif\";\n");
						}
					}

					if (te.EditorQueryCommand.Length > 0) {
						jsParameters.AppendFormat("new Array('{0}_{1}','{2}'),", this.ClientID, te.Name, te.EditorQueryCommand);
					}
				}
			}
			
			Page.RegisterArrayDeclaration(this.ClientID + "_toolbarItems", jsParameters.ToString().TrimEnd(','));
			return scripts.ToString();
		}

		private void EnsureFormTagParent() {
			string parentId = "";

			for (Control p = Parent; p != null; p = p.Parent) {
                if (p.GetType().ToString() == "System.Web.UI.HtmlControls.HtmlForm")
                {
					parentId = p.ClientID;
				}
			}

			if (parentId.Length == 0) {
				throw new RichTextBoxException(_resources.GetString("Error_RequireFormTag"));
			}
		}

		private string GetDownlevelMessage() {
			StringBuilder message = new StringBuilder(500);
			message.Append("<p align=center>\n");
			message.Append("<table border=0 width=80%><tr><td valign=middle><strong>\n");
			message.Append(this.DownlevelMessage);
			message.Append("<br /></strong>\n");
			message.Append("</td></tr></table>");
			message.Append("</p>");
			return message.ToString();
		}

		private Control CreateControls() {

			PlaceHolder control = new PlaceHolder();
			control.Controls.Clear();
            
			// Create the control (but inhereit its height, width and border)

			// Create Status bar at the beginning.
			if (HtmlOptionVerticalAlign == VerticalAlign.Top) {
				control.Controls.Add(GetStatusBarRow(HtmlOptionText));
			}

			TableRow toolbarTR = new TableRow();
			toolbarTR.ID = this.ClientID + "_toolbar";
			TableCell toolbarTD = new TableCell();
			if (RichEditingIsAvailable && Enabled) {
				toolbarTD.BackColor = ToolbarBackColor;
				toolbarTR.Controls.Add(toolbarTD);
				toolbarTD.Controls.Add(toolbar.CreateControls(this.ClientID));
			}
            
			TableRow editorRow = new TableRow();
			TableCell editorCell = new TableCell();
			editorRow.Controls.Add(editorCell);
			editorCell.Controls.Add(GetEditor());
			editorCell.Height = new Unit("100%");
            
			// Deside where to place toolbar.
			if (ToolbarVerticalAlign == VerticalAlign.Top) {
				if (ToolbarIsEnabled && RichEditingIsAvailable) {
					control.Controls.Add(toolbarTR);
				}

				if (HtmlOptionVerticalAlign == VerticalAlign.Middle) {
					control.Controls.Add(GetStatusBarRow(HtmlOptionText));
				}

				control.Controls.Add(editorRow);
			} else {
				control.Controls.Add(editorRow);

				if (HtmlOptionVerticalAlign == VerticalAlign.Middle) {
					control.Controls.Add(GetStatusBarRow(HtmlOptionText));
				}

				if (ToolbarIsEnabled && RichEditingIsAvailable) {
					control.Controls.Add(toolbarTR);
				}
			}

			if (HtmlOptionVerticalAlign == VerticalAlign.Bottom) {
				control.Controls.Add(GetStatusBarRow(HtmlOptionText));
			}

			if (!this.Visible) {
				foreach (Control i in control.Controls) {
					i.Visible = false;
				}
			}

			return control;
		}

		private void SetDebugFlag() {
		    if (HttpContext.Current != null) {

		        object debugSetting = HttpContext.Current.Request.QueryString["richtextboxdebug"];
		        if (debugSetting != null) {
		            try {
		                _debug = Boolean.Parse(debugSetting.ToString());
		                RTBLicensing.SetDebugFlag(_debug);
		            } catch {}
		        }
		    }
		}

		#region Property Helpers

		private string GetDefaultButtonImagePath() {
			string imagePath = ConfigurationSettings.AppSettings["RichTextBoxButtonImagePath"];
			if (imagePath == null || imagePath == "") {
				return ProcessWebPath("~/images/standard/");
			} else {
				return ProcessWebPath(imagePath);
			}
		}
		
		/// <summary>
		/// Sets the default property values for the control.
		/// </summary>
		private void SetPropertyDefaults() {
			ViewState["ImageUploadPath"] = "~/uploadimg/";
			ViewState["BorderColor"] = Color.Empty;
			ViewState["BorderWidth"] = new Unit("0px");
			ViewState["BorderStyle"] = BorderStyle.Solid;
			ViewState["ButtonCssClass"] = "";
			ViewState["ButtonImageWidth"] = 23;
			ViewState["ButtonImageHeight"] = 22;
			ViewState["ButtonImagePath"] = GetDefaultButtonImagePath();
			ViewState["ButtonsRolloversAreEnabled"] = true;
			ViewState["ButtonType"] = ButtonType.Image;
			ViewState["ColorPickerPath"] = "";
			ViewState["CommandIsEnabled"] = _commandIsEnabled;
			ViewState["CommandTitle"] = _commandTitle;
			ViewState["DownlevelCols"] = 100;
			ViewState["DownlevelRows"] = 20;
			ViewState["DownlevelMode"] = DownlevelMode.TextArea;
			ViewState["EditorBorderColor"] = Color.Empty;
			ViewState["EditorBorderWidth"] = 0;
			ViewState["EditorBorderStyle"] = System.Web.UI.WebControls.BorderStyle.Solid;
			ViewState["EditorHtmlModeCss"] = "";
			ViewState["EditorWysiwygModeCss"] = "";
			ViewState["EmoticonImagePath"] = "http://www.asp.net/Forums/skins/default/images/emotions/";
			ViewState["EmoticonList"] = new string[] {"emotion-13.gif",
														 "emotion-12.gif",
														 "emotion-14.gif",
														 "emotion-7.gif",
														 "emotion-9.gif" ,
														 "emotion-8.gif",
														 "emotion-10.gif",
														 "emotion-11.gif",
														 "emotion-2.gif",
														 "emotion-6.gif",
														 "emotion-1.gif",
														 "emotion-3.gif",
														 "emotion-4.gif",
														 "emotion-5.gif"
			};
			ViewState["Enabled"] = true; // picked up by the property
			ViewState["Focus"] = false;
			ViewState["FontColors"] = new Color[] {Color.Black,
													  Color.Gray,
													  Color.DarkGray,
													  Color.LightGray,
													  Color.White,
													  Color.Aquamarine,
													  Color.Blue,
													  Color.Navy,
													  Color.Purple,
													  Color.DeepPink,
													  Color.Violet,
													  Color.Pink,
													  Color.DarkGreen,
													  Color.Green,
													  Color.YellowGreen,
													  Color.Yellow,
													  Color.Orange,
													  Color.Red,
													  Color.Brown,
													  Color.BurlyWood,
													  Color.Beige
			};
			ViewState["FontList"] = "Arial,Arial Black,Comic Sans MS,Courier New,Georgia,Impact,Lucida Console,Palatino Linotype,Tahoma,Times New Roman,Trebuchet MS,Verdana".Split(',');
			ViewState["FontSizeList"] = "1,2,3,4,5,6".Split(',');
			ViewState["Height"] = new Unit("300");
			ViewState["HelpUrl"] = ProcessUrl("~/help.aspx");
			ViewState["HtmlOptionBackColor"] = Color.Empty;
			ViewState["HtmlOptionHorizontalAlign"] = HorizontalAlign.Right;
			ViewState["HtmlOptionIsEnabled"] = true;
			ViewState["HtmlOptionTextCssClass"] = "";
			ViewState["HtmlOptionVerticalAlign"] = VerticalAlign.Bottom;
			ViewState["HtmlOutputChangeAbsoluteURLsToRelative"] = true;
			ViewState["HtmlOutputUseLowerCase"] = true;
			ViewState["HtmlOutputUseNumericCharacterReferences"] = true;
			ViewState["HtmlOutputStripJavaScript"] = true;
			ViewState["ImageList"] = new string[]{};
			ViewState["ImageNames"] = new string[]{};
			ViewState["InsertList"] = new string[]{};
			ViewState["InsertNames"] = new string[]{};
   			ViewState["ImageMenuPath"] = ProcessWebPath("~/images");
			ViewState["HyperlinkList"] = new string[]{};
			ViewState["HyperlinkNames"] = new string[]{};
            ViewState["MenuCssClass"] = "";
			ViewState["ParagraphList"] = "<body>,<h1>,<h2>,<h3>,<h4>,<h5>,<h6>,<dir>,<menu>,<pre>,<address>".Split(',');
			ViewState["PasteAction"] = PasteMode.Normal;
			ViewState["ReturnKeyBehavior"] = BreakMode.ParagraphBreak;
			ViewState["StyleNames"] = new string[]{};
			ViewState["StyleList"] = new string[]{};
			ViewState["Symbols"] = "&#162;,&#163;,&#165;,&#166;,&#169;,&#174;,&#176;,&#177;,&#183;,&#171;,&#187;,&#188;,&#189;,&#190;,&#247;,&#8224;,&#8225;,&#8364;,&#8482;".Split(',');
			ViewState["TableDefaultColumns"] = 3;
			ViewState["TableDefaultRows"] = 3;
			ViewState["Text"] = "";
			ViewState["ToolbarAutoHideIsEnabled"] = true;
			ViewState["ToolbarBackColor"] =	Color.FromArgb(239, 239, 222);
			ViewState["ToolbarBorderColor"] = Color.Empty;
			ViewState["ToolbarBorderWidth"] = 0;
			ViewState["ToolbarBorderStyle"] = BorderStyle.Solid;
			ViewState["ToolbarIsEnabled"] = true;
			ViewState["ToolbarLayout"] ="stylemenu,paragraphmenu,fontmenu,fontsizemenu,fontforecolormenu,fontforecolorpicker,fontbackcolormenu,fontbackcolorpicker:bold,italic,underline,superscript,subscript,strikethrough,separator,leftjustify,centerjustify,rightjustify,fullyjustify,separator,numberedlist,bullets,outdent,indent,separator,cut,copy,paste,separator,undo,redo,fullscreen,separator,insertflash,insertmedia,separator,insertimage,insertimagemenu,insertlink,removelink,insertrule,print,help:save,edittable,inserttable,insertrow,insertcolumn,deleterow,deletecolumn,toggleguidelines,mergecells,splitcell,symbolmenu,hyperlinkmenu,insertmenu,emoticonmenu,insertdate,inserttime,removeformatting,selectall,separator,absolutelyposition,bringforwards,movebackwards,separator,cleanmsword,pastemsword";
   			ViewState["ToolbarSeparatorImageWidth"] = 5;
			ViewState["ToolbarSeparatorImageHeight"] = 22;
			ViewState["ToolbarSpacing"] = 1;
			ViewState["ToolbarHorizontalAlign"] = HorizontalAlign.Left;
			ViewState["ToolbarVerticalAlign"] = VerticalAlign.Top;
			ViewState["Visible"] = true; // picked up by the property
			ViewState["Width"] = new Unit("100%");
        }

		/// <summary>
		/// Sets the default values that make up the toolbar.
		/// </summary>
		private void SetToolbarDefaults() {
			_commandIsEnabled["fullscreen"] = true;
			_commandIsEnabled["superscript"] = true;
			_commandIsEnabled["subscript"] = true;
			_commandIsEnabled["strikethrough"] = true;
			_commandIsEnabled["undo"] = true;
			_commandIsEnabled["redo"] = true;
			_commandIsEnabled["insertrule"] = true;
			_commandIsEnabled["print"] = true;
			_commandIsEnabled["help"] = true;
			_commandIsEnabled["bold"] = true;
			_commandIsEnabled["cut"] = true;
			_commandIsEnabled["copy"] = true;
			_commandIsEnabled["deleterow"] = true;
			_commandIsEnabled["deletecolumn"] = true;
			_commandIsEnabled["emoticonmenu"] = true;
			_commandIsEnabled["fontmenu"] = true;
			_commandIsEnabled["fontforecolormenu"] = true;
			_commandIsEnabled["fontforecolorpicker"] = true;
			_commandIsEnabled["fontbackcolormenu"] = true;
			_commandIsEnabled["fontbackcolorpicker"] = true;
			_commandIsEnabled["hyperlinkmenu"] = true;
			_commandIsEnabled["insertlink"] = true;
			_commandIsEnabled["edittable"] = true;
			_commandIsEnabled["inserttable"] = true;
			_commandIsEnabled["insertrow"] = true;
			_commandIsEnabled["insertcolumn"] = true;
			_commandIsEnabled["insertdate"] = true;
			_commandIsEnabled["inserttime"] = true;
			_commandIsEnabled["insertmenu"] = true;
			_commandIsEnabled["paragraphmenu"] = true;
			_commandIsEnabled["stylemenu"] = true;
			_commandIsEnabled["fontsizemenu"] = true;
			_commandIsEnabled["indent"] = true;
            _commandIsEnabled["insertimagemenu"] = true;
			_commandIsEnabled["insertimage"] = true;
			_commandIsEnabled["numberedlist"] = true;
			_commandIsEnabled["bullets"] = true;
			_commandIsEnabled["italic"] = true;
			_commandIsEnabled["centerjustify"] = true;
			_commandIsEnabled["leftjustify"] = true;
			_commandIsEnabled["rightjustify"] = true;
			_commandIsEnabled["outdent"] = true;
			_commandIsEnabled["paste"] = true;
			_commandIsEnabled["save"] = true;
			_commandIsEnabled["underline"] = true;
			this._commandIsEnabled["separator"] = true;
			_commandIsEnabled["symbolmenu"] = true;
			_commandIsEnabled["toggleguidelines"] = true;
			_commandIsEnabled["mergecells"] = true;
			_commandIsEnabled["splitcell"] = true;
			_commandIsEnabled["removeformatting"] = true;
			_commandIsEnabled["selectall"] = true;
			_commandIsEnabled["absolutelyposition"] = true;
			_commandIsEnabled["bringforwards"] = true;
			_commandIsEnabled["movebackwards"] = true;
			_commandIsEnabled["cleanmsword"] = true;
			_commandIsEnabled["pastemsword"] = true;
			_commandIsEnabled["removelink"] = true;
			_commandIsEnabled["fullyjustify"] = true;
			_commandIsEnabled["insertmedia"] = true;
			_commandIsEnabled["insertflash"] = true;
		}

		/// <summary>
		/// Enables/Disables controls shown in the toolbar.
		/// </summary>
		private void SetEnabled() {
			Hashtable items = (Hashtable)this.ViewState["CommandIsEnabled"];
			foreach (object key in items.Keys) {
				string name = key.ToString();

				bool enabled = ItemEnabled(name);
				if (enabled) {
					toolbar.EnableItem(name);
				} else {
					toolbar.DisableItem(name);
				}
			}
		}

		/// <summary>
		/// Sets the titles of each control shown in the toolbar.
		/// </summary>
		private void SetTitles() {
			Hashtable items = (Hashtable)ViewState["CommandTitle"];
			foreach (object key in items.Keys) {
				string name = key.ToString();
				object title = items[name.ToLower(new CultureInfo("en-US", true))];

				if (title != null) {
					toolbar.SetTitle(name, title.ToString());
				}
			}
		}
		#endregion
		
	#region Client Script Methods
        /* ******************************* */
        /* Client Script Methods Region */
        /* ******************************* */

		/// <summary>
		/// Registers scripts to all the control's client-side events
		/// </summary>
		private void RenderStartUpSupportedScript() {
			StringBuilder startup = new StringBuilder();
			startup.Append(_codeCopyrightStart);
			startup.Append(_scriptStart);
			startup.AppendFormat("RTB_InitializeEvent(document.getElementById('{0}'));", this.ClientID);
			startup.Append(_scriptEnd);
			startup.Append(_codeCopyrightEnd);

			Page.RegisterStartupScript(this.ClientID, startup.ToString());
		}

        /// <summary>
        /// Registers the supported script.
        /// </summary>

		private void RenderSupportedScript() {
			Page.RegisterClientScriptBlock("RTB_ButtonEvent", 
				_codeCopyrightStart +
				_scriptStart +
				RichTextBoxScript.GetScript_Supported()	+ //The client-side script to render Primitive Editor(oly word counter)
				_scriptEnd + 
				_codeCopyrightEnd);
		}
		
        /// <summary>
        /// Registers the startup script.
        /// </summary>
		private void RenderStartupScript() {
			Page.RegisterClientScriptBlock("RTB_ButtonEvent", 
					_codeCopyrightStart +
					_scriptStart + 
						  RichTextBoxScript.GetScript_InitializeEvent(this.ToolbarIsEnabled && this.Enabled) +
						  RichTextBoxScript.GetScript_WordCounter() +
						  RichTextBoxScript.GetScript_WordsSetting() +
					_scriptEnd
	+ 
					_codeCopyrightEnd);

				
			StringBuilder innerScript = new StringBuilder();
			innerScript.Append(GetScript_Initialization());
			innerScript.Append("RTB_moveCursorToStart('RTBID_x5');");
			innerScript.Append( GetScript_OnKeyDown() );

			if (Enabled) {
				if (ToolbarIsEnabled) {			
					innerScript.Append(GetScript_ButtonImagePreload());
				}
				innerScript.Append("fr=document.getElementById('RTBID_x5'); if (fr.contentWindow) fr.contentWindow.document.body.onpaste = onPaste_RTBID; else fr.document.body.onpaste = onPaste_RTBID;\n");
				
				innerScript.Append("RTB_InitializeEvent(document.getElementById('RTBID_x5'));\n"); 

				if (HtmlOptionIsEnabled) {
					innerScript.Append(@"
						if (document.all) {
							if (fr.contentWindow)
								fr.contentWindow.document.body.onload = function (){RTBID_SetChk();RTB_CalculateWordsCount(document.getElementById('RTBID_x5'));};
							else
								fr.document.body.onload = function (){RTBID_SetChk();RTB_CalculateWordsCount(document.getElementById('RTBID_x5'));};
						} else {
							RTBID_SetChk();
							RTB_CalculateWordsCount(document.getElementById('RTBID_x5'));
						}");

				}
			} else {
				innerScript.Append(@"
					if (document.all) {
						if (document.getElementById('RTBID_x5').document.designMode=='on')
							document.getElementById('RTBID_x5').document.designMode = 'Off';
					} else {
						if (document.getElementById('RTBID_x5').contentDocument.designMode=='on')
							document.getElementById('RTBID_x5').contentDocument.designMode = 'Off';
					}
				");
			}

			string obfuscatedScript = ObfuscateScript(innerScript.ToString());
			obfuscatedScript = obfuscatedScript.Replace("RTBID", this.ClientID);
			
			// Apply the startup script to the client browser
			obfuscatedScript = _codeCopyrightStart + _scriptStart + obfuscatedScript + _scriptEnd + _codeCopyrightEnd;
			Page.RegisterStartupScript("RTBstartup" + this.ClientID, obfuscatedScript);

			if (GetScript_SetFocus().Length > 0) {
				Page.RegisterStartupScript("RTBstartup", "<script>" + this.GetScript_SetFocus() + "</script>");
			}
          }

        /// <summary>
        /// Gets the script that handles OnKeyDown event.
        /// </summary>
        /// <returns></returns>
		private string GetScript_OnKeyDown() {
			string innerScript = "";
			innerScript = @"
					if (document.all) {
						fr = document.getElementById('RTBID_x5');
						if (fr.contentWindow)
							fr.contentWindow.document.onkeydown = RTB_onKeyDown_RTBID;
						else
							fr.document.onkeydown = RTB_onKeyDown_RTBID;
					} else {
						document.getElementById('RTBID_x5').contentWindow.addEventListener('keydown', RTB_onKeyDown_RTBID, true);
					}";

			innerScript = innerScript.Replace("RTBID" , this.ClientID );

			return innerScript;

		}

		private string GetScript_SetFocus() {
			if (this.Focus) {
				return "_RTB_InitialFocusElement=" + this.ClientID + "_x5;";
			} else {
				return "";
			}
		}

		/// <summary>
		/// Registers all the contents of the RichTextBoxScript.js client-side file.
		/// </summary>
		private void RenderScriptMethods() {

			/* Client-side script method registration area */
			
			StringBuilder innerScript = new StringBuilder();

			innerScript.Append( RichTextBoxScript.ChangeUrl(HtmlOutputChangeAbsoluteURLsToRelative) );
			innerScript.Append(GetScript_ButtonMouseOver());					// Changes button image while MouseOver event    
			innerScript.Append(GetScript_ButtonMouseOut());						// Changes button image while MouseOut event   
			innerScript.Append(GetScript_ButtonMouseClick());					// Changes button image while MouseClick event    
			innerScript.Append(RichTextBoxScript.CopyData(this.ClientID));		// Methods for handling client-side copy of textbox 
			innerScript.Append(RichTextBoxScript.TrancateData(this.ClientID, this.WordLimitCount , this.WordLimitIsEnabled ));	// Methods for trancating editor text to specific number of words.
			innerScript.Append(RichTextBoxScript.OnKeyDown(this.ClientID, ReturnKeyBehavior == BreakMode.LineBreak ));  // Registers client-side keydown event
			if (PasteAction == PasteMode.StripFormatting) {
				HttpBrowserCapabilities browser = HttpContext.Current.Request.Browser;
				if (browser.MajorVersion >= 6) {
					innerScript.Append( RichTextBoxScript.OnPaste(this.ClientID) ); 
				} else { 
					innerScript.Append( RichTextBoxScript.OnPasteIE5(this.ClientID) ); 
				} 
			} else { 
				innerScript.Append( RichTextBoxScript.OnPasteStripScript(this.ClientID) );
			} 
			
			innerScript.Append(RichTextBoxScript.HtmlMode(this.ClientID));		// Handles the HTML-Mode button
			innerScript.Append(RichTextBoxScript.SetChk(this.ClientID));	    // Set Checkbox checked
			innerScript.Append(RichTextBoxScript.GetScript_SetupFunction(this.ClientID, this.EditorWysiwygModeCss, this.Enabled, this.Focus));
			innerScript.Append(RichTextBoxScript.GetScript_HTMLSetting(this.ClientID, this.Focus));

			/* Client-side script registration required to support toolbar */
			
			string script = ProcessScript(innerScript.ToString());
			script = _codeCopyrightStart + _scriptStart + script + _scriptEnd + _codeCopyrightEnd;
			Page.RegisterClientScriptBlock("RTBmethods" + this.ClientID, script);
			

            /* Register toolbar scripts */
			if (Enabled && ToolbarIsEnabled) {
				Hashtable items = toolbar.GetScript();
				foreach (object o in items.Keys) {

					string innerScriptItem = items[o.ToString()].ToString();
					innerScriptItem = ProcessScript(innerScriptItem);

					innerScriptItem = _scriptStart + innerScriptItem + _scriptEnd;

					Page.RegisterClientScriptBlock(o.ToString(), innerScriptItem); 
				}
			}

			/* Other client-side script method registration area */
			
			innerScript = new StringBuilder();

			// The focus must be here, because the contents of this method are inserted into a <SCRIPT DEFER> setTimeout("<here>",...
	        innerScript.Append("var _RTB_InitialFocusElement=null;");
			// End of focus
		
			innerScript.Append( RichTextBoxScript.GetScriptStripping() );
			
			if (ReturnKeyBehavior == BreakMode.ParagraphBreak ) {
				innerScript.Append(RichTextBoxScript.ProcessReturn());
			}

			innerScript.Append(RichTextBoxScript.CheckTag());
			innerScript.Append( RichTextBoxScript.GetScript_InitializeCaret(this.Focus) );
			innerScript.Append( RichTextBoxScript.Format(this.ToolbarErrorText) );
			
			script = ProcessScript(innerScript.ToString());
			script = _codeCopyrightStart + _scriptStart + script + _scriptEnd + _codeCopyrightEnd;
			Page.RegisterClientScriptBlock("RTB_Functions", script);


			Page.RegisterClientScriptBlock("RTB_Focus", "<script defer>setTimeout(\"if(_RTB_InitialFocusElement==null||typeof(_RTB_InitialFocusElement)=='undefined') {window.focus();} else {_RTB_InitialFocusElement.focus();}\", 1000);</script>");
		}

		private string ProcessScript(string script) {
			script = script.Replace("\t","").Replace("\n\n","\n");
			return ObfuscateScript(script);
				
		}

		private string ObfuscateScript(string s) {
			if (_debug) {
				return s.Replace("\n", "\n");
			} else {
				return s;
			}
        }
        #endregion

        /// <devdoc>
		/// Public reference for the Text property with XML/XHTML entities.
        /// </devdoc>
		[Bindable(true), Browsable(false), Category("Misc")]
        public string TextXhtml
        {
            get { return Text; }
        }

        /// <devdoc>
		/// Enables or disables the WordsLimit RichTextBox.
        /// </devdoc>
		[Bindable(true), Description("Specifies whether the WordsLimit should be enabled or not"), DefaultValue(false), Category("Behavior")]
        public bool	WordLimitIsEnabled
        {
            get
            {
                object o = ViewState["WordLimitIsEnabled"];
                return ((o == null) ? false : (bool)o);
            }
            set { ViewState["WordLimitIsEnabled"] = value; }
        }

        /// <devdoc>
		/// Get or Set the WordsLimitText property pane.
		/// </devdoc>
		[Bindable(true), Description("Specifies the text before word counter"), DefaultValue(""), Category("Appearance")]
        public string WordsLimitText
        {
            get
            {
                object o = ViewState["WordsLimitText"];
                return (o == null) ? "" : (string)o;
            }
            set { ViewState["WordsLimitText"] = value; }
        }

        /// <devdoc>
		/// Get or Set the WordLimitCount property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies a words limit"), DefaultValue(1000), Category("Appearance")]
        public int WordLimitCount
        {
            get
            {
                object o = ViewState["WordLimitCount"];
                return ((o == null) ? 1000 : (int)o);
            }
            set { ViewState["WordLimitCount"] = value; }
        }

        /// <devdoc>
		/// Gets or sets the path to the aspx file that contains the content you want to put in this contoller.
        /// </devdoc>
		[Bindable(true), Description("Specifies a aspx file to edit"), DefaultValue(""), Category("Appearance")]
        public string AspxFileName {
			get {
				object text = ViewState["AspxName"];
				return (text == null) ? "" : (string) text;
			}
			set {ViewState["AspxName"] = GetEditedFileName(value, ".aspx"); }
		}
        
        /// <devdoc>
		/// Get or Set the path to the ascx file that contains the content you want to put in this contoller.
        /// </devdoc>
        [Bindable(true), Description("Specifies a ascx file to edit"), DefaultValue(""), Category("Appearance")]
		public string AscxFileName {
			get {
				object text = ViewState["AscxName"];
				return (text == null) ? "" : (string) text;
			}
			set {ViewState["AscxName"] = GetEditedFileName(value, ".ascx"); }
		}

        //Forces the given extension onto the file name, replacing any other extension.
		private string GetEditedFileName(string value, string extension) {
			string newValue = value;
			if (newValue.Trim().Length > 0) {
				string ext = Path.GetExtension(newValue);
				if (ext.Length == 1) 
				    newValue += extension;
				else if (ext != extension) {
					newValue = value.Substring(0, value.LastIndexOf(Path.GetFileName(value))) +
						Path.GetFileNameWithoutExtension(value) + extension;
				}
			}
			return newValue;
		}

       /// <devdoc>
		/// Get or Set the Visible property pane.
       /// </devdoc>
		[Bindable(true), Description("Specifies whether the RichTextBox is visible"), Category("Behavior")]
		public override bool Visible	{
			get { return (bool)ViewState["Visible"]; }
			set {
				base.Visible = value;
				ViewState["Visible"] = value;
			}
		}

        /// <devdoc>
		/// Get or Sets the property Enabled property pane.
        /// </devdoc>
		[Category("Behavior")]
		public override bool Enabled	{
			get { return Boolean.Parse(ViewState["Enabled"].ToString()); }
			set {
				ViewState["Enabled"] = value;
				base.Enabled = value;
			}
		}

        /// <devdoc>
		/// Get or Sets the ReturnKeyBehavior property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies whether the Return key inserts paragraph breaks or line breaks into the document"), Category("Behavior")]
		public BreakMode ReturnKeyBehavior	{
			get { return (BreakMode)ViewState["ReturnKeyBehavior"]; }
			set { ViewState["ReturnKeyBehavior"] = value; }
		}

        /// <devdoc>
		/// Get or Set the TableDefaultRows property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the default number of rows for a new table"), Category("Behavior")]
		public int TableDefaultRows {
            get { return Int32.Parse(ViewState["TableDefaultRows"].ToString()); }
			set { ViewState["TableDefaultRows"] = value; }
		}

        /// <devdoc>
		/// Get or Set the TableDefaultColumns property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the default number of columns for a new table"), Category("Behavior")]
		public int TableDefaultColumns {
            get { return Int32.Parse(ViewState["TableDefaultColumns"].ToString()); }
			set { ViewState["TableDefaultColumns"] = value; }
		}

        /// <devdoc>
		/// return the client-side iframe ID for use inside client-side methods such as drag and drop, so that you know where you are dragging to.
        /// </devdoc>
		[Bindable(true), Description("Returns the client-side ID for the editor iframe"), Category("Misc"), Browsable(false)]
		public string EditorClientID {
			get { return this.ClientID + "_x5"; }
		}

        /// <devdoc>
		/// Get or Set the InsertList property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the text or HTML items that can be inserted using the Insert menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] InsertList {
			get { return (string[])ViewState["InsertList"]; }
			set { ViewState["InsertList"] = value; }
		}

        /// <devdoc>
		/// Property Get or Set InsertNames
        /// </devdoc>
        [Bindable(true), Description("Specifies the descriptive names of the text/HTML items that can be inserted using the Insert menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] InsertNames {
			get { return (string[])ViewState["InsertNames"]; }
			set { ViewState["InsertNames"] = value; }
		}

        /// <devdoc>
		/// Property Get or Set EmoticonList
        /// </devdoc>
        [Bindable(true), Description("Specifies the filenames of a series of emoticon images"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
        public string[] EmoticonList {
			get { return (string[])ViewState["EmoticonList"]; }
			set { ViewState["EmoticonList"] = value; }
		}

        /// <devdoc>
		/// Property Get or Set EmoticonNames
        /// </devdoc>
        [Bindable(true), Description("Specifies the descriptive names for emoticons that are used in the Emoticon menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] EmoticonNames {
			get {
				if (ViewState["EmoticonNames"] == null) {
					return _resources.GetStringArray("Emoticon_Angel", "Emoticon_Angry", "Emoticon_Devil", "Emoticon_Confused",
													 "Emoticon_Crying", "Emoticon_Disappointed","Emoticon_Embarrassed", 
													 "Emoticon_Hot", "Emoticon_OpenMouth", "Emoticon_Sad", "Emoticon_Smiley", "Emoticon_Surprised",
													 "Emoticon_TongueOut", "Emoticon_Winking" );
				
				} else {
					return (string[])ViewState["EmoticonNames"];
				}
			}
			set { ViewState["EmoticonNames"] = value; }
		}

        /// <devdoc>
		/// Property Get or Set HyperlinkList
        /// </devdoc>
        [Bindable(true), Description("Specifies a series of URLs that are applied using the Links menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] HyperlinkList {
			get { return (string[])ViewState["HyperlinkList"]; }
			set { ViewState["HyperlinkList"] = value; }
		}

        /// <devdoc>
		/// Property Get or Set HyperlinkNames
        /// </devdoc>
        [Bindable(true), Description("Specifies the text for the hyperlinks on the Links menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
     	public string[] HyperlinkNames {
			get { return (string[])ViewState["HyperlinkNames"]; }
			set { ViewState["HyperlinkNames"] = value; }

		}

        /// <devdoc>
		/// Get or Set the PasteMode property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies any processing applied to text that is pasted into the editor"), Category("Behavior")]
		public PasteMode PasteAction {
			get { return (PasteMode)ViewState["PasteAction"]; }
			set { ViewState["PasteAction"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOutputChangeAbsoluteURLsToRelative property pane.
        /// </devdoc>
        [Bindable(true), Description("Configures the editor to output HTML with relative image and hyperlink URLs"), Category("Behavior")]
        public bool HtmlOutputChangeAbsoluteURLsToRelative {
            get { return Boolean.Parse(ViewState["HtmlOutputChangeAbsoluteURLsToRelative"].ToString()); }
			set { ViewState["HtmlOutputChangeAbsoluteURLsToRelative"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOutputUseLowerCase property pane.
        /// </devdoc>
        [Bindable(true), Description("Configures the editor to output lower case HTML"), Category("Behavior")]
        public bool HtmlOutputUseLowerCase {
            get { return Boolean.Parse(ViewState["HtmlOutputUseLowerCase"].ToString());}
			set { ViewState["HtmlOutputUseLowerCase"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOutputUseNumericCharacterReferences property pane.
        /// </devdoc>
        [Bindable(true), Description("Configures the editor to output 7bit-only characters in the HTML"), Category("Behavior")]
        public bool HtmlOutputUseNumericCharacterReferences {
            get { return Boolean.Parse(ViewState["HtmlOutputUseNumericCharacterReferences"].ToString()); }
			set { ViewState["HtmlOutputUseNumericCharacterReferences"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOutputStripScript property pane.
        /// </devdoc>
        [Bindable(true), Description("Configures the editor to output html stripped of script content"), Category("Behavior")]
        public bool HtmlOutputStripJavaScript {
            get { return Boolean.Parse(ViewState["HtmlOutputStripJavaScript"].ToString()); }
            set { ViewState["HtmlOutputStripJavaScript"] = value; }
        }

        /// <devdoc>
		/// Get or Set the URL to the images on the Images menu
        /// </devdoc>
        [Bindable(true), Description("Specifies the URL path to the images on the Images menu"), Category("Appearance")]
        public string ImageMenuPath
        {
			get { return ViewState["ImageMenuPath"].ToString(); }
			set { ViewState["ImageMenuPath"] = ProcessWebPath(value); }
		}

        /// <devdoc>
		/// Get or Set the url to the uploaded images
        /// </devdoc>
        [Bindable(true), Description("Specifies the URL path to the upload images"), Category("Appearance")]
		public string ImageUploadPath {
			get {
				string text = (string) ViewState["ImageUploadPath"];
				return (text == null) ? "~/uploadimg/" : text;
			}
			set { ViewState["ImageUploadPath"] = ProcessWebPath(value); }
		}

        /// <devdoc>
		/// Gets or sets the URL to the ImageUpload.aspx form
        /// </devdoc>
        [Bindable(true), Description("Specifies the location of the ImageUpload.aspx form"), Category("Appearance")]
		public string ImageUploadUrl {
			get {
				string text = (string) ViewState["UploadImageUrl"];
				return (text == null) ? "imageUpload.aspx" : text;
			}
			set { ViewState["UploadImageUrl"] = ProcessUrl(value); }
		}
#region Toolbar Properties

        /// <devdoc>
		/// Get or Set the CssImageWidth property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the width, in pixels, of each of the buttons on the toolbar when image buttons are enabled"), Category("Appearance")]
		public int ButtonImageWidth {
			get { return Int32.Parse(ViewState["ButtonImageWidth"].ToString()); }
			set { ViewState["ButtonImageWidth"] = value; }
		}

        /// <devdoc>
		/// Get or Set the CssImageHeight property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the height, in pixels, of each of the buttons on the toolbar when image buttons are enabled"), Category("Appearance")]
		public int ButtonImageHeight {
			get { return Int32.Parse(ViewState["ButtonImageHeight"].ToString()); }
			set { ViewState["ButtonImageHeight"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarVerticalAlign property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies where the toolbar appears in relation to the editable area"), Category("Layout")]
		public System.Web.UI.WebControls.VerticalAlign ToolbarVerticalAlign {
			get { return (System.Web.UI.WebControls.VerticalAlign)ViewState["ToolbarVerticalAlign"]; }
			set { ViewState["ToolbarVerticalAlign"] = value; }
		}

        /// <devdoc>
		/// Get or Set the EditorWysiwygModeCss property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the location of the stylesheet that will be used by the editable area when the editor is not in HTML mode"), Category("Appearance")]
		public string EditorWysiwygModeCss {
			get { return ViewState["EditorWysiwygModeCss"].ToString(); }
			set { ViewState["EditorWysiwygModeCss"] = ProcessUrl(value.Replace("\'", "").Replace("\\", "")); }
		}

        /// <devdoc>
		/// Get or Set the EditorHtmlModeCss property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the location of the stylesheet that will be used by the editable area when the editor is in HTML mode"), Category("Appearance")]
		[Obsolete("Use EditorHtmlModeCssClass")]public string EditorHtmlModeCss {
			get { return ViewState["EditorHtmlModeCss"].ToString(); }
			set { ViewState["EditorHtmlModeCss"] = ProcessUrl(value.Replace("\'", "").Replace("\\", "")); }
		}
	
        /// <devdoc>
		/// Get or Set the EditorHtmlModeCssClass property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the CSS class of the stylesheet that will be used by the editable area when the editor is in HTML mode"), Category("Appearance")]
		public string EditorHtmlModeCssClass	{
			get {
				string text = (string) ViewState["EditorHtmlModeCssClass"];
				return (text == null) ? "" : text;
			}
			set { ViewState["EditorHtmlModeCssClass"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOptionText property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the text that appears next to the checkbox that swaps the editor between WYSIWYG mode and HTML mode"), Category("Appearance")]
		public string HtmlOptionText {
			get {
				if (ViewState["HtmlOptionText"] == null) {
					return _resources.GetString("HtmlOptionText");
				} else {
					return ViewState["HtmlOptionText"].ToString();
				}
			}
			set { ViewState["HtmlOptionText"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarIsEnabled property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies whether the toolbar should be displayed or not"), Category("Layout")]
		public bool ToolbarIsEnabled	{
			get { return (bool)ViewState["ToolbarIsEnabled"]; }
			set { ViewState["ToolbarIsEnabled"] = value; }
		}

        /// <devdoc>
		/// Get or Set the BorderStyle property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the style of border used around the outside of the RichTextBox"), Category("Appearance")]
        public override System.Web.UI.WebControls.BorderStyle BorderStyle {
            get { return (System.Web.UI.WebControls.BorderStyle)ViewState["BorderStyle"]; }
            set { ViewState["BorderStyle"] = value; }
        }

        /// <devdoc>
		/// Get or Set the BorderWidth property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the width of the border around the outside of the RichTextBox"), Category("Appearance")]
        public override System.Web.UI.WebControls.Unit BorderWidth {
            get {
                return new Unit(ViewState["BorderWidth"].ToString());
            }
			set { ViewState["BorderWidth"] = value; }
		}

        /// <devdoc>
		/// Get or Set the BorderColor property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the color of the border around the outside of the RichTextBox"), Category("Appearance")]
		public override System.Drawing.Color BorderColor {
            get { return (Color)ViewState["BorderColor"]; }
            set { ViewState["BorderColor"] = value; }
		}

		#region Toolbar Layout

        /// <devdoc>
		/// Get or Set the ToolbarLayout property pane.
        /// </devdoc>
        [Bindable(true), Description("Configures which buttons and menus appear on the toolbar"), Category("Layout")]
		public string ToolbarLayout {
			get { return ViewState["ToolbarLayout"].ToString(); }
			set {
				DisableAllToolbarItems();
				string[] items = value.Replace(":" , ",").Split(',');
				EnableToolbarItems(items);
                SetToolbarLayout(value);
			}
		}

		private void SetToolbarLayout(string layout) {
            //Clean the layout parameter supplied to remove any case sensitivity
            layout = layout.ToLower(new CultureInfo("en-US", true)).Trim();

            ViewState["ToolbarLayout"] = layout;
            
        }
		
        /// <devdoc>
		/// Get or Set the HtmlOptionHorizontalAlign property pane.
        /// </devdoc>
	    [Bindable(true), Description("Specifies the horizontal alignment of the HTML checkbox that the user uses to set whether the editor is in WYSIWYG mode or editing mode"), Category("Layout")]
		public HorizontalAlign HtmlOptionHorizontalAlign	{
			get { return (HorizontalAlign)ViewState["HtmlOptionHorizontalAlign"]; }
			set { ViewState["HtmlOptionHorizontalAlign"] = value; }
		}

        /// <devdoc>
		/// Get or Set the HtmlOptionVerticalAlign property pane.
        /// </devdoc>
	    [Bindable(true), Description("Specifies the vertical alignment of the HTML checkbox that the user uses to set whether the editor is in WYSIWYG mode or editing mode"), Category("Layout")]
		public System.Web.UI.WebControls.VerticalAlign HtmlOptionVerticalAlign	{
			get { return (System.Web.UI.WebControls.VerticalAlign)ViewState["HtmlOptionVerticalAlign"]; }
			set { ViewState["HtmlOptionVerticalAlign"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarHorizontalAlign property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the horizontal positioning of the toolbar"), Category("Layout")]
		public HorizontalAlign ToolbarHorizontalAlign	{
			get { return (HorizontalAlign)ViewState["ToolbarHorizontalAlign"]; }
			set { ViewState["ToolbarHorizontalAlign"] = value; }
		}

        /// <devdoc>
		/// Get or Set the EditorBorderColor property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the color of the border around the editable area of the RichTextBox"), Category("Appearance")]
		public Color EditorBorderColor	{
			get { return (Color)ViewState["EditorBorderColor"]; }
			set { ViewState["EditorBorderColor"] = value; }
		}

        /// <devdoc>
		/// Get or Set the EditorBorderStyle property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the style of border used around the editable area of the RichTextBox"), Category("Appearance")]
		public System.Web.UI.WebControls.BorderStyle EditorBorderStyle {
			get { return (System.Web.UI.WebControls.BorderStyle)ViewState["EditorBorderStyle"]; }
			set { ViewState["EditorBorderStyle"] = value; }
		}

        /// <devdoc>
		/// Get or Set the EditorBorderWidth property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the width of the border around the editable area of the RichTextBox"), Category("Appearance")]
		public System.Web.UI.WebControls.Unit EditorBorderWidth {
			get {
				return new Unit(ViewState["EditorBorderWidth"].ToString());
			}
			set { ViewState["EditorBorderWidth"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarBorderColor property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the color of the border around the outer edges of the toolbar"), Category("Appearance")]
		public Color ToolbarBorderColor	{
			get { return (Color)ViewState["ToolbarBorderColor"]; }
			set { ViewState["ToolbarBorderColor"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarBorderStyle property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the style of border around the outer edge of the toolbar"), Category("Appearance")]
		public System.Web.UI.WebControls.BorderStyle ToolbarBorderStyle	{
			get { return (System.Web.UI.WebControls.BorderStyle)ViewState["ToolbarBorderStyle"]; }
			set { ViewState["ToolbarBorderStyle"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarBorderWidth property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the width of the border around the outer edge of the toolbar"), Category("Appearance")]
        public System.Web.UI.WebControls.Unit ToolbarBorderWidth	{
			get {
				return new Unit(ViewState["ToolbarBorderWidth"].ToString());
			}
			set { ViewState["ToolbarBorderWidth"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarSpacing property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the number of pixels of space applied around each toolbar button and menu"), Category("Layout")]
		public int ToolbarSpacing {
			get { return (int) ViewState["ToolbarSpacing"]; }
			set { ViewState["ToolbarSpacing"] = value; }
		}

        /// <devdoc>
		/// Get or Set the DownlevelRows property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the number of text rows used for the textarea that is displayed when the RichTextBox is displayed in browsers that do not support rich text editing"), Category("Layout")]
		public int DownlevelRows {
			get { return (int) ViewState["DownlevelRows"]; }
			set { ViewState["DownlevelRows"] = value; }
		}

        /// <devdoc>
		/// Get or Set the DownlevelCols property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the number of text columns used for the textarea that is displayed when the RichTextBox is displayed in browsers that do not support rich text editing"), Category("Layout")]
		public int DownlevelCols {
			get { return (int) ViewState["DownlevelCols"]; }
			set { ViewState["DownlevelCols"] = value; }
		}

        /// <devdoc>
		/// Get or Set the DownlevelMessage property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the message displayed to users of downlevel browsers if HTML editing is disabled"), Category("Behavior")]
		public string DownlevelMessage {
			get {
				if (ViewState["DownlevelMessage"] == null) {
					return this._resources.GetString("Error_RequireIE5");
				} else {
					return ViewState["DownlevelMessage"].ToString();
				}
			}
			set { ViewState["DownlevelMessage"] = value; }
		}

        /// <devdoc>
		/// Get or Set the DownlevelMode property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies how the control appears in downlevel browsers"), Category("Behavior")]
		public DownlevelMode DownlevelMode	{
			get { return (DownlevelMode) ViewState["DownlevelMode"]; }
			set { ViewState["DownlevelMode"] = value; }
		}
		
        /// <devdoc>
		/// Get or Set the HtmlOptionTextCssClass property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the CSS class name used for the text of the HTML mode checkbox"), Category("Appearance")]
        public string HtmlOptionTextCssClass
        {
			get { return ViewState["HtmlOptionTextCssClass"].ToString(); }
            set { ViewState["HtmlOptionTextCssClass"] = value; }
        }

        /// <devdoc>
		/// Get or Set the ToolbarAutoHideIsEnabled property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies whether the toolbar should be hidden from view when the user enables HTML view"), Category("Behavior")]
		public bool ToolbarAutoHideIsEnabled	{
			get { return (bool)ViewState["ToolbarAutoHideIsEnabled"]; }
			set { ViewState["ToolbarAutoHideIsEnabled"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarErrorText property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the error text displayed if the user clicks a buttons on the toolbar whilst in HTML mode"), Category("Misc")]
		public string ToolbarErrorText	{
			get {
				if (ViewState["ToolbarErrorText"] == null) {
					return _resources.GetString("Toolbar_ErrorText");
				} else {
					return ViewState["ToolbarErrorText"].ToString();
				}				
			}
			set { ViewState["ToolbarErrorText"] = value.Replace("'",""); }
		}

        /// <devdoc>
		/// Get or Set the ButtonCssClass property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the name of the CSS class used by the buttons on the toolbar"), Category("Appearance")]
		public string ButtonCssClass {
			get { return ViewState["ButtonCssClass"].ToString(); }
			set { ViewState["ButtonCssClass"] = value; }
	    }

        /// <devdoc>
		/// Get or Set the MenuCssClass property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the name of the CSS class used by the menus on the toolbar"), Category("Appearance")]
		public string MenuCssClass {
			get { return ViewState["MenuCssClass"].ToString(); }
			set { ViewState["MenuCssClass"] = value; }
        }

        /// <devdoc>
		/// Get or Set the HelpUrl property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the URL of the help page that opens when the user clicks the Help button"), Category("Misc")]
		public string HelpUrl		{
			get { return ViewState["HelpUrl"].ToString(); }
			set {
				if (value == null) {
					throw new ArgumentException("Please specify a non-null string for the value of HelpUrl");
				}
				ViewState["HelpUrl"] = ProcessUrl(value);
			}
		}

        /// <devdoc>
		/// Get or Set the ToolbarSeparatorImageWidth property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the width in pixels of the image used as a separator in the toolbar"), Category("Appearance")]
		public int ToolbarSeparatorImageWidth {
			get { return (int)ViewState["ToolbarSeparatorImageWidth"]; }
			set { ViewState["ToolbarSeparatorImageWidth"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ToolbarSeparatorImageHeight property pane.
        /// </devdoc>
	   	[Bindable(true), Description("Specifies the height in pixels of the image used as a separator in the toolbar"), Category("Appearance")]
		public int ToolbarSeparatorImageHeight {
			get { return (int)ViewState["ToolbarSeparatorImageHeight"]; }
			set { ViewState["ToolbarSeparatorImageHeight"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ButtonRolloversAreEnabled property pane.
        /// </devdoc>
		[Bindable(true), Description("Enables or disables the rollovers on the image buttons"), Category("Behavior")]
		public bool ButtonRolloversAreEnabled {
			get { return (bool)ViewState["ButtonsRolloversAreEnabled"]; }
			set { ViewState["ButtonsRolloversAreEnabled"] = value; }
		}

		#endregion // Toolbar Layout

#endregion // Toolbar Properties

        /// <devdoc>
		/// Public alias for the underlying ID property.
        /// </devdoc>
		[Bindable(true), Description("This property is an alias for the ID property"), Category("Misc")]
		public string Name {
			get { return this.ID; }
			set { this.ID = value; }
		}

        /// <devdoc>
		/// Returns a plain text version of the Editable Text. If the Editable Text conatins HTML this is stripped.
        /// </devdoc>
		[Bindable(true), Description("Returns the text in the editable area, but with all the HTML tags removed"), Category("Misc"), Browsable(false)]
		public string TextPlain {
			get { return HtmlProcessor.ProcessToPlainText(Text); }
		}

		[Bindable(true), Browsable(false)]
		public override bool EnableViewState
		{
			get { return true; }
		}

		#region Toolbar Menu Properties

        /// <devdoc>
		/// Get or Set the FontColors property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the colors in the Font Color menu"), TypeConverter(typeof(ColorsConverter)), Category("Appearance")]
        public Color[] FontColors {
			get { return (Color[])(ViewState["FontColors"]); }
			set { ViewState["FontColors"] = value; }
		}

        /// <devdoc>
		/// Get or Set the FontColorNames property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the names of the colors in the Font Color menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
        public string[] FontColorNames {
			get {
				if (ViewState["FontColorNames"] == null) {
					return _resources.GetStringArray("Color_Black", "Color_Gray", "Color_DarkGray",
													 "Color_LightGray", "Color_White",
													 "Color_Aquamarine", "Color_Blue", "Color_Navy",
													 "Color_Purple", "Color_DeepPink", "Color_Violet",
													 "Color_Pink", "Color_DarkGreen", "Color_Green",
													 "Color_YellowGreen", "Color_Yellow", "Color_Orange",
													 "Color_Red", "Color_Brown", "Color_BurlyWood", "Color_Beige" );
				} else {
					return (string[])ViewState["FontColorNames"];
				}
			}
			set { ViewState["FontColorNames"] = value; }
		}

        /// <devdoc>
		/// Get or Set the XHTML entity codes for the items on the Symbols menu
        /// </devdoc>
		[Bindable(true), Description("Specifies the XHTML entity codes for the items on the Symbols menu"), TypeConverter(typeof(ListConverter)), Category("Behavior")]
        public string[] SymbolsList {
			get { return (string[])ViewState["Symbols"]; }
			set { ViewState["Symbols"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ParagraphList property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the paragraph styles to appear in the Paragraph menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
        public string[] ParagraphList {
			get { return (string[])ViewState["ParagraphList"]; }
			set { ViewState["ParagraphList"] = value; }
		}

        /// <devdoc>
		///     Get or Set the Font property pane.
        /// </devdoc> 
		[Description("This property is provided by .Net, but has no effect on RichTextBox")]
        public override FontInfo Font
        {
            get { return base.Font; }
        }

        /// <devdoc>
		///    <para>Gets or sets the color of the text of Text Area.</para>
        /// </devdoc>   
		[Description("This property is provided by .Net, but has no effect on RichTextBox")]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        /// <devdoc>
		/// Get or Set the ParagraphNames property pane.
        /// </devdoc>
		[ Bindable(true), Description("Specifies the descriptive names of the paragraph styles in the Paragraph menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
        public string[] ParagraphNames
        {
			get {
				if (ViewState["ParagraphNames"] == null) {
					return _resources.GetStringArray("Toolbar_ParagraphNameBODY", "Toolbar_ParagraphNameH1", "Toolbar_ParagraphNameH2",
						"Toolbar_ParagraphNameH3","Toolbar_ParagraphNameH4","Toolbar_ParagraphNameH5","Toolbar_ParagraphNameH6",
						"Toolbar_ParagraphNameDIR","Toolbar_ParagraphNameMENU","Toolbar_ParagraphNamePRE","Toolbar_ParagraphNameADDRESS");				
				} else {
					return (string[])ViewState["ParagraphNames"];
				}
			}
			set { ViewState["ParagraphNames"] = value; }
		}

       	/// <devdoc>
		/// Get or Set the ImageList property pane.
        /// </devdoc>
        [Bindable(true), Description("Specifies the images to appear in the Image menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
        public string[] ImageList {
			get { return (string[])ViewState["ImageList"]; }
			set { ViewState["ImageList"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ImageNames property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the descriptive names of the images in the Image menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] ImageNames {
			get { return (string[])ViewState["ImageNames"]; }
			set { ViewState["ImageNames"] = value; }
		}

        /// <devdoc>
		/// Get or Set the StyleNames property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the CSS styles to appear in the Style menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] StyleNames {
			get { return (string[])ViewState["StyleNames"]; }
			set { ViewState["StyleNames"] = value; }
		}

        /// <devdoc>
		/// Get or Set the StyleList property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the descriptive names of the styles in the Style menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] StyleList {
			get { return (string[])ViewState["StyleList"]; }
			set { ViewState["StyleList"] = value; }
		}

        /// <devdoc>
		/// Get or Set the FontList property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the fonts in the Font menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] FontList {
			get { return (string[]) ViewState["FontList"]; }
			set { ViewState["FontList"] = value; }
		}

        /// <devdoc>
		/// Get or Set the FontSizeList property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the font sizes (1-6) in the Font Size menu"), TypeConverter(typeof(ListConverter)), Category("Appearance")]
		public string[] FontSizeList {
			get { return (string[])(ViewState["FontSizeList"]); }
			set { ViewState["FontSizeList"] = value; }
		}

        /// <devdoc>
		/// Get or Set the ButtonImagePath property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the URL path to the bitmap button images"), Category("Appearance")]
		public string ButtonImagePath {
			get {
				return ViewState["ButtonImagePath"].ToString();
			}
			set { ViewState["ButtonImagePath"] = ProcessWebPath(value); }
		}

        /// <devdoc>
		/// Get or Set the EmoticonImagePath property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the URL path to the emoticon bitmap images"), Category("Appearance")]
		public string EmoticonImagePath {
			get {
				return ViewState["EmoticonImagePath"].ToString();
			}
			set { ViewState["EmoticonImagePath"] = ProcessWebPath(value); }
		}

        /// <devdoc>
		/// Get or Set the ColorPickerPath property pane.
        /// </devdoc>
		[Bindable(true), Description("Specifies the URL path to the color picker page"), Category("Behavior")]
		public string ColorPickerPath {
			get {
                return ProcessUrl(ViewState["ColorPickerPath"].ToString());
			}
			set { ViewState["ColorPickerPath"] = ProcessUrl(value); }
		}

		#endregion

		#region Button Manipulation
		
		/// <summary>
		/// Sets the title of a button or menu in the toolbar
		/// </summary>
		/// <param name="item">The button to add the title to</param>
		/// <param name="title">The text that appears when the mouse hovers over a control</param>
		public void SetToolbarItemTitle(ToolbarItem item, string title) {
			_commandTitle[item.ToString().ToLower(new CultureInfo("en-US", true))] = title;
			ViewState["CommandTitle"] = _commandTitle;
		}

		#endregion

        #region., new rendering

        /// <summary>
		/// Get or Set the BackColor property pane (this is a RTB-specific color which defaults to the JMenu standard).
        /// </summary>
		[Bindable(true), Description("Specifies the background color of the toolbar"), Category("Appearance")]
		public Color ToolbarBackColor {
			get { return (Color)ViewState["ToolbarBackColor"]; }
			set { ViewState["ToolbarBackColor"] = value; }
		}

        /// <summary>
		/// Get or Set the BackColor property pane.
        /// </summary>
		[Bindable(true), Description("Specifies the background color for the horizontal strip containing the HTML-mode checkbox"), Category("Appearance")]
		public Color HtmlOptionBackColor {
			get { return (Color)ViewState["HtmlOptionBackColor"]; }
			set { ViewState["HtmlOptionBackColor"] = value; }
		}

        /// <summary>
		/// Get or Sets the Width property pane.
        /// </summary>
		[Bindable(true), Description("Specifies the width of the RichTextBox"), Category("Layout")]
        public override Unit Width {
			get { return (Unit)ViewState["Width"]; }
			set {
				ViewState["Width"] = value;
			}
		}

        /// <summary>
		/// Get or Set the Height property pane.
        /// </summary>
		[Bindable(true), Description("Specifies height of the RichTextBox"), Category("Layout")]
		public override System.Web.UI.WebControls.Unit Height	{
			get { return (Unit)ViewState["Height"]; }
			set {
				ViewState["Height"] = value;
			}
		}

        /// <summary>
		/// Get or Set the HtmlOptionIsEnabled property pane.
        /// </summary>
		[Bindable(true), Description("Specifies whether the HTML-mode checkbox is shown. i.e. whether site visitors can edit the HTML"), Category("Behavior")]
		public bool HtmlOptionIsEnabled {
			get { return (bool)ViewState["HtmlOptionIsEnabled"]; }
			set { ViewState["HtmlOptionIsEnabled"] = value; }
		}

        /// <summary>
		/// Get or Set Focus property pane.
        /// </summary>
		[Bindable(true), Description("Specifies whether the editor takes the focus when the page loads"), Category("Behavior")]
		public bool Focus {
			get { return (bool)ViewState["Focus"]; }
			set { ViewState["Focus"] = value; }
		}

        /// <summary>
		/// Get or Set the ButtonType property pane.
        /// </summary>
		[Bindable(true), Description("Specifies whether buttons appear as bitmap images, or as form buttons"), Category("Appearance")]
		public ButtonType ButtonType	{
			get { return (ButtonType)ViewState["ButtonType"]; }
			set { ViewState["ButtonType"] = value; }
		}

        public void LoadHtml(Stream s) {
            using(StreamReader sr = new StreamReader(s)) {
                Text = sr.ReadToEnd();
            }
        }

        public void LoadHtml(string filename) {
            using(FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                LoadHtml(fs);
            }
        }

        public void SaveHtml(string filename) {
            using(FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None)) {
                byte[] data = Encoding.UTF8.GetBytes(Text);
                fs.Write(data, 0, data.Length);
            }
        }
        #endregion

    #region-
        private RTBUrlReplacer UrlReplacer {
	  	  get { 
		    if (_urlReplacer != null) {
		      return _urlReplacer;
		    } else {
			  return _urlReplacer = new RTBUrlReplacer(System.Web.HttpContext.Current);
		    }
		  }
        }
        #endregion


        /// <devdoc>
		/// Get or Set the Text property pane. The returned HTML has its URLs changed to relative or absolute
		/// and is processed according to the HtmlOutput settings.
		/// </devdoc>
		[Bindable(true), Description("Specifies the HTML/text to be displayed in the RichTextBox"), Category("Appearance")]
		public string Text {
			get {
				
				string processedText = (string)ViewState["Text"];

				if (System.Web.HttpContext.Current != null) {
					if (HtmlOutputChangeAbsoluteURLsToRelative) {
						processedText = this.UrlReplacer.ChangeAbsoluteURLsToRelative(processedText);
					} else {
						processedText = this.UrlReplacer.ChangeRelativeURLsToAbsolute(processedText);	
					}
				}

				if (HtmlOutputUseLowerCase) {
					processedText = HtmlProcessor.ProcessToXhtml(processedText);
				}
				if (HtmlOutputUseNumericCharacterReferences) {
					processedText = HtmlProcessor.ProcessTo7Bit(processedText);
				}

				return processedText;
			}
			set { 
				if (HtmlOutputStripJavaScript) {
					ViewState["Text"] = HtmlProcessor.StripJavaScript(value);
				} else {
					ViewState["Text"] = value;
				}
				if(System.Web.HttpContext.Current != null && System.DateTime.Now-RTBLicensing.PerformHouseKeeping() > new TimeSpan(30,0,0,0))
				  ViewState["Text"] = RTBLicensing.GetLicenceMessage(this.RichEditingIsAvailable);
			}
		}

        /// <devdoc>
		/// Same as Text property with no behaviors added.
        /// </devdoc>
		[Bindable(true), Description("Specifies the HTML/text to be displayed in the RichTextBox"), Category("Appearance"), Browsable(false)]
		public string TextRaw {
			get { return (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}

        /// <summary>
		/// Culture property is used to determine Client Behaviors resource file.
        /// </summary>
		[Bindable(true), Description("Specifies custom culture of the RichTextBox"), Category("Misc")]
		public CultureInfo Culture {
			get {
				object o = ViewState["CustomCulture"];
				if (o != null) {
					return (CultureInfo) o;
				} else {
					return Thread.CurrentThread.CurrentUICulture;
				}
			}
			set { ViewState["CustomCulture"] = value; }
		}

        /// <devdoc>
		/// Get or Set the UICultureBehavior property pane.
        /// </devdoc>
		[Bindable(true), Description("Sets the behavior for determining how the culture is chosen for the RichTextBox user interface"), Category("Misc")]
		public CultureBehavior UICultureBehavior {
			get {
				if (ViewState["UICultureBehavior"] == null) {
					return CultureBehavior.ServerCurrentUICulture;
				} else {
					return (CultureBehavior)ViewState["UICultureBehavior"];
				}
			}
			set { ViewState["UICultureBehavior"] = value; }
		}
                   
		#region Button Manipulation

		#region Commands
		
		/// <summary>
		/// Disables a button or menu in the toolbar
		/// </summary>
		/// <param name="item">The button or menu to enable</param>
		public void DisableToolbarItem(ToolbarItem item) {
			if (item != ToolbarItem.Separator) {
				_commandIsEnabled[item.ToString().ToLower(new CultureInfo("en-US", true))] = false;
				ViewState["CommandIsEnabled"] = _commandIsEnabled;
			}
		}

        /// <summary>
		/// Disables a button or menu in the toolbar
        /// </summary>
		/// <param name="item">The button or menu to enable, case insensitive</param>
		public void DisableToolbarItem(string item) {
			if (item.ToLower(new CultureInfo("en-US", true)) != "separator") {
				_commandIsEnabled[item.ToLower(new CultureInfo("en-US", true))] = false;
				ViewState["CommandIsEnabled"] = _commandIsEnabled;
			}
		}

        /// <summary>
		/// Enables a button or menu in the toolbar
        /// </summary>
		/// <param name="item">The button or menu to enable</param>
		public void EnableToolbarItem(ToolbarItem item) {
			_commandIsEnabled[item.ToString().ToLower(new CultureInfo("en-US", true))] = true;
			ViewState["CommandIsEnabled"] = _commandIsEnabled;
		}

        /// <summary>
		/// Enables a button or menu in the toolbar
        /// </summary>
		/// <param name="item">The button or menu to enable, case insensitive</param>
		public void EnableToolbarItem(string item) {
			_commandIsEnabled[item.ToLower(new CultureInfo("en-US", true))] = true;
			ViewState["CommandIsEnabled"] = _commandIsEnabled;
		}

		/// <summary>
		/// Allows you to quickly reconfigure the Toolbar Layout to a predefined layout describing commonly used scenarios.
		/// </summary>
		///<param name="config">The quickconfiguture enum (Config) providing cnofiguration options.</param>
		public void QuickConfigure(Config config) {
			switch (config) {
				case Config.DisableAll:
					DisableAllToolbarItems();
					break;
				case Config.EnableAll:
					EnableAllToolbarItems();
					break;
				case Config.TableEditing:

					DisableAllToolbarItems();
					string[] tableTools = new string[] {"edittable", "inserttable", "insertrow", "insertcolumn", "deleterow", "deletecolumn", "toggleguidelines", "mergecells", "splitcell"};
					EnableToolbarItems(tableTools);
					break;
				case Config.Forum:
					DisableAllToolbarItems();
					SetToolbarLayout("stylemenu,paragraphmenu,fontmenu,fontsizemenu,fontforecolormenu,fontforecolorpicker,fontbackcolormenu,fontbackcolorpicker:bold,italic,underline,superscript,subscript,strikethrough,separator,leftjustify,centerjustify,rightjustify,separator,numberedlist,bullets,outdent,indent,separator,cut,copy,paste,separator,undo,redo,separator,insertimage,emoticonmenu,insertlink,insertrule,print,help:save,inserttable,insertrow,insertcolumn,deleterow,deletecolumn,symbolmenu,hyperlinkmenu,insertmenu,insertimagemenu,insertdate,inserttime");
					string[] forumTools = "paragraphmenu,fontmenu,fontsizemenu,fontforecolormenu,fontbackcolormenu,bold,italic,leftjustify,centerjustify,rightjustify,bullets,cut,copy,paste,undo,redo,insertrule,help,emoticonmenu".Split(',');
					EnableToolbarItems(forumTools);
					break;
				case Config.Minimal:
					DisableAllToolbarItems();
					string[] minimalTools = new string[] {"bold", "italic", "leftjustify", "centerjustify", "rightjustify", "insertlink", "bullets", "cut", "copy", "paste", "undo", "redo"};
					EnableToolbarItems(minimalTools);
					break;
			}
		}
		#endregion
		#endregion

		#region Browser Support
		/// <devdoc>
		/// Checks whether the client Browser supports rich editing and returns a boolean response.
		/// </devdoc>
		[Browsable(false)]
		public bool RichEditingIsAvailable {
			get {
				HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;
				bool isAvailable = false;
				if (browser.Browser == "IE" && browser.MajorVersion >= 5 ) {
					if (browser.Win16 || browser.Win32) {
						isAvailable = true;
					}
				}

				//This part checks for Netscape Mozilla 7.1 or greater
				if (browser.Browser == "Netscape") {
					decimal nscpversion = 0;
					try {
                        // Regex for parsig netscapemozilla version (v.0.0.2):
					    // added Netscape 6.X,7.x,8.x,9.x support 
					    Regex regularExpressionForParsingMozillaVersion = new Regex(@"^Mozilla/(.*;.*;.*;[ ]?rv:(?'ver'.*?[.]\w))");
                        Match matchForMozillaVersion = regularExpressionForParsingMozillaVersion.Match(HttpContext.Current.Request.UserAgent);
						if (matchForMozillaVersion.Success) {
							nscpversion += decimal.Parse(matchForMozillaVersion.Groups["ver"].Value , CultureInfo.InvariantCulture);
						}
					} catch {}
					
					if (nscpversion >= (decimal)1.3) {
						isAvailable = true;
					}
				}

				//Pocket PC and Windows CE browsers get the downlevel rendering
				if (HttpContext.Current.Request.ServerVariables["HTTP_UA_OS"] == "POCKET PC") {
					isAvailable = false;
				}
				if (HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"] == "Windows CE") {
					isAvailable = false;
				}
				
				return isAvailable;
			}
		}

		[Browsable(false)]
		public bool IsIE {
			get {
				bool isIE = true;
				if (HttpContext.Current != null) {
					HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;
					if (browser.Browser !=  "IE") {
						isIE = false;
					}
				}
				return isIE;
			}
		}

		[Browsable(false)]
		public bool IsSupported {
			get {
				bool isSupported = true;
				if (HttpContext.Current != null) {
					HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;
					if ((browser.Browser ==  "IE") && (browser.MajorVersion < 4) ){
						isSupported = false;
					}
				}
				return isSupported;
			}
		}
		#endregion

#region Interface Implementations

		public virtual bool LoadPostData(string postDataKey,
			NameValueCollection values) {

			if (Enabled && this.Visible) {

	            string newValue = values[postDataKey];

				if (newValue == null) {
						Text = "";
						return true;
				} else {
					if( (TextRaw.Length != newValue.Length) || (TextRaw != newValue) ) {
							Text = newValue;
							return true;
					}
		        }
            }
            
			return false;
        }

        public void RaisePostBackEvent(string eventArgument) {
            if (eventArgument == "Save") {
                OnTextSave(EventArgs.Empty);
                ProcessEditableFiles(true);
            }
        }


        #region ... // RichTextBox API Support methods

        /// <summary>
		/// Support method to register a button to the editor
        /// </summary>
		public void CreateToolbarButton(string name, string title, string url, string target) {
			toolbar.Add(name, title, url, target);
		}
		
        /// <summary>
		/// Support method to register a button to the editor
        /// </summary>
		public void CreateToolbarButton(string name, string title, string onclick) {
			toolbar.Add(name, title, onclick);
		}
		
        /// <summary>
		/// Support method to register a button to the editor
        /// </summary>
		public void CreateToolbarButton(ToolbarButton button) {
			toolbar.Add(button);
		}

        /// <summary>
		/// Support method to register a menu of ToolbarButton's to the editor
        /// </summary>
		public void CreateToolbarMenu(ToolbarMenu menu) {
			toolbar.Add(menu);
		}

		public virtual void RaisePostDataChangedEvent() {
			OnTextChange(EventArgs.Empty);
        }

 #endregion
#endregion
        protected override void AddAttributesToRender(HtmlTextWriter writer) {

            // Make sure we are in a form tag with runat=server.
            Page.VerifyRenderingInServerForm(this);

            if (AccessKey.Length > 0) {
                writer.AddAttribute(HtmlTextWriterAttribute.Accesskey, AccessKey);
            }

            
            if (!Enabled) {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }

            if (TabIndex != 0) {
                writer.AddAttribute(HtmlTextWriterAttribute.Tabindex, TabIndex.ToString(NumberFormatInfo.InvariantInfo));
            }

            if (ToolTip.Length > 0) {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            }

            // only when the control style has been created
            if (ControlStyleCreated) {
                ControlStyle.AddAttributesToRender(writer, this);
            }

            // add remaining attributes
            foreach (String key in Attributes.Keys) {
                writer.AddAttribute(key, Attributes[key]);
            }
        }

        protected override void OnLoad(EventArgs e) {
            Page.RegisterRequiresPostBack(this); // Used to raise callback
            Page.GetPostBackClientEvent(this, ""); // Used to raise callback
			base.OnLoad(e);
        }

        /// <devdoc>
		/// OnPreRender fires before the RichTextBox is rendered.
        /// </devdoc>
        protected override void OnPreRender(EventArgs e) {
			if (!Visible) return;

			_resources.DefaultCulture = LocalizationUICulture;

            if (this.ID == null || this.ID.Length == 0) {
                    throw new RichTextBoxException(_resources.GetString("Error_RequireID"));
            }

			if (RichEditingIsAvailable) {
			
				if (WordLimitIsEnabled) { Page.RegisterOnSubmitStatement("RTB:Trancate" + this.ClientID, "Trancate" + this.ClientID + "();"); }
				Page.RegisterOnSubmitStatement("RTB:Copy" + this.ClientID, "CopyData" + this.ClientID + "();");

				
				toolbar.ButtonCssClass = ButtonCssClass;
				toolbar.ButtonImageHeight = ButtonImageHeight;
				toolbar.ButtonImagePath = ButtonImagePath;
				toolbar.ButtonImageWidth = ButtonImageWidth;
				toolbar.ButtonRolloversAreEnabled = ButtonRolloversAreEnabled;
				toolbar.ButtonType = ButtonType;
				toolbar.ColorPickerPath = this.ColorPickerPath;
				toolbar.EmoticonList = EmoticonList;
				toolbar.EmoticonNames = EmoticonNames;
				toolbar.EmoticonImagePath = EmoticonImagePath;
				toolbar.Enabled = ToolbarIsEnabled;
				toolbar.FontForeColors = FontColors;
				toolbar.FontForeColorNames = FontColorNames;
				toolbar.FontSizeList = FontSizeList;
				toolbar.FontList = FontList;
				toolbar.HelpUrl = HelpUrl;
				toolbar.ImageList = ImageList;
				toolbar.ImageNames = ImageNames;
				toolbar.ImageMenuPath = ImageMenuPath;
				toolbar.InsertList = InsertList;
				toolbar.InsertNames = InsertNames;
				toolbar.Layout = ToolbarLayout;
				toolbar.HyperlinkList = HyperlinkList;
				toolbar.HyperlinkNames = HyperlinkNames;
				toolbar.MenuCssClass = MenuCssClass;
				toolbar.BackColor = ToolbarBackColor;
				toolbar.BorderColor = ToolbarBorderColor;
				toolbar.BorderStyle = ToolbarBorderStyle;
				toolbar.BorderWidth = ToolbarBorderWidth;
				toolbar.HorizontalAlign = ToolbarHorizontalAlign;
				toolbar.ParagraphList = ParagraphList;
				toolbar.ParagraphNames = ParagraphNames;
				toolbar.SeparatorImageWidth = ToolbarSeparatorImageWidth;
				toolbar.SeparatorImageHeight = ToolbarSeparatorImageHeight;
				toolbar.Spacing = ToolbarSpacing;
				toolbar.StyleList = StyleList;
				toolbar.StyleNames = StyleNames;
				toolbar.Symbols = SymbolsList;
				toolbar.TableDefaultRows = TableDefaultRows;
				toolbar.TableDefaultColumns = TableDefaultColumns;
				toolbar.ToolbarErrorText = ToolbarErrorText;
				
				// vendor specific toolbar rendering method
				toolbar.Build(this.ClientID);
				
				// Set the default words count text.
				if (this.WordsLimitText.Trim().Length == 0)
				  this.WordsLimitText = _resources.GetString("WordsLimit_Text") + ": ";

				// Set enabled attributes for the toolbar items.
				SetEnabled();

				// SET TITLE FOR THE MENUS AND BUTTONS
				SetTitles();
			
				// Render scripts to the client browser
				RenderStartupScript();

				// Added ClientSideMethod registration here, for more understandable code
                RenderScriptMethods();

				// Register necessary client-side script for dialog render support
				RenderHtmlDialogs();

            } else if (IsSupported && WordLimitIsEnabled) {
				RenderStartUpSupportedScript();
				RenderSupportedScript();
			}

			SetEditorText((string)ViewState["Text"]);
        
        }

		private void RenderDialog(string key, string resourceName) {
			string buffer = "";

			Stream s = typeof(RichTextBox).Assembly.GetManifestResourceStream(resourceName);
			using (StreamReader sr = new StreamReader(s)) {
				buffer = sr.ReadToEnd();
			}
			s.Close();
            
			//localize dialogs
			buffer = buffer.Replace("{Dialog_ChooseColor}", this._resources.GetString("Dialog_ChooseColor"));
      		buffer = buffer.Replace("{Dialog_Close}", this._resources.GetString("Dialog_Close"));
      		buffer = buffer.Replace("{Dialog_OK}", this._resources.GetString("Dialog_OK"));
      		buffer = buffer.Replace("{Dialog_Cancel}", this._resources.GetString("Dialog_Cancel"));
      		buffer = buffer.Replace("{Dialog_InsertHyperlink}", this._resources.GetString("Dialog_InsertHyperlink"));
      		buffer = buffer.Replace("{Dialog_Address}", this._resources.GetString("Dialog_Address"));
        	buffer = buffer.Replace("{Dialog_EditTable}", this._resources.GetString("Dialog_EditTable"));
      		buffer = buffer.Replace("{Dialog_CellPadding}", this._resources.GetString("Dialog_CellPadding"));
      		buffer = buffer.Replace("{Dialog_CellSpacing}", this._resources.GetString("Dialog_CellSpacing"));
      		buffer = buffer.Replace("{Dialog_Width}", this._resources.GetString("Dialog_Width"));
      		buffer = buffer.Replace("{Dialog_BorderWidth}", this._resources.GetString("Dialog_BorderWidth"));
      		buffer = buffer.Replace("{Dialog_BorderColor}", this._resources.GetString("Dialog_BorderColor"));
        	buffer = buffer.Replace("{Dialog_Expand}", this._resources.GetString("Dialog_Expand"));
        	buffer = buffer.Replace("{Dialog_SpellCheck}", this._resources.GetString("Dialog_SpellCheck"));
        	buffer = buffer.Replace("{Dialog_OpenNamedWindow}", this._resources.GetString("Dialog_OpenNamedWindow"));
      		buffer = buffer.Replace("{Dialog_InsertImage}", this._resources.GetString("Dialog_InsertImage"));
      		buffer = buffer.Replace("{Dialog_ImageLocation}", this._resources.GetString("Dialog_ImageLocation"));
      		buffer = buffer.Replace("{Dialog_ImageBorder}", this._resources.GetString("Dialog_ImageBorder"));
      		buffer = buffer.Replace("{Dialog_Pixels}", this._resources.GetString("Dialog_Pixels"));
      		buffer = buffer.Replace("{Dialog_TooltipText}", this._resources.GetString("Dialog_TooltipText"));
      		buffer = buffer.Replace("{Dialog_ImageAlignment}", this._resources.GetString("Dialog_ImageAlignment"));
      		buffer = buffer.Replace("{Dialog_AlignLeft}", this._resources.GetString("Dialog_AlignLeft"));
      		buffer = buffer.Replace("{Dialog_AlignCentrally}", this._resources.GetString("Dialog_AlignCentrally"));
      		buffer = buffer.Replace("{Dialog_AlignRight}", this._resources.GetString("Dialog_AlignRight"));
      		buffer = buffer.Replace("{Dialog_ImageSpacing}", this._resources.GetString("Dialog_ImageSpacing"));
      		buffer = buffer.Replace("{Dialog_Horizontal}", this._resources.GetString("Dialog_Horizontal"));
      		buffer = buffer.Replace("{Dialog_Vertical}", this._resources.GetString("Dialog_Vertical"));
      		buffer = buffer.Replace("{Dialog_ImageSize}", this._resources.GetString("Dialog_ImageSize"));
      		buffer = buffer.Replace("{Dialog_Height}", this._resources.GetString("Dialog_Height"));
			buffer = buffer.Replace("{Dialog_ObjectLocation}", this._resources.GetString("Dialog_ObjectLocation"));
			buffer = buffer.Replace("{Dialog_ObjectSize}", this._resources.GetString("Dialog_ObjectSize"));
			buffer = buffer.Replace("{Dialog_InsertFlash}", this._resources.GetString("Dialog_InsertFlash"));
			buffer = buffer.Replace("{Dialog_InsertMedia}", this._resources.GetString("Dialog_InsertMedia"));
			buffer = buffer.Replace("{Dialog_BorderWidthEnabled}", this._resources.GetString("Dialog_BorderWidthEnabled"));
			
			buffer = buffer.Replace("{Dialog_Cell_Alignment}", this._resources.GetString("Dialog_Cell_Alignment"));
			buffer = buffer.Replace("{Dialog_Cell_VAlignment}", this._resources.GetString("Dialog_Cell_VAlignment"));
			buffer = buffer.Replace("{Dialog_Cell_Color}", this._resources.GetString("Dialog_Cell_Color"));

			buffer = buffer.Replace("{Dialog_Cell_Center}", this._resources.GetString("Dialog_Cell_Center"));
			buffer = buffer.Replace("{Dialog_Cell_Right}", this._resources.GetString("Dialog_Cell_Right"));
			buffer = buffer.Replace("{Dialog_Cell_Left}", this._resources.GetString("Dialog_Cell_Left"));
			buffer = buffer.Replace("{Dialog_Cell_Baseline}", this._resources.GetString("Dialog_Cell_Baseline"));
			buffer = buffer.Replace("{Dialog_Cell_Bottom}", this._resources.GetString("Dialog_Cell_Bottom"));
			buffer = buffer.Replace("{Dialog_Cell_Top}", this._resources.GetString("Dialog_Cell_Top"));
			buffer = buffer.Replace("{Dialog_Cell_Middle}", this._resources.GetString("Dialog_Cell_Middle"));
			
			buffer = buffer.Replace("{SpellCheckDialog_ExplanationText}", this._resources.GetString("SpellCheckDialog_ExplanationText"));
			buffer = buffer.Replace("{SpellCheckDialog_ChangeToText}", this._resources.GetString("SpellCheckDialog_ChangeToText"));
			buffer = buffer.Replace("{SpellCheckDialog_SuggestionsText}", this._resources.GetString("SpellCheckDialog_SuggestionsText"));
			buffer = buffer.Replace("{SpellCheckDialog_FinishedButtonText}", this._resources.GetString("SpellCheckDialog_FinishedButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_CancelButtonText}", this._resources.GetString("SpellCheckDialog_CancelButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_IgnoreButtonText}", this._resources.GetString("SpellCheckDialog_IgnoreButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_IgnoreAllButtonText}", this._resources.GetString("SpellCheckDialog_IgnoreAllButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_AddButtonText}", this._resources.GetString("SpellCheckDialog_AddButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_ReplaceButtonText}", this._resources.GetString("SpellCheckDialog_ReplaceButtonText"));
			buffer = buffer.Replace("{SpellCheckDialog_ReplaceAllButtonText}", this._resources.GetString("SpellCheckDialog_ReplaceAllButtonText"));
 
			Page.RegisterClientScriptBlock(key, buffer);
		}

		/// <summary>
		/// Registers the HTML dialogs needed by the enabled toolbar items
		/// </summary>
		private void RenderHtmlDialogs() {
			RenderDialog("DialogSupport", "RichTextBoxControl.Resources.DialogSupport.htm");
        	if (toolbar["insertlink"].Enabled) 
				RenderDialog("edlink", "RichTextBoxControl.Resources.edlink.htm");
			if (toolbar["fontforecolorpicker"].Enabled || toolbar["fontbackcolorpicker"].Enabled) 
				RenderDialog("color", "RichTextBoxControl.Resources.color.htm");
			if (toolbar["edittable"].Enabled)
				RenderDialog("table", "RichTextBoxControl.Resources.edtable.htm");
			if (toolbar["insertimage"].Enabled) 
				RenderDialog("edimage", "RichTextBoxControl.Resources.edimage.htm");
			if (toolbar["insertmedia"].Enabled)
				RenderDialog("insertmedia", "RichTextBoxControl.Resources.edmedia.htm");
			if (toolbar["insertflash"].Enabled)
				RenderDialog("insertflash", "RichTextBoxControl.Resources.edflash.htm");
		}
		

        /// <devdoc>
        ///    Render this control to the output parameter specified.
        /// </devdoc>
        public override void RenderEndTag(HtmlTextWriter writer) {

            Table metaTable = new Table();
            metaTable.RenderEndTag(writer);
            
			if (this.RichEditingIsAvailable) {
				// re-create the hidden field for forms pooling or later access such as for WinForm hosting
				Log("Adding hidden field");
				this.GetHiddenField().RenderControl(writer);
                this.RenderPasteMSWordSupport(writer);
			}

			new LiteralControl(_codeCopyrightEnd).RenderControl(writer);
        }

        private void RenderPasteMSWordSupport(HtmlTextWriter writer) {

            ToolbarElement toolbarElement = this.toolbar["pastemsword"];
            if (toolbarElement != null && toolbarElement.Enabled) {
                LiteralControl iframeControl = new LiteralControl("<IFRAME width='1' height='1' src='/richtextbox_ssl.gif' style='display:block;position:absolute;left:-1000px;top:-1000px;width:1px;height:1px' id='" + this.ClientID + "_PasteBucket'></IFRAME>");
                iframeControl.RenderControl(writer);
            }
        }

        /// <devdoc>
        ///    Render this control to the output parameter specified.
        /// </devdoc> 
        public override void RenderBeginTag(HtmlTextWriter writer) {

			ProcessEditableFiles(false);

			RenderCopyrightMessage(writer);
       	    AddAttributesToRender(writer);

            Table metaTable = new Table();
            metaTable.CellSpacing = 0;
            metaTable.CellPadding = 0;
            
			if (BorderColor != Color.Empty && BorderWidth == 0) {
				metaTable.BorderWidth = 1;
			} else { 
         	    metaTable.BorderWidth = this.BorderWidth;
			}
			metaTable.BorderColor = BorderColor;
            metaTable.BorderStyle = BorderStyle;

			//Browsers other than IE also need the border set through CSS attributes

			if (!IsIE) {
				metaTable.Style.Add("border-color", BorderColor.Name);
				metaTable.Style.Add("border-width", BorderWidth.Value.ToString());
				metaTable.Style.Add("border-style", BorderStyle.ToString());
			}

            if (RichEditingIsAvailable) {
                metaTable.Width = Width;
                metaTable.Height = Height;
            }

            metaTable.RenderBeginTag(writer);

        }

		private void RenderCopyrightMessage(HtmlTextWriter writer) {
			LiteralControl message = new LiteralControl(RTBLicensing.GetMessage());
			message.RenderControl(writer);
		}

        /// <summary>
        ///    Render the contents of this control to the output parameter specified.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter output) {
            this.CreateControls().RenderControl(output);
        }

		/// <summary>
		/// Hook for setting the text in the Editor; it does nothing.
		/// </summary>
		/// <param name="text">The text to set</param>
		private void SetEditorText(string text) {}
    }
}
