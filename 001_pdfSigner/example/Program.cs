// pdfSigner example: does the web page's part. Each call opens the certificate picker on the
// CurrentUser My store.
using System;
using System.IO;

namespace pdfSignerExample
{
    static class Program
    {
        /// <summary>
        /// The library's certificate picker is a WinForms dialog, so Main runs on an STA thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Anything other than five arguments prints the usage and returns 2.
            if (args.Length != 5)
            {
                Console.WriteLine("pdfSignerExample <in.pdf> <y positions, one a page: 700,400> <key> <date: \"Mon Dec 14 10:20:30 UTC+0530 2026\"> <signed.pdf>");
                return 2;
            }
            pdfSigner.Class1 signer = new pdfSigner.Class1();
            Console.WriteLine(signer.Quavatix("pdfSigner is ready"));
            Console.WriteLine("sel_certificate: " + signer.sel_certificate());

            // The PDF goes to the library as Base64 text, and the signed result comes back the
            // same way.
            string pdf = Convert.ToBase64String(File.ReadAllBytes(args[0]));
            string answer = signer.PDFSigner(pdf, args[1], args[2], args[3]);
            // A null answer means no certificate was chosen, and "N" means the key did not match;
            // any other answer is Base64 PDF data.
            if (answer == null)
                Console.WriteLine("PDFSigner: no certificate chosen");
            else if (answer == "N")
                Console.WriteLine("PDFSigner: N (the key is not the certificate's)");
            else
            {
                File.WriteAllBytes(args[4], Convert.FromBase64String(answer));
                Console.WriteLine("PDFSigner: signed PDF written to " + args[4]);
            }

            // Sign_document gets only the y positions, split on commas, so "700,400" becomes
            // {"700","400"}.
            string signedDocument = signer.Sign_document(pdf, args[1].Split(','));
            // For "signed.pdf" this gives "signed.Sign_document.pdf", so the second result does
            // not overwrite the first.
            string documentPath = Path.ChangeExtension(args[4], ".Sign_document.pdf");
            if (signedDocument == null)
                Console.WriteLine("Sign_document: no certificate chosen");
            else
            {
                File.WriteAllBytes(documentPath, Convert.FromBase64String(signedDocument));
                Console.WriteLine("Sign_document: signed PDF written to " + documentPath);
            }
            // Main returns 0 even when no certificate was chosen.
            return 0;
        }
    }
}
