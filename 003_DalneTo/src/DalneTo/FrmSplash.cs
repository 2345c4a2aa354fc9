using System.Drawing;
using System.Windows.Forms;

namespace DalneTo
{
    /// <summary>The splash window that Program.Main creates while the main window is built.</summary>
    public class FrmSplash : Form
    {
        public FrmSplash()
        {
            Label name = new Label { Text = Program.PName, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(name);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 120);
        }
    }
}
