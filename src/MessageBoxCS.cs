using System.Windows.Forms;

namespace Velneto.RISr2.r2Common.Controls
{
    /// <summary>
    /// Shows a message to the user in a Windows Forms message box.
    /// </summary>
    public static class MessageBoxCS
    {
        public static void Show(string aText)
        {
            MessageBox.Show(aText);
        }
    }
}
