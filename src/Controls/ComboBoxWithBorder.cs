using System.Windows.Forms;

namespace ZenreVik.Controls
{
    /// <summary>
    /// A pick-only combo box with a flat border.
    /// </summary>
    class ComboBoxWithBorder : ComboBox
    {
        public ComboBoxWithBorder()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.Flat;
        }
    }
}
