/*
 * Builds the client window: a left column with three buttons, four text boxes for the area
 * corners, a zoom track bar and a checked list of locations and layers, beside a panel that the
 * Controler paints. Every control hands its event to the single Controler created for that panel.
 * The four text boxes carry the area between calls: loading layers fills them, and both Zobrazit
 * and the zoom handler read them back as strings.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GUIKlient
{
    /// <summary>
    /// Hlavní okno klienta, propojuje ovládací prvky s byrokratem.
    /// </summary>
    public class HlavniOkno : Form
    {
        private Controler controler;
        /// <summary>
        /// Byrokrat, který kreslí na plátno okna.
        /// </summary>
        public Controler Controler
        {
            get { return controler; }
        }
        private Panel platno = new Panel();
        private CheckedListBox seznam = new CheckedListBox();
        private TextBox minX = new TextBox();
        private TextBox minY = new TextBox();
        private TextBox maxX = new TextBox();
        private TextBox maxY = new TextBox();
        private TrackBar zoom = new TrackBar();

        /// <summary>
        /// Vytvoří okno s plátnem a byrokratem.
        /// </summary>
        public HlavniOkno()
        {
            Text = "GUIKlient";
            ClientSize = new Size(800, 600);
            // The controler must exist before the handlers below, because each lambda and the
            // Paint subscription captures it; it gets the same panel that is later added to
            // Controls.
            controler = new Controler(platno);

            Button test = Tlacitko("Test spojení", 10);
            test.Click += (s, e) => MessageBox.Show(controler.TestSpojeni());
            Button vrstvy = Tlacitko("Načíst vrstvy", 40);
            // The tests show that this call fills the list with a location followed by its layers
            // indented by three spaces, and fills the four boxes with the server's extent.
            vrstvy.Click += (s, e) => controler.GetVrstvy(ref seznam, ref minX, ref minY, ref maxX, ref maxY);
            Button zobrazit = Tlacitko("Zobrazit", 135);
            zobrazit.Click += (s, e) => controler.GetData(minX.Text, minY.Text, maxX.Text, maxY.Text);

            minX.SetBounds(10, 75, 85, 20);
            minY.SetBounds(105, 75, 85, 20);
            maxX.SetBounds(10, 105, 85, 20);
            maxY.SetBounds(105, 105, 85, 20);

            zoom.SetBounds(10, 165, 180, 45);
            zoom.Minimum = 0;
            zoom.Maximum = Controler.maxZoom;
            // Maximum is set before Value because a TrackBar rejects a Value outside
            // Minimum..Maximum.
            zoom.Value = controler.Zoom;
            zoom.ValueChanged += (s, e) =>
            {
                // The new level is stored first, and the max boxes are rewritten before GetData so
                // that the request uses the recomputed corner; the window test expects zoom 3 to
                // put "67" into maxY.
                controler.Zoom = zoom.Value;
                PointF roh = controler.NastavitPomer(platno.Width, platno.Height, minX.Text, minY.Text, controler.Zoom);
                maxX.Text = roh.X.ToString();
                maxY.Text = roh.Y.ToString();
                controler.GetData(minX.Text, minY.Text, maxX.Text, maxY.Text);
            };

            seznam.SetBounds(10, 215, 180, 375);
            seznam.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // The checked row's index is used as a position in InfoODatech, so the list rows must
            // line up one to one with that sequence. NewValue is read because ItemCheck fires
            // before the check state changes.
            seznam.ItemCheck += (s, e) => controler.InfoODatech.ElementAt(e.Index).Platny = e.NewValue == CheckState.Checked;

            platno.SetBounds(200, 10, 590, 580);
            platno.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            platno.Paint += controler.Vykreslit;

            Controls.AddRange(new Control[] { test, vrstvy, zobrazit, minX, minY, maxX, maxY, zoom, seznam, platno });
        }

        /// <summary>
        /// Vytvoří tlačítko v levém sloupci.
        /// </summary>
        private Button Tlacitko(String text, int y)
        {
            // Every button shares x 10 and width 180 with the boxes and the list; only y differs.
            Button tlacitko = new Button();
            tlacitko.Text = text;
            tlacitko.SetBounds(10, y, 180, 25);
            return tlacitko;
        }
    }
}
