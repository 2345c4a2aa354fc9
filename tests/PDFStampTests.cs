/*
 * Tests PDFStamp end to end. Each test builds a PDF with MakePdf and signs it with a PFX file or
 * with a certificate picked from the CurrentUser My store. The results are checked through
 * iTextSharp and the pdfsig, pdftotext and pdfimages tools. Modal dialogs are answered through
 * Answer, which must be queued before the call that opens them, because that call blocks until the
 * dialog closes. The remaining tests cover password removal, page composition with ClassAdvance,
 * the watermark, XmlText, and the text that SendEMail returns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using PDFStamp;
using PDFStamp.MetaData;
using PDFStamp.Parameters;
using Xunit;
using static Security.Tests.Helpers;

namespace Security.Tests
{
    public class PDFStampTests
    {
        /// <summary>
        /// Every signer built here makes a visible signature with the reason "Approved" and the
        /// certificate name, in the rectangle 36,36 to 236,106, and carries empty metadata.
        /// </summary>
        static ClassPDFSigner Signer(string input, string output, ClassParameters.SigOnPage pages, string custom = null)
        {
            ClassParameters parameters = new ClassParameters { sigOnPage = pages, sigOnPageCustomizeNo = custom };
            parameters.Reason = "Approved";
            parameters.isVisibleCertificateName = true;
            parameters.Rectangle(36, 36, 236, 106);
            return new ClassPDFSigner { OpenAs = input, SaveAs = output, PInfo = parameters, MetaData = new ClassMetaData() };
        }

        /// <summary>
        /// The signed pages must match exactly and in ascending order, and pdfsig must call every
        /// signature valid. The password is needed to open an encrypted output.
        /// </summary>
        static void AssertSigned(string pdf, int[] pages, string password = null)
        {
            Assert.Equal(pages, SignedPages(pdf, password));
            Assert.Equal(Enumerable.Repeat("Signature is Valid.", pages.Length), Verdicts(pdf, password));
        }

        /// <summary>
        /// Builds a three-page PDF that uses the same user and owner password and allows printing.
        /// The final true asks iTextSharp for 128-bit encryption.
        /// </summary>
        static string Encrypted(string dir, string password)
        {
            string path = Path.Combine(dir, "locked.pdf");
            using (FileStream output = new FileStream(path, FileMode.Create))
                PdfEncryptor.Encrypt(new PdfReader(MakePdf(Path.Combine(dir, "plain.pdf"), 3)), output, Encoding.ASCII.GetBytes(password), Encoding.ASCII.GetBytes(password), PdfWriter.ALLOW_PRINTING, true);
            return path;
        }

        /// <summary>
        /// Each case uses a five-page input. "1,3-4" expands its range to pages 1, 3 and 4, and
        /// "9", which lies past the last page, ends up signing page 5.
        /// </summary>
        [Theory]
        [InlineData(ClassParameters.SigOnPage.First, null, new[] { 1 })]
        [InlineData(ClassParameters.SigOnPage.Last, null, new[] { 5 })]
        [InlineData(ClassParameters.SigOnPage.Both, null, new[] { 1, 5 })]
        [InlineData(ClassParameters.SigOnPage.All, null, new[] { 1, 2, 3, 4, 5 })]
        [InlineData(ClassParameters.SigOnPage.Customize, "1,3-4", new[] { 1, 3, 4 })]
        [InlineData(ClassParameters.SigOnPage.Customize, "9", new[] { 5 })]
        public void PfxSigningSignsTheChosenPages(ClassParameters.SigOnPage choice, string custom, int[] pages)
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "signed.pdf");
            ClassPDFSigner signer = Signer(MakePdf(Path.Combine(dir, "in.pdf"), 5), output, choice, custom);
            // Giving the password to the constructor loads the PFX without any dialog.
            signer.PFXCertificate = new PDFStamp.PFXCertificate.Certificate(Data("signer.pfx"), PfxPassword);

            Assert.True(signer.SignPFXStart());
            AssertSigned(output, pages);
        }

        [Fact]
        public void PfxSigningWithASavePasswordEncryptsTheSignedFile()
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "signed.pdf");
            ClassPDFSigner signer = Signer(MakePdf(Path.Combine(dir, "in.pdf"), 3), output, ClassParameters.SigOnPage.Both);
            signer.SavePassword = "pw";
            signer.PFXCertificate = new PDFStamp.PFXCertificate.Certificate(Data("signer.pfx"), PfxPassword);
            // A user's own file is placed in Personal/temp; the test checks that it still exists
            // after an encrypted save.
            string own = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "temp", "own.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(own));
            File.WriteAllText(own, "the user's own file");

            Assert.True(signer.SignPFXStart());
            // Without the password, opening the output throws, which shows the save password
            // encrypted the file.
            Assert.Throws<BadPasswordException>(() => new PdfReader(output));
            // On a three-page file, Both signs pages 1 and 3.
            AssertSigned(output, new[] { 1, 3 }, "pw");
            Assert.True(File.Exists(own));
            File.Delete(own);
        }

        [Fact]
        public void PfxFileWithoutPasswordOpensThroughThePathConstructor()
        {
            Assert.Equal(SignerName, new PDFStamp.PFXCertificate.Certificate(Data("nopass.pfx")).GetFieldValue("CN"));
        }

        [Fact]
        public void PfxWrongPasswordIsShownThenThrown()
        {
            // The error box is closed with OK; afterwards the constructor throws a plain
            // Exception, and Assert.Throws requires that exact type.
            Answer(box => box.DialogResult = DialogResult.OK);
            Assert.Throws<Exception>(() => new PDFStamp.PFXCertificate.Certificate(Data("signer.pfx"), "wrong"));
        }

        [Fact]
        public void SignedPdfCarriesTheMetaData()
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "signed.pdf");
            ClassPDFSigner signer = Signer(MakePdf(Path.Combine(dir, "in.pdf"), 1), output, ClassParameters.SigOnPage.First);
            // The values have to show up both in the Info dictionary and in the XMP metadata.
            signer.MetaData.Author = "Asha Rao";
            signer.MetaData.Title = "Income Tax Return";
            signer.MetaData.Keywords = "tax, return";
            signer.PFXCertificate = new PDFStamp.PFXCertificate.Certificate(Data("signer.pfx"), PfxPassword);

            Assert.True(signer.SignPFXStart());
            PdfReader reader = new PdfReader(output);
            Assert.Equal("Asha Rao", reader.Info["Author"]);
            string xmp = Encoding.UTF8.GetString(reader.Metadata);
            Assert.Contains("Asha Rao", xmp);
            Assert.Contains("Income Tax Return", xmp);
            Assert.Contains("tax, return", xmp);
        }

        [Fact]
        public void TokenSigningSignsWithTheCertificateChosenInThePicker()
        {
            // The certificate goes into the store so the picker lists it, and Answer is queued
            // before GetTokenCertificate opens the modal picker.
            StoreCertificate();
            string dir = TempDir();
            string output = Path.Combine(dir, "signed.pdf");
            ClassPDFSigner signer = Signer(MakePdf(Path.Combine(dir, "in.pdf"), 2), output, ClassParameters.SigOnPage.All);
            Answer(PickSigner);
            signer.TokenCertificate = PDFStamp.TokenCertificate.Certificate.GetTokenCertificate(IntPtr.Zero);

            Assert.True(signer.SignTokenStart());
            AssertSigned(output, new[] { 1, 2 });
            // pdfsig reports SHA-256 as the hash algorithm for each of the two signatures.
            Assert.Equal(new[] { "SHA-256", "SHA-256" }, Verdicts(output, label: "Signing Hash Algorithm"));
        }

        [Fact]
        public void TokenSigningFailsCleanlyWhenTheSignatureOutgrowsItsSpace()
        {
            // The signature made with wide.pfx does not fit in the space reserved for it:
            // SignTokenStart returns false and the output file is never created.
            StoreCertificate("wide.pfx");
            string dir = TempDir();
            string output = Path.Combine(dir, "signed.pdf");
            ClassPDFSigner signer = Signer(MakePdf(Path.Combine(dir, "in.pdf"), 1), output, ClassParameters.SigOnPage.First);
            Answer(picker => Pick(picker, "Wide Signer"));
            signer.TokenCertificate = PDFStamp.TokenCertificate.Certificate.GetTokenCertificate(IntPtr.Zero);

            Assert.False(signer.SignTokenStart());
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void TokenPickerCancelledLeavesNoCertificate()
        {
            Answer(picker => picker.CancelButton.PerformClick());
            // Cancelling the picker leaves Card null.
            Assert.Null(PDFStamp.TokenCertificate.Certificate.GetTokenCertificate(IntPtr.Zero).Card);
        }

        [Fact]
        public void PasswordRemovalAsksAgainAfterAWrongPassword()
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "open.pdf");
            string prompt = null;
            // The signer's OpenPassword "wrong" fails, so the prompt opens exactly once. The
            // answer saves the prompt text and enters the correct password "open".
            Answer(form =>
            {
                FormPassword password = (FormPassword)form;
                prompt = password.label2.Text;
                password.Password.Text = "open";
                password.OK.PerformClick();
            });

            Assert.True(new ClassPDFSigner { OpenPassword = "wrong" }.SaveAsPasswordRemove(Encrypted(dir, "open"), output));
            // The prompt begins with the quoted file name, which is why the example turns paths
            // into full paths.
            Assert.StartsWith("'locked.pdf' is protected.", prompt);
            PdfReader reader = new PdfReader(output);
            Assert.False(reader.IsEncrypted());
            Assert.Equal(3, reader.NumberOfPages);
        }

        [Fact]
        public void PasswordRemovalCancelledInThePromptThrows()
        {
            string dir = TempDir();
            Answer(form => ((FormPassword)form).Cancel.PerformClick());
            // The message must match exactly, including the trailing CRLF.
            Exception error = Assert.Throws<Exception>(() => new ClassPDFSigner().SaveAsPasswordRemove(Encrypted(dir, "open"), Path.Combine(dir, "open.pdf")));
            Assert.Equal("The operation was canceled by the user.\r\n", error.Message);
        }

        [Fact]
        public void ClassAdvanceComposesPagesTextAndImage()
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "composed.pdf");
            string image = Path.Combine(dir, "logo.png");
            new Bitmap(16, 16, PixelFormat.Format24bppRgb).Save(image, ImageFormat.Png);
            ClassAdvance advance = new ClassAdvance();
            // Page 2 of the source is rotated. Importing 3 and then 2 makes output page 1 source
            // page 3, and output page 2 the rotated page, 842 wide.
            advance.OpenReader(MakePdf(Path.Combine(dir, "in.pdf"), 3, 2));
            advance.OpenWriter(output);
            advance.ImportPage(3);
            advance.ImportPage(2);
            advance.WriteTextOnPos("Plain", 72, 100, "Helvetica", 12, 0);
            // With a space of 20 at x 300, the centre of "A" lands at 300 and the centre of "B" at
            // 320.
            advance.WriteTextOnPos("AB", 300, 200, "Helvetica", 12, 20);
            Assert.True(advance.WriteImageOnPos(72, 300, image));
            advance.CloseWriter();

            PdfReader reader = new PdfReader(output);
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(842, reader.GetPageSizeWithRotation(2).Width);
            Assert.Contains("Page 3", Run("pdftotext", "-f 1 -l 1 " + output + " -"));
            string words = Run("pdftotext", "-f 2 -l 2 -bbox " + output + " -");
            Assert.Contains("Page 2", Run("pdftotext", "-f 2 -l 2 " + output + " -"));
            // Left is where plain text starts; boxed characters are centred BoxSpace apart; Top counts from the top.
            Assert.Equal(72, Word(words, "Plain")[0], 0);
            Assert.Equal(300, (Word(words, "A")[0] + Word(words, "A")[2]) / 2, 0);
            Assert.Equal(320, (Word(words, "B")[0] + Word(words, "B")[2]) / 2, 0);
            Assert.InRange(Word(words, "A")[3], 195, 203);
            // pdfimages must list exactly one image on page 2.
            Assert.Single(Run("pdfimages", "-list " + output).Split('\n'), l => l.TrimStart().StartsWith("2 "));
        }

        /// <summary>
        /// Returns xMin, yMin, xMax and yMax for the first bbox line ending in
        /// "&gt;word&lt;/word&gt;", parsed with the invariant culture. First throws if no such word
        /// exists.
        /// </summary>
        static double[] Word(string bbox, string word)
        {
            string line = bbox.Split('\n').First(l => l.EndsWith(">" + word + "</word>"));
            return new[] { "xMin", "yMin", "xMax", "yMax" }.Select(name => double.Parse(line.Split(new[] { name + "=\"" }, StringSplitOptions.None)[1].Split('"')[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void WatermarkRunsAlongTheDiagonalOfEveryPage()
        {
            string dir = TempDir();
            PdfReader reader = new PdfReader(ClassAdvance.WriteToPdf(MakePdf(Path.Combine(dir, "in.pdf"), 2), "CONFIDENTIAL"));
            for (int page = 1; page <= 2; page++)
            {
                string content = Encoding.ASCII.GetString(reader.GetPageContent(page));
                Assert.Contains("(CONFIDENTIAL)Tj", content);
                // cos and sin of atan2(842, 595), the A4 diagonal
                Assert.Contains("0.57", content.Substring(content.IndexOf("Tm") - 40, 40));
            }
        }

        [Fact]
        public void XmlTextWritesOverALongerFileWhole()
        {
            string dir = TempDir();
            string output = Path.Combine(dir, "out.pdf");
            // The output is first filled with 200000 bytes of 'x'. It then ends in "%%EOF\n" and
            // parses as one page only if none of those bytes remain after the PDF.
            File.WriteAllBytes(output, Enumerable.Repeat((byte)'x', 200000).ToArray());

            Assert.True(new ClassAdvance().XmlText("form.xml", MakePdf(Path.Combine(dir, "in.pdf"), 1), output));
            Assert.EndsWith("%%EOF\n", File.ReadAllText(output));
            Assert.Equal(1, new PdfReader(output).NumberOfPages);
        }

        /// <summary>
        /// The cases are an empty account, a blank recipient " ", and an empty subject. Each
        /// returns the listed text instead of sending.
        /// </summary>
        [Theory]
        [InlineData("", "you@example.com", "Hi", "You do not have account configured for sending e-mail.")]
        [InlineData("me@example.com", " ", "Hi", "The message could not be sent.\nYou must specify recipient for the message.")]
        [InlineData("me@example.com", "you@example.com", "", "This message has no subject.")]
        public void SendEMailRefusesAMessageWithSomethingMissing(string account, string recipients, string subject, string answer)
        {
            Assert.Equal(answer, new ClassPDFSigner().SendEMail(account, "127.0.0.1", "pw", "25", recipients, subject, "Body", "", true));
        }

        [Fact]
        public void SendEMailReturnsTheTransportErrorAsText()
        {
            // Port 0 gets a free port, and the listener stops right away, so connecting to that
            // port is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();

            string answer = new ClassPDFSigner().SendEMail("me@example.com", "127.0.0.1", "pw", port, "you@example.com", "Hi", "Body", "", true);
            // The transport error is matched case-insensitively on "refused".
            Assert.Contains("refused", answer, StringComparison.OrdinalIgnoreCase);
        }
    }
}
