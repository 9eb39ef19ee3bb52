using System;
using System.Windows.Forms;

namespace IEeee
{
    /// <summary>
    /// Shows the add-in's errors to the user.
    /// </summary>
    public static class IEeeeException
    {
        /// <summary>The shape of DisplayError, for Control.Invoke from a worker thread.</summary>
        public delegate void DisplayErrorInvoker(IWin32Window owner, Exception ex);

        /// <summary>Shows the error's message in a message box over owner.</summary>
        public static void DisplayError(IWin32Window owner, Exception ex)
        {
            MessageBox.Show(owner, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
