/*
 * Note.aspx: the CMS component declared in web.config (uniqueKey ExampleNote). The main site's CMS
 * calls it with k=<data key>, mode=Edit|Display, componentHeight and componentWidth; the fields
 * below take their stored values, or their defaults, by name.
 */
using System.Web.UI.WebControls;
using MelteTro.API;

namespace ExampleApp
{
    public class NotePage : iDCMSComponent
    {
        public iDCMSComponentField Heading = new iDCMSComponentField("Note");
        public iDCMSComponentField Text = new iDCMSComponentField("");

        protected Literal DisplayHeading;
        protected Literal DisplayText;
        protected TextBox EditHeading;
        protected TextBox EditText;

        protected override void OnLoadOfDisplayMode()
        {
            DisplayHeading.Text = System.Web.HttpUtility.HtmlEncode(Heading.Value);
            DisplayText.Text = System.Web.HttpUtility.HtmlEncode(Text.Value);
        }

        protected override void OnLoadOfEditMode()
        {
            EditHeading.Text = Heading.Value;
            EditText.Text = Text.Value;
            BindCMSComponentFieldToControl(EditHeading, Heading.FormInputName);
            BindCMSComponentFieldToControl(EditText, Text.FormInputName);
        }
    }
}
