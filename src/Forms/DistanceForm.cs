using System.Windows.Forms;

namespace ZenreVik.Forms
{
    /// <summary>
    /// Class that contains the DistanceForm Class
    /// </summary>
    public partial class DistanceForm : Form
    {
        /// <summary>
        /// Creates a new instance of the form
        /// </summary>
        public DistanceForm()
        {
            InitializeComponent();
            // Replaces the designer placeholder text, so the window opens showing zero meters.
            setDistance(0);
        }

        /// <summary>
        /// Sets the distance to the new given distance (as string).
        /// </summary>
        /// <param name="distance">Distance in meters to display</param>
        internal void setDistance(double distance)
        {
            // 1000 or more shows kilometers (1500 gives 1.50), and values between 0 and 1 show
            // centimeters (0.25 gives 25.00). Zero and negative values stay in meters. Separators
            // follow the current culture.
            if (distance >= 1000)
                lblDistance.Text = (distance / 1000).ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " kilometer";
            else if (distance < 1 && distance > 0)
                lblDistance.Text = (distance * 100).ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " centimeter";
            else
                lblDistance.Text = distance.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " meter";
        }
    }
}
