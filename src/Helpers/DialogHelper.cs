/*
 * Shows a modal WPF warning box with a single OK button and returns once the user closes it.
 */
using System.Windows;

namespace DorveDex.Helpers
{
    class DialogHelper
    {
        public static void ShowMessageDialog(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
