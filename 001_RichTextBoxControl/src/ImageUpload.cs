/*
 * Server control that accepts an image upload from a dialog page and writes it under a virtual
 * folder named by the request. On load it copies the callback names and target folder from the
 * request into hidden fields, so they post back with the upload form. The upload click validates
 * type and size, picks a free file name, writes the file and records its URL. Rendering then swaps
 * the upload form for a Close button whose client click hands that URL to the upload callback,
 * while Cancel calls the cancel callback.
 */
using System;
using System.Web.UI;
using System.Drawing;
using System.Web;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace RichTextBoxControl
{
    [ToolboxData("<{0}:ImageUpload runat=server></{0}:ImageUpload>")]
    [ToolboxItem(false)]
    [DefaultProperty("FileLimitSize")]
    public class ImageUpload : WebControl, INamingContainer
    {
        private Label _message;
        private HtmlInputFile _imageFile;
        private Button _upload;
        private HtmlButton _cancel;
        private HtmlButton _close;
        private HtmlInputHidden _onUploadFunction;
        private HtmlInputHidden _onCancelFunction;
        private HtmlInputHidden _imagesPath;
        private HtmlInputHidden _fileName;
        private bool _isUploaded = false;

        /// <summary>
        /// Maximum accepted upload in bytes, kept in ViewState. It is 100000 when never set, so a
        /// 100000-byte file passes and a 100001-byte file does not.
        /// </summary>
        [
        Bindable(true),
        Category("Data"),
        DefaultValue(100000)
        ]
        //Image file limit size
        public int FileLimitSize
        {
            get
            {
                object obj = this.ViewState["FileLimitSize"];
                return (obj == null) ? 100000 : (int)obj;
            }
            set
            {
                this.ViewState["FileLimitSize"] = value;
            }
        }


        //Control calls this method on the Load event
        protected override void OnLoad(EventArgs e)
        {
            // The hidden fields are created in CreateChildControls, so they must exist before
            // values are assigned to them below.
            EnsureChildControls();

            // Get necessary parameters from the POST request before control renders 
            // Ther Upload file function name
            if (Page.Request.Params["UploadFunction"] != null)
            {
                _onUploadFunction.Value = Page.Request.Params["UploadFunction"];
            }
            else
            {
                _onUploadFunction.Value = _onUploadFunction.Value;

            }
            // Ther Cancel function name
            if (Page.Request.Params["CancelFunction"] != null)
            {
                _onCancelFunction.Value = Page.Request.Params["CancelFunction"];
            }
            else
            {
                _onCancelFunction.Value = _onCancelFunction.Value;
            }
            // The images path
            if (Page.Request.Params["ImagePath"] != null)
            {
                _imagesPath.Value = Page.Request.Params["ImagePath"];
            }
            else
            {
                _imagesPath.Value = _imagesPath.Value;
            }

            base.OnLoad(e);
        }

        //create control components
        protected override void CreateChildControls()
        {

            // The IDs UploadFunction, CancelFunction and ImagePath given below are the same names
            // OnLoad reads from the request.
            _message = new Label();
            _message.ID = "Message";
            this.Controls.Add(_message);

            _imageFile = new HtmlInputFile();
            _imageFile.ID = "ImageSelector";
            _imageFile.EnableViewState = false;
            this.Controls.Add(_imageFile);

            _upload = new Button();
            _upload.ID = "UploadButton";
            _upload.EnableViewState = false;
            this.Controls.Add(_upload);

            _cancel = new HtmlButton();
            _cancel.ID = "Cancel";
            _cancel.EnableViewState = false;
            this.Controls.Add(_cancel);

            _onUploadFunction = new HtmlInputHidden();
            _onUploadFunction.ID = "UploadFunction";
            this.Controls.Add(_onUploadFunction);

            _onCancelFunction = new HtmlInputHidden();
            _onCancelFunction.ID = "CancelFunction";
            this.Controls.Add(_onCancelFunction);

            _imagesPath = new HtmlInputHidden();
            _imagesPath.ID = "ImagePath";
            this.Controls.Add(_imagesPath);

            _fileName = new HtmlInputHidden();
            _fileName.ID = "fileName";
            this.Controls.Add(_fileName);

            _close = new HtmlButton();
            _close.ID = "Close";
            _close.EnableViewState = false;
            this.Controls.Add(_close);

            // set text on Cancel/close/Upload  buttons
            SetButtonsProperties();
            // Wires only the server-side Click of the upload button; the client-side onclick
            // attributes are added in OnPreRender.
            AddEventHandler();

            // Control class method
            base.CreateChildControls();
        }
        /// <summary>
        /// Set buttons text
        /// </summary>
        private void SetButtonsProperties()
        {
            try
            {
                // Texts come from the embedded resources of the assembly containing RichTextBox. A
                // failure only writes a trace entry and leaves the button and label texts unset.
                ResourceManager rm = new ResourceManager("RichTextBoxControl.Resources.Resources", typeof(RichTextBox).Assembly);

                _upload.Text = rm.GetString("Dialog_Upload", null);
                _cancel.InnerText = rm.GetString("Dialog_Cancel", null);
                _close.InnerText = rm.GetString("Dialog_UploadOK", null);
                _message.Text = rm.GetString("Dialog_ImageLocation", null);
                rm.ReleaseAllResources();
            }
            catch (Exception e)
            {
                System.Web.HttpContext.Current.Trace.Write("ResourceManager error: ", e.ToString());
            }
        }
        /// <summary>
        /// Add event handlers
        /// </summary>
        private void AddEventHandler()
        {
            _upload.Click += new System.EventHandler(this.UploadButton_Click);
        }
        /// <summary>
        /// Get file name to save
        /// </summary>
        /// <param name="file">Uploading file</param>
        private string GetFileName(HttpPostedFile file)
        {
            // make the new filename
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.FileName);

            string fileExtension = Path.GetExtension(file.FileName);

            // The folder is a virtual path taken from the request, mapped to a physical folder and
            // created on first use.
            string imagePath = MapPathSecure(_imagesPath.Value);
            //Creating sub directory for images if not exists.
            if (!(Directory.Exists(imagePath)))
            {
                Directory.CreateDirectory(imagePath);
            }
            // checking for the duplication of file
            int c = 0;
            string finalName = Path.Combine(imagePath, fileNameWithoutExtension + fileExtension);

            // Appends a rising counter before the extension until the name is free. With photo.png
            // and photo1.png present, the file is saved as photo2.png.
            while (File.Exists(finalName))
            {
                c = c + 1;
                finalName = Path.Combine(imagePath, String.Format("{0}{1}{2}", fileNameWithoutExtension, c, fileExtension));
            }
            // Reuses fileNameWithoutExtension to hold the chosen name with its extension. The
            // stored URL is built from the virtual folder, not from the physical path that is
            // returned.
            fileNameWithoutExtension = String.Format("{0}{1}{2}", fileNameWithoutExtension, (c == 0) ? "" : c.ToString(), fileExtension);
            // Path.Combine may join with a backslash, which OnPreRender turns into a forward slash
            // before handing the URL to script.
            _fileName.Value = ResolveUrl(Path.Combine(_imagesPath.Value, fileNameWithoutExtension));

            //Set full path to image
            return finalName;
        }
        /// <summary>
        /// On upload button click handler. This method uploading file to the server.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            FileStream fs = null;
            //try to get uploaded file
            HttpPostedFile file = _imageFile.PostedFile;
            if (file != null)
            {
                int fileSize = file.ContentLength;
                // Check the file size and the file type extension
                if (file.ContentType.IndexOf("image") == 0 && Regex.IsMatch(Path.GetExtension(file.FileName), @"^\.(gif|jpe?g|png|bmp)$", RegexOptions.IgnoreCase))
                {
                    if (fileSize <= FileLimitSize)
                    {
                        // Allocate a buffer to read the file into. 
                        byte[] arrData = new byte[fileSize];
                        try
                        {
                            //read file
                            file.InputStream.Read(arrData, 0, fileSize);
                            //create new file
                            fs = new FileStream(GetFileName(file), FileMode.Create);
                            //write file
                            fs.Write(arrData, 0, arrData.Length);
                            // Set only after the write succeeds. Render uses it to show Close in
                            // place of the upload form.
                            _isUploaded = true;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // A permission failure reaches the page as a RichTextBoxException
                            // naming the physical folder. Any other failure only shows "Upload
                            // error" and leaves the form in place.
                            throw new RichTextBoxException(string.Format("RichTextBox cannot create file. You need to give ASP.NET write permission to folder {0}. To do this, right-click on it in Explorer, select Properties, then Security, and give the ASPNET account Write access.", MapPathSecure(_imagesPath.Value)));
                        }
                        catch (Exception ex)
                        {
                            _message.Text = "Upload error";
                            Trace.WriteLine(ex.Message);
                        }
                        finally
                        {
                            // Closes the output file whether the write succeeded or failed.
                            if (fs != null) fs.Close();
                        }
                    }
                    else
                    {
                        _message.Text = "File is too big";
                        return;
                    }
                }
                else
                {
                    _message.Text = "Incorrect file type";
                }
            }

        }

        /// <summary>
        /// Generate control layout
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            output.Write("<table align=center width=100% height=100px style=\"background-color: threedface;\r\n\t\t\t\tborder-color:white;\r\n\t\t\t\tborder-width:2px;\r\n\t\t\t\tborder-style:outset;\r\n\t\t\t\tpadding:4px;\r\n\t\t\t\tfilter:progid:DXImageTransform.Microsoft.Shadow(color='#888888', Direction=135,\tStrength=3);\r\n\t\t\t\tfont-size: 8pt;\t\r\n\t\t\t\t\">");
            output.Write("<tr>");
            output.Write("<td align=center>");
            // Until a file is saved, the message, file input, Upload and Cancel are shown;
            // afterwards only Close is shown.
            if (!_isUploaded)
            {
                _message.RenderControl(output);
                output.Write("</td>");

                output.Write("</tr>");
                output.Write("<tr>");
                output.Write("<td align=center>");
                _imageFile.RenderControl(output);
                output.Write("</td>");
                output.Write("</tr>");
                output.Write("<tr>");
                output.Write("<td align=right>");
                _upload.RenderControl(output);
                _cancel.RenderControl(output);
            }
            else
            {
                _close.RenderControl(output);
            }
            output.Write("</td>");
            output.Write("</tr>");
            output.Write("</table>");
            // Hidden controls or parameters
            _onCancelFunction.RenderControl(output);
            _onUploadFunction.RenderControl(output);
            _imagesPath.RenderControl(output);
            _fileName.RenderControl(output);
        }
        /// <summary>
        /// Raises the PreRender event.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // PreRender follows the click handler in the page cycle, so _fileName already holds
            // the URL of a file saved on this request. Callback names pass through ScriptName
            // before they are written into script.
            _cancel.Attributes.Add("onclick", String.Format("{0}(window)", ScriptName(_onCancelFunction.Value)));
            // The URL is JavaScript-string encoded because it sits inside single quotes in the
            // handler.
            _close.Attributes.Add("onclick", String.Format("{0}('{1}',window)", ScriptName(_onUploadFunction.Value), HttpUtility.JavaScriptStringEncode(_fileName.Value.Replace(@"\", "/"))));
            // Returning false when no file is chosen stops the submit. Otherwise the input's value
            // is set to a waiting text before the form posts.
            _upload.Attributes.Add("onclick", String.Format("if (document.getElementById('{0}').value.length<1) return false; \r\n\t\t\t\t\t\telse document.getElementById('{0}').value='Wait...'", _imageFile.ClientID));
            base.OnPreRender(e);
        }
        /// <summary>
        /// The callback name the request handed in, when it is a plain dotted script name such as
        /// parent.opener.RTB_upload; anything else calls void.
        /// </summary>
        private static string ScriptName(string name)
        {
            // "parent.opener.RTB_upload" is kept. "a.b-c" or "x();" fail the match and become
            // "void", so the handler evaluates void(window).
            return Regex.IsMatch(name, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$") ? name : "void";
        }
    }
}
