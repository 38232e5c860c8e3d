/*
 * Pairs display text with an arbitrary value for a WinForms combo box; Selected starts false.
 */
using System.Windows.Forms;

namespace ZenreVik.Helpers.Objects
{
    class ComboboxItem
    {
        internal string Text
        {
            get; set;
        }
        internal object Value
        {
            get; set;
        }
        internal bool Selected
        {
            get; set;
        }
        internal ComboboxItem(string _Text, object _Value)
        {
            this.Text = _Text;
            this.Value = _Value;
            this.Selected = false;
        }
        internal object getValue()
        {
            return this.Value;
        }
        /// <summary>
        /// ComboBox shows each item through ToString, so Text is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }
    }
}
