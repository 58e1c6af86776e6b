// Stand-in for the maker's product information library (ProductPathInfo), which can't be had here:
// written for this project from its caller. MessageBox shows a message box under the product's
// caption.
using System.Windows.Forms;

namespace ProductPathInfo
{
    public static class ProductPathInfo
    {
        public const string ProductName = "Portfolio Manager";

        public static DialogResult MessageBox(string _text, MessageBoxButtons _buttons, MessageBoxIcon _icon)
        {
            return System.Windows.Forms.MessageBox.Show(_text, ProductName, _buttons, _icon);
        }
    }
}
