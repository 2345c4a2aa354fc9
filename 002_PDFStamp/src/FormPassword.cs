/*
 * A fixed-size password dialog. Callers set the prompt in label2 and read Password. AcceptButton
 * and CancelButton make Enter and Escape act as OK and Cancel.
 */
using System;
using System.Windows.Forms;

namespace PDFStamp
{
    /// <summary>
    /// Asks for a password: the PDF open password in ClassPDFSigner and the PFX file password in
    /// PFXCertificate.Certificate. OK and Cancel close it with DialogResult.OK and Cancel.
    /// </summary>
    public class FormPassword : Form
    {
        public Label label1;
        public Label label2;
        public TextBox Password;
        public Button OK;
        public Button Cancel;

        public FormPassword()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.Password = new TextBox();
            this.OK = new Button();
            this.Cancel = new Button();
            this.SuspendLayout();
            // label2 carries the prompt, which callers replace
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Size = new System.Drawing.Size(360, 40);
            this.label2.Text = "Please enter the password.";
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 58);
            this.label1.Text = "Password:";
            this.Password.Location = new System.Drawing.Point(80, 55);
            this.Password.Size = new System.Drawing.Size(292, 20);
            this.Password.PasswordChar = '*';
            this.OK.Location = new System.Drawing.Point(216, 88);
            this.OK.Text = "OK";
            this.OK.DialogResult = DialogResult.OK;
            this.Cancel.Location = new System.Drawing.Point(297, 88);
            this.Cancel.Text = "Cancel";
            this.Cancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.OK;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(384, 123);
            this.Controls.AddRange(new Control[] { this.label2, this.label1, this.Password, this.OK, this.Cancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
