using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Handling of the Password input: the password is read once and cleared from the input field,
    /// so that it does not stay in the text box or in its undo buffer.
    /// </summary>
    public static class PasswordInput
    {
        /// <summary>
        /// Reads the password entered and clears the input field afterwards.
        /// </summary>
        /// <param name="box">Input field where the password was entered.</param>
        /// <returns>Input password.</returns>
        public static string Take(TextBoxBase box)
        {
            // Captured before Clear empties the box.
            string secret = box.Text;
            Clear(box);
            return secret;
        }

        /// <summary>
        /// Clears the password from the input field.
        ///
        /// Emptying the input is not enough on its own: the text box keeps its own undo buffer, so
        /// Ctrl+Z would put the password straight back. The undo history is wiped as well.
        /// </summary>
        /// <param name="box">Input field where the password was entered.</param>
        public static void Clear(TextBoxBase box)
        {
            box.Clear();
            // Without this, Ctrl+Z would bring the password back.
            box.ClearUndo();
        }
    }
}
