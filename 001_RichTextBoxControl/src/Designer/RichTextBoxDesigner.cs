namespace RichTextBoxControl.Designer {
    using System.Web.UI.Design;

    /// <summary>
    /// Design-time view of the RichTextBox: the designer shows the control's own rendering.
    /// </summary>
    public class RichTextBoxDesigner : ControlDesigner {
    }
}
