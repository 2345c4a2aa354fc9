using System.Drawing;
using System.Windows.Forms;

namespace DalneTo
{
    /// <summary>
    /// The main window. It checks the registration while it is created, so Program.IsRegister is
    /// known before Main tests it, and shows the product, version and registration in its title.
    /// </summary>
    public class frmMain : Form
    {
        public frmMain()
        {
            string registration = new ZenPDFSigner.Classes.CheckRegistration().ISRegistration();
            Text = Program.PName + " " + Program.Ver + " - " + registration;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);
        }
    }
}
