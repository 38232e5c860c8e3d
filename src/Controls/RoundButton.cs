using System.Windows.Forms;

namespace ZenreVik.Controls
{
    /// <summary>
    /// The wizard's Next and Back button.
    /// </summary>
    class RoundButton : Button
    {
        public RoundButton()
        {
            FlatStyle = FlatStyle.Flat;
        }
    }
}
