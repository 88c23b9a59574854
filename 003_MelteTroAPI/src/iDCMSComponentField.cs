/*
 * One saved setting of a component, declared as a public field on an iDCMSComponent subclass with
 * a default value. iDCMSComponent.BindFields calls BindValue during OnInit, which takes the stored
 * value whose key equals the field's name or falls back to the default. Before binding, Value is
 * null and FormInputName throws.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;

namespace MelteTro.API
{
    public class iDCMSComponentField
    {
        #region public properties

        public string DefaultValue { get { return _defaultValue; } }
        public string Value { get { return _value; } }
        public bool HasBound { get { return _hasBound; } }

        /// <summary>
        /// Returns the iD form input name, which can be used as the value for a WebControls 'ID' property
        /// </summary>
        public string FormInputName { 
            get { 
                if (_page == null) 
                {
                    Logger.LogToAPILogFile("iDCMSComponentField FormInputName Exception: Unable to load FormInputName until after 'BindValue' has been called", false, 0);
                    throw new NotSupportedException("Unable to load FormInputName until after 'BindValue' has been called"); 
                }
                // Example: form prefix c12 and field Title give c12_Title.
                return _page.FormPrefix + "_" + _PostReference;
            } 
        }
        #endregion

        #region private state
        private iDCMSComponent _page;
        
        private string _PostReference;        
        private string _defaultValue;        
        private string _value;
        /// <summary>
        /// Set only at the end of a successful BindValue.
        /// </summary>
        private bool _hasBound = false;
        #endregion

        public iDCMSComponentField(string defaultValue)
        {
            Logger.LogToAPILogFile("Started iDCMSComponentField Constructor defaultValue=" + (defaultValue ?? "Null"), false, 0);

            _defaultValue = defaultValue;
            _value = null;
        }

        /// <summary>
        /// Can be called again, and each call rereads the value from the page's current data.
        /// </summary>
        internal void BindValue(iDCMSComponent page, FieldInfo field)
        {
            if (page == null) { throw new ArgumentNullException("page"); }
            if (field == null) { throw new ArgumentNullException("field"); }

            Logger.LogToAPILogFile("Started iDCMSComponentField BindValue page=" + (page.Request.RawUrl ?? "Null"), false, 0);

            _page = page;
            _PostReference = field.Name;

            // A stored value, even an empty string, takes precedence over the default.
            if (page.IntranetData.ContainsKey(_PostReference))
            {
                _value = page.IntranetData[_PostReference];
            }
            else
            {
                _value = _defaultValue;
            }
            _hasBound = true;          
        }
    }
}
