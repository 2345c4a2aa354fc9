/*
 * Tests the Class1 entry points: sel_certificate, PDFSigner and Sign_document. Each test calls
 * StoreCertificate and then Answer before the Class1 call, so the queued picker action is ready
 * whenever a picker appears. Signed output is decoded to a file and checked with pdfsig through
 * the helpers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using pdfSigner;
using Xunit;
using static Security.Tests.Helpers;

namespace Security.Tests
{
    public class PdfSignerTests
    {
        /// <summary>
        /// Writes a PDF with the given page count into a temp directory and returns its bytes as
        /// base64, the input form every Class1 call here takes.
        /// </summary>
        static string Base64Pdf(int pages)
        {
            return Convert.ToBase64String(File.ReadAllBytes(MakePdf(Path.Combine(TempDir(), "in.pdf"), pages)));
        }

        [Fact]
        public void SelCertificateAnswersWithTheChosenCertificate()
        {
            X509Certificate2 certificate = StoreCertificate();
            Answer(PickSigner);
            // The answer is split on '#'; fields 2, 3 and 4 must hold the serial number, the
            // subject and the thumbprint, and fields 0 and 1 are not checked.
            string[] answer = new Class1().sel_certificate().Split('#');

            Assert.Equal(certificate.SerialNumber, answer[2]);
            Assert.Contains("CN=" + SignerName, answer[3]);
            Assert.Equal(certificate.Thumbprint, answer[4]);
        }

        [Fact]
        public void PDFSignerRefusesAKeyThatIsNotTheCertificates()
        {
            StoreCertificate();
            Answer(PickSigner);
            // Uses the same layout as the fixed date string in the earlier-date test, with
            // invariant culture so day and month names stay English.
            string now = DateTime.Now.ToString("ddd MMM d HH:mm:ss 'UTC'zzz yyyy", CultureInfo.InvariantCulture);
            Assert.Equal("N", new Class1().PDFSigner(Base64Pdf(2), "700,400", "not-the-key", now));
        }

        [Fact]
        public void PDFSignerFindsNoCertificateValidOnAnEarlierDate()
        {
            StoreCertificate();
            Answer(picker => picker.AcceptButton.PerformClick());
            Assert.Null(new Class1().PDFSigner(Base64Pdf(1), "700", "key", "Mon Jan 1 10:00:00 UTC+0530 1990"));
        }

        [Fact]
        public void SignDocumentReturnsThePdfSignedWithSha256OnEveryPage()
        {
            StoreCertificate();
            Answer(PickSigner);
            string output = Path.Combine(TempDir(), "signed.pdf");
            // Three positions are passed for a three-page PDF.
            File.WriteAllBytes(output, Convert.FromBase64String(new Class1().Sign_document(Base64Pdf(3), new[] { "700", "400", "60" })));

            Assert.Equal(new[] { 1, 2, 3 }, SignedPages(output));
            Assert.Equal(Enumerable.Repeat("Signature is Valid.", 3), Verdicts(output));
            Assert.Equal(Enumerable.Repeat("SHA-256", 3), Verdicts(output, label: "Signing Hash Algorithm"));
            Assert.Contains("Total document signed", Run("pdfsig", output));
            // Reading the file as ISO-8859-1 maps each byte to one char, so this finds any run of
            // 16 zero bytes.
            Assert.DoesNotContain(new string('\0', 16), File.ReadAllText(output, System.Text.Encoding.GetEncoding(28591)));
        }

        [Fact]
        public void SignDocumentCancelledInThePickerSignsNothing()
        {
            StoreCertificate();
            Answer(picker => picker.CancelButton.PerformClick());
            // Cancelling the picker must give null, not a PDF.
            Assert.Null(new Class1().Sign_document(Base64Pdf(1), new[] { "700" }));
        }
    }
}
