using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

// Signing uses one temp folder under the system temp folder, and dialogs are answered on the
// test's own thread: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    static class Helpers
    {
        public const string PfxPassword = "secret";
        public const string SignerName = "Test Signer";

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A PDF with the given number of A4 pages, "Page n" on each; rotated pages turn by 90.</summary>
        public static string MakePdf(string path, int pages, params int[] rotated)
        {
            Document document = new Document(PageSize.A4);
            PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            for (int page = 1; page <= pages; page++)
            {
                document.SetPageSize(rotated.Contains(page) ? PageSize.A4.Rotate() : PageSize.A4);
                document.NewPage();
                document.Add(new Paragraph("Page " + page));
            }
            document.Close();
            return path;
        }

        public static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>pdfsig's verdict (or the line it labels so) on each signature, in the order it lists them.</summary>
        public static List<string> Verdicts(string pdf, string password = null, string label = "Signature Validation")
        {
            string output = Run("pdfsig", (password == null ? "" : "-opw " + password + " ") + "\"" + pdf + "\"");
            return output.Split('\n').Where(l => l.Contains(label + ":")).Select(l => l.Split(':')[1].Trim()).ToList();
        }

        /// <summary>The page of each signature field that holds a signature.</summary>
        public static List<int> SignedPages(string pdf, string password = null)
        {
            PdfReader reader = password == null ? new PdfReader(pdf) : new PdfReader(pdf, System.Text.Encoding.ASCII.GetBytes(password));
            AcroFields fields = reader.AcroFields;
            List<int> pages = fields.GetSignatureNames().Select(name => (int)fields.GetFieldPositions(name)[0]).OrderBy(p => p).ToList();
            reader.Close();
            return pages;
        }

        /// <summary>Puts a test certificate with its key in the CurrentUser My store, as its user does.</summary>
        public static X509Certificate2 StoreCertificate(string file = "signer.pfx")
        {
            Run("certmgr", "-add -c -p " + PfxPassword + " My \"" + Data(file) + "\"");
            return new X509Certificate2(Data(file), PfxPassword);
        }

        /// <summary>
        /// Answers the modal forms that the next call opens, one answer a form in turn: a WinForms
        /// timer on this thread runs inside the dialog's message loop.
        /// </summary>
        public static void Answer(params Action<Form>[] answers)
        {
            Queue<Action<Form>> pending = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                if (form == null)
                    return;
                answered.Add(form);
                pending.Dequeue()(form);
                if (pending.Count == 0)
                    timer.Dispose();
            };
            timer.Start();
        }

        public static T Find<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>().Select(c => c as T ?? Find<T>(c)).FirstOrDefault(c => c != null);
        }

        /// <summary>Picks the test certificate in the certificate picker and presses OK.</summary>
        public static void PickSigner(Form picker)
        {
            Pick(picker, SignerName);
        }

        /// <summary>Picks the certificate with the given name in the certificate picker and presses OK.</summary>
        public static void Pick(Form picker, string name)
        {
            ListBox list = Find<ListBox>(picker);
            list.ClearSelected();
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(item => item.ToString().StartsWith(name + "  "));
            picker.AcceptButton.PerformClick();
        }
    }
}
