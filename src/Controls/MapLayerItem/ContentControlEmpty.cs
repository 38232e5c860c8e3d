using System.Windows.Forms;

namespace ZenreVik.Controls.MapLayerItem
{
    /// <summary>
    /// Class that display nothing on Content layerItem
    /// </summary>
    public partial class ContentControlEmpty : UserControl
    {
        #region Constructeur et initialisation

        /// <summary>
        /// Initializing the control
        /// </summary>
        public ContentControlEmpty()
        {
            // Shown as a layer's content while its VisualizeDataTask is set; at 1 by 1 pixel it
            // takes almost no room.
            InitializeComponent();
        }

        #endregion
    }
}
