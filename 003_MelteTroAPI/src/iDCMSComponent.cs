/*
 * Base page for an embeddable component whose settings are stored on the dashboard. OnInit reads
 * the mode, requires a Guid in the k query value, fetches the saved data for that key through
 * Intranet.GetiDCMSData and, if found, copies the subsite and form prefix and fills every public
 * iDCMSComponentField. Any failure writes a message and ends the response. OnLoad then passes
 * control to the subclass's edit or display handler, and Render appends the scripts that resize
 * the component. Subclasses must declare EditMode and DisplayMode placeholders and read data only
 * after OnInit.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using MelteTro.API.Exceptions;

namespace MelteTro.API {
    public abstract class iDCMSComponent : IntranetPage {
        /// <summary>
        /// Stays -1 until OnInit finds data for the key.
        /// </summary>
        private int _IntranetSubsiteId = -1;

        /// <summary>
        /// Null until VerifyPost finds data; every reader relies on OnInit having succeeded.
        /// </summary>
        private iDCMSData _IntranetData;
        private Guid _Key;
        private int _ComponentHeight;
        private int _ComponentWidth;
        private string _FormPrefix;
        /// <summary>
        /// Raw mode query value; only Edit and Display have any effect.
        /// </summary>
        private string _mode;
                
        /// <summary>
        /// Must exist in the markup, because SetVisibility dereferences both when the mode is Edit
        /// or Display.
        /// </summary>
        protected PlaceHolder EditMode;
        protected PlaceHolder DisplayMode;

        public string FormPrefix { get { return _FormPrefix; } }        
        public iDCMSData IntranetData { get { return _IntranetData; } }
        public int iDCMSComponentHeight {
            get {                
                return _ComponentHeight;
            }
        }

        public int iDCMSComponentWidth {
            get {
                return _ComponentWidth;
            }
        }

        public Guid Key {
            get {
                return _Key;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            Logger.LogToAPILogFile("Started iDCMSComponent OnLoad", false, 0);
            base.OnLoad(e);                  
            // Any other mode, including a missing one, runs neither handler.
            switch (_mode)
            {
                case "Edit":                   
                    OnLoadOfEditMode();
                    break;
                case "Display":                 
                    OnLoadOfDisplayMode();
                    break;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            Logger.LogToAPILogFile("Started iDCMSComponent Render", false, 0);
            // The scripts are written straight to the response after the page output, so they
            // follow all rendered markup.
            base.Render(writer);
            base.Response.Write("<script src='/includes/js/" + IntranetPage.Intranet.iDVersionNumber + "_0/jquery.js.aspx' type='text/javascript'></script>");
            // componentResizer receives mode_FormPrefix, for example Edit_c12, JavaScript-encoded.
            string includeStatement = "$(document).ready(function() {" +
                        "new componentResizer('" + HttpUtility.JavaScriptStringEncode(_mode + "_" + FormPrefix) + "', document);" +
                    "});";

            base.Response.Write("<script type=\"text/javascript\" src=\"/apps/api/velvaRexInternal/includes/js/" + IntranetPage.Intranet.iDVersionNumber + "_0/layout-component.js\"></script>\r\n" +
                    "<script type=\"text/javascript\" >" + includeStatement + "</script>");
        }        

        protected override void OnInit(EventArgs e) 
        {
            Logger.LogToAPILogFile("Started iDCMSComponent OnInit", false, 0);
            // Runs first, so visibility is set even when the request is ended below.
            SetVisibility();
            
            //do the key security check before anything happens         
            bool keyIsValid = false;
            if (Request.QueryString["k"] == null)
            {
                keyIsValid = false;
            }
            // The flag ends true only when k parses as a Guid. A missing k makes the Guid
            // constructor throw, so that case also lands in the catch.
            try
            {
                _Key = new Guid(Request.QueryString["k"]);
                keyIsValid = true;
            }
            catch
            {
                keyIsValid = false;
            }
            if (!keyIsValid)
            {
                Response.Write("<div style='background-color:#f9f9e9;border:solid 1px #e60000;padding:15px;font-family:Tahoma,Arial;font-size:12px;color:#e60000;line-height:18px;'>We're sorry, but you're not able to access this URL directly. You can fix this issue by accessing an existing CMS Page or creating a new one and then dragging this component onto it.</div>");
                // Response.End aborts the request thread, so nothing after this runs.
                Response.End();
            }
            
            bool doRender = VerifyPost(_Key);

            if (doRender)
            {
                // base.OnInit and field binding run only when data was found; on the failure path
                // the request ends before either of them.
                _IntranetSubsiteId = _IntranetData.SubsiteID;
                _FormPrefix = _IntranetData.FormPrefix;
                base.OnInit(e);        
                BindFields();
            }
            else
            {
                //unable to render, issue an error message if the previous page was also not a KeyFail
                if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("KeyFailed=true"))
                {
                    Response.Write("<div style='background-color:#f9f9e9;border:solid 1px #e60000;padding:15px;font-family:Tahoma,Arial;font-size:12px;color:#e60000;line-height:18px;'>A key is required to get the persisted data for this control from iD, where it is stored.  This is most likely caused by a load balanced server configuration without session affinity, or by a recycled iD App_Domain (and should be fixed by refreshing the page).</div>");
                    Logger.LogToAPILogFile("Finished iDCMSComponent OnInit KeyFailed=true", false, 0);
                    Response.End();
                }
                else
                {
                    //otherwise, render the refresh page that will end with a redirect
                    Response.Write("<script type=\"text/javascript\" src=\"/apps/api/velvaRexInternal/includes/js/cmsRefresh.js\"></script>");
                    Logger.LogToAPILogFile("Finished iDCMSComponent OnInit", false, 0);
                    Response.End();
                }
            }
        }

        /// <summary>
        /// Called from OnLoad when the mode is Edit, after OnInit has loaded the data and bound the
        /// fields.
        /// </summary>
        protected abstract void OnLoadOfEditMode();

        protected abstract void OnLoadOfDisplayMode();

        /// <summary>
        /// Adds an APIElementName attribute holding formInputName, which is rendered on the
        /// control's HTML element.
        /// </summary>
        protected void BindCMSComponentFieldToControl(WebControl control, string formInputName)
        {
            Logger.LogToAPILogFile("Finished iDCMSComponent BindCMSComponentFieldToControl formInputName=" + (formInputName ?? "null"), false, 0);
            control.Attributes.Add("APIElementName", formInputName);        
        }

        /// <summary>
        /// Returns the stored value for uniqueKey, or the empty string when it is absent; valid
        /// only after OnInit succeeded, since the data is null before then.
        /// </summary>
        protected string GetExternalComponentPropertyValue(string uniqueKey)
        {
            Logger.LogToAPILogFile("Started iDCMSComponent GetExternalComponentPropertyValue uniqueKey=" + (uniqueKey ?? "Null"), false, 0);
            
            if (_IntranetData.ContainsKey(uniqueKey))
            {
                Logger.LogToAPILogFile("Finished iDCMSComponent GetExternalComponentPropertyValue", false, 0);
                return _IntranetData[uniqueKey];
            }
            else
            {
                Logger.LogToAPILogFile("Finished iDCMSComponent GetExternalComponentPropertyValue returned empty", false, 0);
                return string.Empty;
            }
        }

        /// <summary>
        /// Stores the key and fetches its saved data, and true means data exists.
        /// </summary>
        private bool VerifyPost(Guid key)
        {
            Logger.LogToAPILogFile("Started iDCMSComponent VerifyPost key=" + key ?? "null", false, 0);
            _Key = key;
            _IntranetData = Intranet.GetiDCMSData(_Key);
            if (_IntranetData == null)
            {
                Logger.LogToAPILogFile("Finished iDCMSComponent VerifyPost returned false", false, 0);
                return false;
            }
            else
            {
                Logger.LogToAPILogFile("Finished iDCMSComponent VerifyPost  returned true", false, 0);
                return true;
            }
        }

        private void BindFields()
        {
            Logger.LogToAPILogFile("Started iDCMSComponent BindFields", false, 0);
            // Both query values must be present integers; otherwise Int32.Parse throws and the
            // exception leaves OnInit.
            _ComponentHeight = Int32.Parse(Request.QueryString["componentHeight"]);
            _ComponentWidth = Int32.Parse(Request.QueryString["componentWidth"]);                        
            
            // GetFields without flags returns only public fields, so private or protected
            // component fields are never bound.
            FieldInfo[] fieldInfos = this.GetType().GetFields();
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                // The type must match exactly, so fields typed as a subclass are skipped, and null
                // fields stay unbound. Each field's name becomes its storage key.
                if (fieldInfo.FieldType == typeof(iDCMSComponentField))
                {                    
                    iDCMSComponentField webControl = (iDCMSComponentField)fieldInfo.GetValue(this);
                    if (webControl != null)
                    {
                        webControl.BindValue(this, fieldInfo);
                    }
                }
            }
        }

        private void SetVisibility()
        {
            Logger.LogToAPILogFile("Started iDCMSComponent SetVisiblity", false, 0);

            // Any other value leaves both placeholders as the markup set them.
            _mode = Request.QueryString["mode"];

            if (_mode == "Display")
            {
                DisplayMode.Visible = true;
                EditMode.Visible = false;
            }
            if (_mode == "Edit")
            {
                DisplayMode.Visible = false;
                EditMode.Visible = true;
            }
        }
    }
}
