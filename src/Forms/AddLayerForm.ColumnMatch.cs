/*
 * Checks a column name against the text in the X or Y column combo box, ignoring case.
 */
using System;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    partial class AddLayerForm : Form
    {
        #region Events
        private bool IsColumnX(string x)
        {
            // Reads the combo box text on each call; a null argument throws.
            return x.Equals(cbColumnX.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsColumnY(string x)
        {
            return x.Equals(cbColumnY.Text, StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion
    }
}
