using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using pdfSigner;
using Xunit;
using static Security.Tests.Helpers;

namespace Security.Tests
{
    public class PdfSignerTests
    {
        static string Base64Pdf(int pages)
        {
            return Convert.ToBase64String(File.ReadAllBytes(MakePdf(Path.Combine(TempDir(), "in.pdf"), pages)));
        }

        [Fact]
        public void SelCertificateAnswersWithTheChosenCertificate()
        {
            X509Certificate2 certificate = StoreCertificate();
            Answer(PickSigner);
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
            File.WriteAllBytes(output, Convert.FromBase64String(new Class1().Sign_document(Base64Pdf(3), new[] { "700", "400", "60" })));

            Assert.Equal(new[] { 1, 2, 3 }, SignedPages(output));
            Assert.Equal(Enumerable.Repeat("Signature is Valid.", 3), Verdicts(output));
            Assert.Equal(Enumerable.Repeat("SHA-256", 3), Verdicts(output, label: "Signing Hash Algorithm"));
            Assert.Contains("Total document signed", Run("pdfsig", output));
            Assert.DoesNotContain(new string('\0', 16), File.ReadAllText(output, System.Text.Encoding.GetEncoding(28591)));
        }

        [Fact]
        public void SignDocumentCancelledInThePickerSignsNothing()
        {
            StoreCertificate();
            Answer(picker => picker.CancelButton.PerformClick());
            Assert.Null(new Class1().Sign_document(Base64Pdf(1), new[] { "700" }));
        }

        [Fact]
        public void SignAllPagesGivesEveryPageFieldTheOneSignature()
        {
            string dir = TempDir();
            PdfReader source = new PdfReader(MakePdf(Path.Combine(dir, "in.pdf"), 3));
            MemoryStream withFields = new MemoryStream();
            PdfStamper fields = new PdfStamper(source, withFields);
            List<string> names = new List<string>();
            for (int page = 1; page <= 3; page++)
            {
                names.Add("Signature" + page);
                fields.AddAnnotation(Class1.addSignature(fields, "Signature" + page, 450, 670, 500, 720), page);
            }
            fields.Close();

            X509Certificate2 card = new X509Certificate2(Data("signer.pfx"), PfxPassword);
            string output = Path.Combine(dir, "signed.pdf");
            using (FileStream file = new FileStream(output, FileMode.Create))
            {
                PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(withFields.ToArray()), file, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.SetCrypto(null, new[] { new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(card.RawData) }, null, PdfSignatureAppearance.WincerSigned);
                appearance.SetVisibleSignature("Signature1");
                appearance.CryptoDictionary = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Sha1);
                appearance.SignAllPages = true;
                System.util.NullValueDictionary<PdfName, int> exclusions = new System.util.NullValueDictionary<PdfName, int>();
                exclusions.Add(PdfName.Contents, 8192 * 2 + 2);
                appearance.PreClose(exclusions, 3, names);

                SignedCms cms = new SignedCms(new ContentInfo(SHA1.Create().ComputeHash(appearance.RangeStream)), false);
                cms.ComputeSignature(new CmsSigner(card), false);
                byte[] contents = new byte[8192];
                cms.Encode().CopyTo(contents, 0);
                PdfDictionary update = new PdfDictionary();
                update.Put(PdfName.Contents, new PdfString(contents).SetHexWriting(true));
                appearance.Close(update);
            }

            Assert.Equal(new[] { 1, 2, 3 }, SignedPages(output));
            Assert.Equal(Enumerable.Repeat("Signature is Valid.", 3), Verdicts(output));
            AcroFields signed = new PdfReader(output).AcroFields;
            PdfObject one = signed.GetFieldItem("Signature1").GetValue(0).Get(PdfName.V);
            Assert.All(names, name => Assert.Equal(one.ToString(), signed.GetFieldItem(name).GetValue(0).Get(PdfName.V).ToString()));
        }
    }
}
