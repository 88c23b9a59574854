namespace RichTextBoxControl {
    using System;

    /// <summary>
    /// Thrown when the RichTextBox cannot do what its settings ask of it, such as reading or
    /// saving its content file or rendering outside a server form.
    /// </summary>
    public class RichTextBoxException : Exception {
        public RichTextBoxException(string message) : base(message) {
        }
    }
}
