/*
 * Signs PDF files with either a TokenCertificate that returns finished signature bytes or a
 * PFXCertificate whose private key iTextSharp uses directly, rewrites a password-protected PDF
 * into an unprotected copy, and sends e-mail, all through a COM-visible class driven by its public
 * fields. A caller fills OpenAs, SaveAs, the two passwords, a certificate object, MetaData and
 * PInfo, then calls SignTokenStart() or SignPFXStart() with no arguments. Each of these opens the
 * source, asks for a new open password through FormPassword when the reader rejects one,
 * optionally makes a copy encrypted with SavePassword, and hands pages to its per-page overload
 * according to PInfo.sigOnPage. Multi-page modes chain temporary files in TempFolder, each signed
 * in append mode from the previous output, and copy the last one to SaveAs. OpenAs points at the
 * encrypted copy during signing and is set back at the end, and a password typed into the prompt
 * stays in OpenPassword.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net.Mail;

using iTextSharp.text;
using iTextSharp.text.pdf;

using PDFStamp.TokenCertificate;
using PDFStamp.MetaData;
using PDFStamp.Parameters;
using PDFStamp.PFXCertificate;

namespace PDFStamp
{
    /// <summary>
    ///  PDFStamp class used as COM object
    /// </summary>
    [GuidAttribute("30968de7-eae6-498e-ac77-327fec2d7d16")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ClassPDFSigner
    {
        /// <summary>
        /// Gets path of file which is to be signed or remove password
        /// </summary>
        public string OpenAs = null;
        /// <summary>
        /// Gets path where signed or remove password file to saved
        /// </summary>
        public string SaveAs = null;
        /// <summary>
        /// Gets open password of opening pdf file
        /// </summary>
        public string OpenPassword = null;
        /// <summary>
        /// Gets save password of saving pdf file
        /// </summary>
        public string SavePassword = null;
        /// <summary>
        /// Class PFXCertificate for reading Certificate
        /// </summary>
        [ComVisible(true)]
        public PFXCertificate.Certificate PFXCertificate;
        /// <summary>
        /// Class TokenCertificate for reading Certificate
        /// </summary>
        [ComVisible(true)]
        public TokenCertificate.Certificate TokenCertificate;
        /// <summary>
        /// Class MetaData for reading Metadata
        /// </summary>
        [ComVisible(true)]
        public ClassMetaData MetaData;
        /// <summary>
        /// Class Parameters for reading signing Parameters
        /// </summary>
        [ComVisible(true)]
        public ClassParameters PInfo;
        /// <summary>
        /// The library's own work folder under the system temp folder, for the encrypted copy and
        /// the chained per-page files.
        /// </summary>
        private static string TempFolder => System.IO.Path.GetTempPath() + @"PDFStamp\";
        /// <summary>
        /// Remove password from pdf file
        /// </summary>
        /// <param name="FileOpenAs">File path</param>
        /// <param name="FileSaveAs">Save file path</param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool SaveAsPasswordRemove(String FileOpenAs, string FileSaveAs)
        {
            // Reader is declared outside the retry loop, and each pass builds a new reader with
            // whatever password is known at that moment.
            PdfReader Reader = null;
            // The password lives in a local copy, so a password typed into the prompt below
            // changes only this method's attempt and leaves the OpenPassword field as it was,
            // unlike the two signing entry points.
            string openpassword = "";
            if (OpenPassword != null)
            {
                openpassword = OpenPassword;
            }

            // The loop repeats only after a "Bad user password" failure followed by a new password
            // from the prompt; success breaks out, and every other outcome throws.
            while (true)
            {
                try
                {
                    // A null local is possible only just before the cancel path throws, so in
                    // practice this test separates "no password" from a typed one.
                    if (openpassword == "" || openpassword == null) //no password
                    {
                        Reader = new PdfReader(FileOpenAs);
                    }
                    else
                    {
                        // The password reaches the reader as one byte per character, produced by
                        // ConvertToByte.
                        Reader = new PdfReader(FileOpenAs, ConvertToByte(openpassword));
                    }
                    // The pages are rebuilt into a fresh Document whose writer has no encryption
                    // set, so the saved file opens without a password; the source file itself is
                    // only read.
                    Document D = new Document();
                    using FileStream output = new FileStream(FileSaveAs, FileMode.Create);
                    // GetInstance binds the writer to the output stream, and content can be added
                    // only after Open on the next line.
                    PdfWriter W = PdfWriter.GetInstance(D, output);
                    D.Open();
                    // This size applies only until the loop sets each page's own size before
                    // NewPage.
                    D.SetPageSize(PageSize.Ledger.Rotate());

                    PdfContentByte cb = W.DirectContent;

                    // Reader page numbers start at 1 and run through NumberOfPages inclusive.
                    for (int pageCounter = 1; pageCounter <= Reader.NumberOfPages; pageCounter++)
                    {
                        // Setting the size before NewPage gives the new page the source page's
                        // size with its rotation applied, so a 612-by-792 page with rotation 90
                        // becomes a page 792 wide and 612 tall.
                        D.SetPageSize(Reader.GetPageSizeWithRotation(pageCounter));
                        D.NewPage();

                        // Each imported page is a template of the source page's content, drawn
                        // onto the direct content layer below.
                        PdfImportedPage page = W.GetImportedPage(Reader, pageCounter);
                        // The rotation is read so that rotated pages can be turned upright when
                        // drawn, because the output pages carry no rotation of their own.
                        int rotation = Reader.GetPageRotation(pageCounter);
                        // The matrix (0, -1, 1, 0, 0, h) maps an imported point (x, y) to (y, h −
                        // x); for the 612-by-792 page above h is 612, so the point (612, 0) lands
                        // at (0, 0) and the point (0, 0) at (0, 612), turning the content a
                        // quarter turn to fill the rotated page, while unrotated pages are drawn
                        // with the identity matrix.
                        if (rotation == 90 || rotation == 270)
                            cb.AddTemplate(page, 0, -1.0f, 1.0f, 0, 0,
                                               Reader.GetPageSizeWithRotation(pageCounter).Height);
                        else
                            cb.AddTemplate(page, 1.0f, 0, 0, 1.0f, 0, 0);
                    }
                    // Closing the document flushes the last page through the writer; the using
                    // declaration then closes the file stream when the try block ends.
                    D.Close();
                    break;
                }
                catch (Exception ex)
                {
                    // Only an exception whose message equals this exact text triggers the prompt;
                    // any other text, including the same meaning worded differently, falls through
                    // to the rethrow.
                    if (ex.Message == "Bad user password")
                    {
                        FormPassword FP = new FormPassword();
                        FP.Text = "Open Password";
                        // The prompt shows just the file name: for a path such as C:\docs\a.pdf
                        // the parent path C:\docs has length 7, and Substring(8) leaves a.pdf.
                        FP.label2.Text = "'" + FileOpenAs.Substring(System.IO.Directory.GetParent(FileOpenAs).FullName.Length + 1) + "' is protected. Please enter a document open password.";
                        if (FP.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            openpassword = FP.Password.Text;
                        }
                        else
                        {
                            // Cancelling ends the method with an exception, so the caller sees a
                            // cancel as an error rather than as a false return.
                            openpassword = null;
                            throw new Exception("The operation was canceled by the user.\r\n");
                        }
                    }
                    else
                    {
                        // Other failures are rethrown as a plain Exception carrying only the
                        // message, so the original exception type and stack trace are not passed
                        // on.
                        throw new Exception(ex.Message);
                    }
                }
            }

            // Reaching this line means the loop broke after a complete write; this method never
            // returns false.
            return true;
        }

        /// <summary>
        /// Call before Signing if signature token is used
        /// </summary>
        /// PDFStamp.SignTokenStart(); 
        /// <returns></returns>
        [ComVisible(true)]
        public bool SignTokenStart()
        {
            // Status stays false if PInfo.sigOnPage matches none of the cases below.
            bool Status = false;
            // R outlives the retry loop because the Last, Both, All and Customize cases read
            // R.NumberOfPages from it.
            PdfReader R = null;
            string currPath = "";
            string FinalFile = "";
            // SourceFile keeps the caller's OpenAs so it can be restored after OpenAs has pointed
            // at the encrypted copy.
            string SourceFile = OpenAs;
            while (true)
            {
                try
                {
                    // The library's own folder under the system temp folder is wiped at the start, so
                    // files left by an earlier run are never chained into this one.
                    currPath = TempFolder;
                    if (System.IO.Directory.Exists(currPath))
                        System.IO.Directory.Delete(currPath, true);
                    if (OpenPassword == "" || OpenPassword == null) //no password
                    {
                        R = new PdfReader(OpenAs);
                    }
                    else
                    {
                        R = new PdfReader(OpenAs, ConvertToByte(OpenPassword));
                    }
                    if (SavePassword != "" && SavePassword != null) //password
                    {
                        // This FinalFile value is not used as is, because every case that chains
                        // files sets FinalFile again before its loop.
                        FinalFile = OpenAs;
                        System.IO.Directory.CreateDirectory(currPath);
                        // The Exists check after CreateDirectory guards the encryption step; if
                        // the folder is missing, OpenAs keeps naming the source.
                        if (System.IO.Directory.Exists(currPath))
                        {
                            // Before any signing, the source is copied into an encrypted file that
                            // uses SavePassword as both the user and owner password, and printing
                            // and screen readers are allowed. From here on OpenAs points at that
                            // copy, which is why the per-page methods open with SavePassword
                            // whenever it is set. OpenAs names the source again at the end.
                            PdfEncryptor.Encrypt(R, new FileStream(currPath + "tempProtected.pdf", FileMode.Append), true, SavePassword, SavePassword, PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_SCREENREADERS);
                            OpenAs = currPath + "tempProtected.pdf";
                            // R is reopened on the encrypted copy, so page counts read below come
                            // from the file that is actually signed.
                            R = new PdfReader(OpenAs, ConvertToByte(SavePassword));
                        }
                    }
                    break;
                }
                catch (Exception Ex)
                {
                    // A typed password is stored in the OpenPassword field, so the per-page calls
                    // below and later calls on this object reuse it without asking again.
                    if (Ex.Message == "Bad user password")
                    {
                        FormPassword FP = new FormPassword();
                        FP.Text = "Open Password";
                        // The prompt shows the file name without its folder, as in
                        // SaveAsPasswordRemove.
                        FP.label2.Text = "'" + OpenAs.Substring(System.IO.Directory.GetParent(OpenAs).FullName.Length + 1) + "' is protected. Please enter a document open password.";
                        if (FP.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            OpenPassword = FP.Password.Text;
                        }
                        else
                        {
                            OpenPassword = null;
                            throw new Exception("The operation was canceled by the user.\r\n");
                        }
                    }
                    else
                    {
                        // Failures other than a bad password are rethrown with only their message.
                        throw new Exception(Ex.Message);
                    }
                }
            }
            // First, Last and a single Customize page sign straight from OpenAs to SaveAs; Both,
            // All and Customize lists or ranges chain per-page files and copy the last one to
            // SaveAs.
            switch (PInfo.sigOnPage)
            {
                case ClassParameters.SigOnPage.First:
                    // Page 1 is signed once, directly from OpenAs into SaveAs, with no temporary
                    // files.
                    Status = SignTokenStart(1, OpenAs, SaveAs);
                    break;
                case ClassParameters.SigOnPage.Last:
                    // Last uses the page count of the reader opened above, which is the encrypted
                    // copy when SavePassword is set.
                    Status = SignTokenStart(R.NumberOfPages, OpenAs, SaveAs);
                    break;
                // Both signs page 1 and then the last page, each in its own pass over the file
                // from the pass before.
                case ClassParameters.SigOnPage.Both:
                    Status = true;
                    currPath = TempFolder;
                    FinalFile = OpenAs;
                    System.IO.Directory.CreateDirectory(currPath);
                    if (System.IO.Directory.Exists(currPath))
                    {
                        for (int page = 1; page <= R.NumberOfPages; page++)
                        {
                            // Each pass reads the previous pass's output and writes
                            // temp<page>.pdf, so every signature lands on top of the earlier ones;
                            // once Status is false, && skips the remaining signing calls.
                            Status = Status && SignTokenStart(page, FinalFile, currPath + "temp" + page.ToString() + ".pdf");
                            FinalFile = currPath + "temp" + page.ToString() + ".pdf";

                            // After page 1 the counter jumps to NumberOfPages − 1 and the loop
                            // increment moves it to the last page: a 5-page file signs pages 1 and
                            // 5, a 2-page file pages 1 and 2, and a 1-page file only page 1.
                            if (R.NumberOfPages > 1 && page == 1)
                                page = R.NumberOfPages - 1;
                        }
                        try
                        {
                            // The last chained file overwrites any existing SaveAs, and deleting
                            // the folder removes the chain together with tempProtected.pdf; an
                            // error in either step is reported only through a false Status.
                            System.IO.File.Copy(FinalFile, SaveAs, true);
                            System.IO.Directory.Delete(currPath, true);
                        }
                        catch
                        {
                            Status = false;
                        }
                    }
                    else
                        Status = false;
                    break;
                // All signs every page in order, each pass adding one signature to the previous
                // pass's file, so a 3-page file passes through temp1.pdf, temp2.pdf and temp3.pdf.
                case ClassParameters.SigOnPage.All:
                    Status = true;
                    currPath = TempFolder;
                    FinalFile = OpenAs;
                    System.IO.Directory.CreateDirectory(currPath);
                    if (System.IO.Directory.Exists(currPath))
                    {
                        for (int page = 1; page <= R.NumberOfPages; page++)
                        {
                            Status = Status && SignTokenStart(page, FinalFile, currPath + "temp" + page.ToString() + ".pdf");
                            // A failed page returns false at once, before the copy to SaveAs and
                            // before the closing block that sets OpenAs back.
                            if (Status == false) return false;
                            FinalFile = currPath + "temp" + page.ToString() + ".pdf";
                        }
                        try
                        {
                            System.IO.File.Copy(FinalFile, SaveAs, true);
                            System.IO.Directory.Delete(currPath, true);
                        }
                        catch
                        {
                            Status = false;
                        }
                    }
                    else
                        Status = false;
                    break;
                case ClassParameters.SigOnPage.Customize:
                    // A value holding "-" or "," is read as a list of pages and ranges that are
                    // chained like All; anything else is read as one page number.
                    if (PInfo.sigOnPageCustomizeNo.Contains("-") || PInfo.sigOnPageCustomizeNo.Contains(","))
                    {
                        Status = true;
                        currPath = TempFolder;
                        FinalFile = OpenAs;
                        System.IO.Directory.CreateDirectory(currPath);
                        if (System.IO.Directory.Exists(currPath))
                        {
                            // For "2-4,7" the comma split gives "2-4" and "7"; the first signs
                            // pages 2, 3 and 4, and the second signs page 7, in that order.
                            String[] totalNoOfPages = PInfo.sigOnPageCustomizeNo.Split(',');

                            for (int i = 0; i < totalNoOfPages.Length; i++)
                            {
                                // A piece without "-" yields a one-element array and is taken as a
                                // single page; a piece with "-" is taken as a range from its first
                                // to its second part.
                                String[] PageNoArray = totalNoOfPages[i].Split('-');
                                if (PageNoArray.Length <= 1)
                                {
                                    // Prefixing "0" makes an empty piece parse as page 0 instead
                                    // of throwing, and page 0 is skipped. Input such as "3" still
                                    // gives 3. A non-digit throws FormatException, and any value
                                    // above 32767 overflows Int16.
                                    int actualPageNo = Convert.ToInt16("0" + PageNoArray[0]);
                                    if (actualPageNo == 0) continue;
                                    // Each signed page becomes the input of the next, so pages
                                    // listed in the value are signed in the order written.
                                    Status = Status && SignTokenStart(actualPageNo, FinalFile, currPath + "temp" + actualPageNo.ToString() + ".pdf");
                                    FinalFile = currPath + "temp" + actualPageNo.ToString() + ".pdf";
                                }
                                else
                                {
                                    // With the "0" prefix an open end such as "3-" gives lastPage
                                    // 0, so the inner loop runs zero times, and a reversed range
                                    // such as "5-2" likewise signs nothing.
                                    int firstPage = Convert.ToInt16("0" + PageNoArray[0]);
                                    int lastPage = Convert.ToInt16("0" + PageNoArray[1]);
                                    // Every page from firstPage to lastPage inclusive is signed,
                                    // each pass writing temp<j>.pdf from the file before it.
                                    for (int j = firstPage; j <= lastPage; j++)
                                    {
                                        Status = Status && SignTokenStart(j, FinalFile, currPath + "temp" + j.ToString() + ".pdf");
                                        FinalFile = currPath + "temp" + j.ToString() + ".pdf";
                                    }
                                }
                            }
                            try
                            {
                                // As in Both and All, the final chained file replaces SaveAs and
                                // the temp folder is removed, with any failure turned into false.
                                System.IO.File.Copy(FinalFile, SaveAs, true);
                                System.IO.Directory.Delete(currPath, true);
                            }
                            catch
                            {
                                Status = false;
                            }
                        }
                        else
                            Status = false;
                    }
                    else
                    {
                        // For a single value the "0" prefix turns an empty string into page 0,
                        // which is then read as page 1.
                        int MyPageNo = Convert.ToInt16("0" + PInfo.sigOnPageCustomizeNo);
                        if (MyPageNo == 0)
                        {
                            MyPageNo = 1;
                        }
                        // A number above the page count is clamped to the last page, so "12" on a
                        // 5-page file signs page 5.
                        if (MyPageNo > R.NumberOfPages)
                            Status = SignTokenStart(R.NumberOfPages, OpenAs, SaveAs);
                        else
                            Status = SignTokenStart(MyPageNo, OpenAs, SaveAs);
                    }
                    break;
            }

            // The temp folder holding tempProtected.pdf is removed only when a save password
            // created it, and OpenAs is set back to the source.
            if (SavePassword != "" && SavePassword != null)//password
            {
                // currPath names the temp folder here whenever the try block ran, so the encrypted
                // copy is removed even for First and Last, which never touch the folder
                // themselves.
                if (System.IO.Directory.Exists(currPath))
                    System.IO.Directory.Delete(currPath, true);
                OpenAs = SourceFile;
            }
            // The result is true only when the chosen case signed its pages and, for chained
            // cases, the copy to SaveAs and the folder removal succeeded.
            return Status;
        }

        /// <summary>
        /// Call before Signing If signature token is used.
        /// Specify Page No on which signature is to appear
        /// </summary>
        /// PDFStamp.SignTokenStart(page, OpenAs, SaveAs); 
        /// <param name="page">Page No where signature to appear</param>
        /// <param name="OpenAs"></param>
        /// <param name="SaveAs"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool SignTokenStart(int page, String OpenAs, string SaveAs)
        {
            // The parameters OpenAs and SaveAs hide the fields of the same names, so this overload
            // reads and writes only the files passed in.
            PdfReader R;
            // SavePassword wins when set, because in that case every input this method gets was
            // encrypted with it; otherwise OpenPassword is used, or no password when that is empty
            // too.
            if (SavePassword == "" || SavePassword == null)//password
            {
                if (OpenPassword == "" || OpenPassword == null) //no password
                {
                    R = new PdfReader(OpenAs);
                }
                else
                {
                    R = new PdfReader(OpenAs, ConvertToByte(OpenPassword));
                }
            }
            else
            {
                R = new PdfReader(OpenAs, ConvertToByte(SavePassword));
            }
            using FileStream fout = new FileStream(SaveAs, FileMode.Create, FileAccess.Write);
            // '\0' keeps the input's PDF version, null keeps the working data in memory instead of
            // a temp file, and true appends the signature as a new revision, so signatures added
            // by earlier chained passes stay in the file.
            PdfStamper stamper = PdfStamper.CreateSignature(R, fout, '\0', null, true);
            // MetaData supplies both the info dictionary entries and the XMP stream written with
            // this revision.
            stamper.MoreInfo = MetaData.GetMetaData();
            stamper.XmpMetadata = MetaData.GetStreamedMetaData();
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
            appearance.Acro6Layers = true;
            // Only the certificate chain is given here; the bytes to sign are produced and signed
            // by hand after PreClose below.
            appearance.SetCrypto(null, TokenCertificate.Chain, null, PdfSignatureAppearance.WincerSigned);


            // An empty Reason, Contact or Location leaves that entry out of the signature
            // dictionary.
            if (PInfo.Reason != "") appearance.Reason = PInfo.Reason;
            if (PInfo.Contact != "") appearance.Contact = PInfo.Contact;
            if (PInfo.Location != "") appearance.Location = PInfo.Location;
            // When isVisibleSign is false the signature has no appearance on any page, and the
            // page argument is not used.
            if (PInfo.isVisibleSign)
            {
                // GetNewSigName gives a field name not yet used in the document, so each pass over
                // a chained file adds its own signature field.
                appearance.SetVisibleSignature(PInfo.rectangle, page, appearance.GetNewSigName());

                //extract the common name from the Subject field of the certificate
                String Name;
                //get the font for the second layer
                Name = TokenCertificate.GetFieldValue("CN");
                // This font is set on the appearance's second layer, while the text drawn below
                // sets its own BaseFont and size for each line.
                iTextSharp.text.Font font = FontFactory.GetFont("Helvetica", 10, iTextSharp.text.Font.NORMAL);
                appearance.Layer2Font = font;

                //get access to the second layer
                PdfTemplate temp = stamper.SignatureAppearance.GetLayer(2);
                // height starts at the signature field's height and is then capped to the height
                // the visible lines need.
                float height = temp.Height;
                float lfCoordinates = 20;
                // The base is 20 plus 10 per visible line, with date and time sharing one line:
                // with certificate name, serial number and date shown, top_height is 20 + 30 = 50.
                float top_height = (20 + (PInfo.isVisibleCertificateName ? 10 : 0) + (PInfo.isVisibleSerialNo ? 10 : 0) + ((PInfo.isVisibleDate || PInfo.isVisibleTime) ? 10 : 0) + (PInfo.isVisibleReason ? 10 : 0) + (PInfo.isVisibleLocation ? 10 : 0) + (PInfo.isVisibleContact ? 10 : 0) + (PInfo.isVisibleDistinguishedName ? 10 : 0));
                // In the example, an 80-unit-tall field gets height 50, while a 40-unit-tall field
                // keeps 40.
                if (top_height < height)
                    height = top_height;

                // We initialize the alignment of the text for the signature image
                if (PInfo.isVisibleBackImage && PInfo.ImagePath != "" && (PInfo.isImageAsBackground || PInfo.ImageAlign == ClassParameters.imgAlign.Left))
                {
                    // A missing image file skips the image silently, and the text then starts at
                    // the default x of 20.
                    if (File.Exists(PInfo.ImagePath))
                    {
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PInfo.ImagePath);
                        if (PInfo.ImagePosition == ClassParameters.imgPosition.AutoFit)
                        {
                            // AutoFit scales the image to fit the field width and 10 less than the
                            // capped height, so in the example above it fits within 40 units of
                            // height.
                            image.ScaleToFit(temp.Width, height - 10);
                        }
                        else if (PInfo.ImagePosition == ClassParameters.imgPosition.Stretch)
                        {
                            // Stretch fits the image into a square whose side is the field's
                            // smaller dimension, keeping its proportions.
                            float setSize = Math.Min(temp.Width, temp.Height);
                            image.ScaleToFit(setSize, setSize);
                        }
                        else
                        {
                            // Any other position keeps the image at its own size, which may exceed
                            // the field.
                            image.ScalePercent(100.0F);
                        }
                        // Only left-aligned images and background images reach this block, so
                        // Center and Right here apply only to a background image.
                        if (PInfo.ImageAlign == ClassParameters.imgAlign.Left)
                        {
                            image.SetAbsolutePosition(0, 0);
                        }
                        else if (PInfo.ImageAlign == ClassParameters.imgAlign.Center)
                        {
                            // Center places the image in the middle of the field width: a 200-wide
                            // field and a 60-wide image put it at x = 70, and Right would put it
                            // at x = 140.
                            image.SetAbsolutePosition((temp.Width - image.ScaledWidth) / 2, 0);
                        }
                        else
                        {
                            image.SetAbsolutePosition(temp.Width - image.ScaledWidth, 0);
                        }
                        image.Alignment = Element.ALIGN_BOTTOM;
                        temp.AddImage(image);
                        // Text starts 5 units in over a background image, or 5 units right of a
                        // left-aligned image, so a 30-wide image moves the text to x = 35.
                        if (PInfo.isImageAsBackground)
                        {
                            lfCoordinates = 5;
                        }
                        else
                        {
                            lfCoordinates = image.ScaledWidth + 5;
                        }
                    }
                }
                // The horizontal rule sits 10 units below the top of the capped area, so in the
                // example with height 50 it is drawn at y = 40.
                height -= 10;

                // We add a horizontal line to the second layer of the Signature Field
                temp.MoveTo(temp.Width, height);
                // The rule runs from the right edge leftward, across the whole width when
                // isVisibleBackImage is set and otherwise to where the text starts.
                temp.LineTo(PInfo.isVisibleBackImage ? 0 : lfCoordinates, height);
                temp.Stroke();

                // We need the text byte to write the text in
                temp.BeginText();

                // Each shown line lowers height by 10 before drawing, so in the example the name
                // sits at y = 30, the serial number at 20 and the date at 10.
                if (PInfo.isVisibleCertificateName)
                {
                    // The certificate name is drawn at 10 points, and every later line uses the
                    // 7-point size set in its own block.
                    BaseFont myFont = BaseFont.CreateFont("Helvetica", "Cp1252", false);
                    temp.SetFontAndSize(myFont, 10);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    // The heading is trimmed and joined to the certificate's CN with one space.
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, PInfo.SignatureHeading.Trim() + " " + Name, lfCoordinates, height, 0);
                }
                BaseFont f_text = BaseFont.CreateFont("Helvetica", "Cp1252", false);
                if (PInfo.isVisibleSerialNo)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "SerialNumber:" + TokenCertificate.GetFieldValue("serialnumber"), lfCoordinates, height, 0);
                }
                // Date and time share one line labelled "Date: "; the format's zzz adds the local
                // UTC offset, such as +05:30.
                if (PInfo.isVisibleDate || PInfo.isVisibleTime)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    if (PInfo.isVisibleDate && PInfo.isVisibleTime)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzz"), lfCoordinates, height, 0);
                    else if (PInfo.isVisibleDate)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("yyyy.MM.dd zzz"), lfCoordinates, height, 0);
                    else if (PInfo.isVisibleTime)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("HH:mm:ss zzz"), lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleReason)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Reason:" + PInfo.Reason, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleLocation)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Location:" + PInfo.Location, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleContact)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Contact:" + PInfo.Contact, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleDistinguishedName)
                {
                    // Each part is added as KEY=value; only when its value is neither null nor
                    // empty, so a certificate with only C and CN yields "C=X;CN=Y;".
                    Name = ((TokenCertificate.GetFieldValue("C") ?? "") != "" ? "C=" + TokenCertificate.GetFieldValue("C") + ";" : "");
                    Name += ((TokenCertificate.GetFieldValue("S") ?? "") != "" ? "S=" + TokenCertificate.GetFieldValue("S") + ";" : "");
                    Name += ((TokenCertificate.GetFieldValue("L") ?? "") != "" ? "L=" + TokenCertificate.GetFieldValue("L") + ";" : "");
                    Name += ((TokenCertificate.GetFieldValue("O") ?? "") != "" ? "O=" + TokenCertificate.GetFieldValue("O") + ";" : "");
                    Name += ((TokenCertificate.GetFieldValue("OU") ?? "") != "" ? "OU=" + TokenCertificate.GetFieldValue("OU") + ";" : "");
                    Name += ((TokenCertificate.GetFieldValue("CN") ?? "") != "" ? "CN=" + TokenCertificate.GetFieldValue("CN") + ";" : "");
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    // The null fallback keeps ShowTextAligned from receiving null, although the
                    // concatenation above always yields a string.
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Name ?? "", lfCoordinates, height, 0);
                }
                // And finally close it
                temp.EndText();

                // Center- and right-aligned images are placed after the text, outside the text
                // object, using the same height limit but measured again from the top of the field.
                if (PInfo.isVisibleBackImage && PInfo.ImagePath != "" && !PInfo.isImageAsBackground && PInfo.ImageAlign != ClassParameters.imgAlign.Left)
                {
                    // height and the cap are worked out again from the field, because the text
                    // steps above lowered height.
                    height = temp.Height;
                    lfCoordinates = 20;
                    top_height = (20 + (PInfo.isVisibleCertificateName ? 10 : 0) + (PInfo.isVisibleSerialNo ? 10 : 0) + ((PInfo.isVisibleDate || PInfo.isVisibleTime) ? 10 : 0) + (PInfo.isVisibleReason ? 10 : 0) + (PInfo.isVisibleLocation ? 10 : 0) + (PInfo.isVisibleContact ? 10 : 0) + (PInfo.isVisibleDistinguishedName ? 10 : 0));
                    if (top_height < height)
                        height = top_height;

                    // As in the first image step, a missing file leaves the field without an
                    // image.
                    if (File.Exists(PInfo.ImagePath))
                    {
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PInfo.ImagePath);
                        if (PInfo.ImagePosition == ClassParameters.imgPosition.AutoFit)
                        {
                            image.ScaleToFit(temp.Width, height - 10);
                        }
                        else if (PInfo.ImagePosition == ClassParameters.imgPosition.Stretch)
                        {
                            float setSize = Math.Min(temp.Width, temp.Height);
                            image.ScaleToFit(setSize, setSize);
                        }
                        else
                        {
                            image.ScalePercent(100.0F);
                        }
                        if (PInfo.ImageAlign == ClassParameters.imgAlign.Left)
                        {
                            image.SetAbsolutePosition(0, 0);
                        }
                        else if (PInfo.ImageAlign == ClassParameters.imgAlign.Center)
                        {
                            // The Center and Right offsets match those in the first image step.
                            image.SetAbsolutePosition((temp.Width - image.ScaledWidth) / 2, 0);
                        }
                        else
                        {
                            image.SetAbsolutePosition(temp.Width - image.ScaledWidth, 0);
                        }
                        image.Alignment = Element.ALIGN_BOTTOM;
                        temp.AddImage(image);
                    }
                }
            }
            // IMPORTANT: The signature should always be the last thing to be written in the PDF document (after closing the temp)

            PdfSignature signature = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Detached);
            // The signature dictionary names the Adobe.PPKMS filter with the adbe.pkcs7.detached
            // subfilter, so the signature bytes are a detached PKCS#7 blob over the signed byte
            // ranges.
            appearance.CryptoDictionary = signature;
            // 4000 bytes is the most signature data the reserved gap can hold.
            int csize = 4000;
            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            // Each signature byte is written as two hex digits, plus the two angle brackets around
            // the hex string, so the gap for Contents is 4000 × 2 + 2 = 8002 bytes.
            exc[PdfName.Contents] = csize * 2 + 2;
            // PreClose fixes the whole file except the reserved Contents gap, so nothing may be
            // drawn or changed after this call.
            appearance.PreClose(exc);
            // signedRanges collects the bytes that the signature must cover, for SignMsg.
            MemoryStream signedRanges = new MemoryStream();
            // We get the bytes to sign from the string
            Stream s = appearance.RangeStream;
            int read;
            byte[] buff = new byte[8192];
            // Every byte of the range stream is collected, in 8192-byte blocks, except the reserved
            // contents gap. The signature therefore covers the final document layout.
            while ((read = s.Read(buff, 0, buff.Length)) > 0)
            {
                signedRanges.Write(buff, 0, read);
            }
            // Pending window messages are handled before the token call and again after it
            // returns.
            System.Windows.Forms.Application.DoEvents();
            // The token signs the SHA-256 digest of these bytes in a detached signature. The private
            // key never enters this process, which is why SetCrypto above gets a null key.
            byte[] pk = TokenCertificate.SignMsg(signedRanges.ToArray(), TokenCertificate.Card, true);
            System.Windows.Forms.Application.DoEvents();

            // A null result means the token did not sign, and a longer signature does not fit the
            // space reserved at PreClose. The half-written output is closed and deleted, and any
            // error while deleting is ignored, so only the false return reports the failure.
            if (pk == null || pk.Length > csize)
            {
                fout.Close();
                try
                {
                    System.IO.File.Delete(SaveAs);
                }
                catch
                { }
                return false;
            }
            // The signature is zero-padded to the full 4000 bytes so it fills the gap exactly: a
            // 1800-byte signature is followed by 2200 zero bytes, written as 8000 hex digits.
            byte[] outc = new byte[csize];
            PdfDictionary dic2 = new PdfDictionary();
            Array.Copy(pk, 0, outc, 0, pk.Length);
            // Hex writing is needed because the gap was sized for the hex form of the bytes.
            dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));

            // Close writes the Contents value into the gap reserved by PreClose and finishes the
            // file.
            appearance.Close(dic2);
            fout.Close();
            // true means the signature was embedded; a failure of the token signature returns
            // false, and other errors surface as exceptions.
            return true;
        }

        /// <summary>
        /// Call before Signing if PFX Certificate is used
        /// </summary>
        /// PDFStamp.SignPFXStart(); 
        /// <returns></returns>
        [ComVisible(true)]
        public bool SignPFXStart()
        {
            // Follows the same steps as SignTokenStart() but hands each page to the PFX overload,
            // so the notes there on the temp folder, the encrypted copy, the password prompt and
            // the page modes hold here too.
            bool Status = false;
            PdfReader R = null;
            string currPath = "";
            string FinalFile = "";
            string SourceFile = OpenAs;
            while (true)
            {
                try
                {
                    // The temp folder is wiped before anything else, as in the token path.
                    currPath = TempFolder;
                    if (System.IO.Directory.Exists(currPath))
                        System.IO.Directory.Delete(currPath, true);
                    if (OpenPassword == "" || OpenPassword == null) //no password
                    {
                        R = new PdfReader(OpenAs);
                    }
                    else
                    {
                        R = new PdfReader(OpenAs, ConvertToByte(OpenPassword));
                    }
                    if (SavePassword != "" && SavePassword != null) //password
                    {
                        FinalFile = OpenAs;
                        System.IO.Directory.CreateDirectory(currPath);
                        if (System.IO.Directory.Exists(currPath))
                        {
                            // The encrypted copy uses SavePassword as both the user and the owner
                            // password and allows printing and screen readers, as in the token
                            // path.
                            PdfEncryptor.Encrypt(R, new FileStream(currPath + "tempProtected.pdf", FileMode.Append), true, SavePassword, SavePassword, PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_SCREENREADERS);
                            OpenAs = currPath + "tempProtected.pdf";
                            R = new PdfReader(OpenAs, ConvertToByte(SavePassword));
                        }
                    }
                    break;
                }
                catch (Exception Ex)
                {
                    if (Ex.Message == "Bad user password")
                    {
                        FormPassword FP = new FormPassword();
                        FP.Text = "Open Password";
                        FP.label2.Text = "'" + OpenAs.Substring(System.IO.Directory.GetParent(OpenAs).FullName.Length + 1) + "' is protected. Please enter a document open password.";
                        if (FP.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The typed password is kept in the OpenPassword field for the
                            // per-page calls and later calls.
                            OpenPassword = FP.Password.Text;
                        }
                        else
                        {
                            OpenPassword = null;
                            throw new Exception("The operation was canceled by the user.\r\n");
                        }
                    }
                    else
                    {
                        throw new Exception(Ex.Message);
                    }
                }
            }
            // The page modes match those of SignTokenStart().
            switch (PInfo.sigOnPage)
            {
                case ClassParameters.SigOnPage.First:
                    Status = SignPFXStart(1, OpenAs, SaveAs);
                    break;
                case ClassParameters.SigOnPage.Last:
                    Status = SignPFXStart(R.NumberOfPages, OpenAs, SaveAs);
                    break;
                case ClassParameters.SigOnPage.Both:
                    Status = true;
                    currPath = TempFolder;
                    FinalFile = OpenAs;
                    System.IO.Directory.CreateDirectory(currPath);
                    if (System.IO.Directory.Exists(currPath))
                    {
                        for (int page = 1; page <= R.NumberOfPages; page++)
                        {
                            // Both signs page 1 and then the last page, chaining temp<page>.pdf
                            // files as in the token path.
                            Status = Status && SignPFXStart(page, FinalFile, currPath + "temp" + page.ToString() + ".pdf");
                            FinalFile = currPath + "temp" + page.ToString() + ".pdf";

                            if (R.NumberOfPages > 1 && page == 1)
                                page = R.NumberOfPages - 1;
                        }
                        try
                        {
                            System.IO.File.Copy(FinalFile, SaveAs, true);
                            System.IO.Directory.Delete(currPath, true);
                        }
                        catch
                        {
                            Status = false;
                        }
                    }
                    else
                        Status = false;
                    break;
                case ClassParameters.SigOnPage.All:
                    Status = true;
                    currPath = TempFolder;
                    FinalFile = OpenAs;
                    System.IO.Directory.CreateDirectory(currPath);
                    if (System.IO.Directory.Exists(currPath))
                    {
                        for (int page = 1; page <= R.NumberOfPages; page++)
                        {
                            // Unlike the token path, a failed page does not return at once; Status
                            // turns false and && skips the signing calls for the remaining pages.
                            Status = Status && SignPFXStart(page, FinalFile, currPath + "temp" + page.ToString() + ".pdf");
                            FinalFile = currPath + "temp" + page.ToString() + ".pdf";
                        }
                        try
                        {
                            System.IO.File.Copy(FinalFile, SaveAs, true);
                            System.IO.Directory.Delete(currPath, true);
                        }
                        catch
                        {
                            Status = false;
                        }
                    }
                    else
                        Status = false;
                    break;
                case ClassParameters.SigOnPage.Customize:
                    // Lists and ranges such as "2-4,7" are chained in the order written; a single
                    // number is clamped between page 1 and the last page.
                    if (PInfo.sigOnPageCustomizeNo.Contains("-") || PInfo.sigOnPageCustomizeNo.Contains(","))
                    {
                        Status = true;
                        currPath = TempFolder;
                        FinalFile = OpenAs;
                        System.IO.Directory.CreateDirectory(currPath);
                        if (System.IO.Directory.Exists(currPath))
                        {
                            String[] totalNoOfPages = PInfo.sigOnPageCustomizeNo.Split(',');

                            for (int i = 0; i < totalNoOfPages.Length; i++)
                            {
                                String[] PageNoArray = totalNoOfPages[i].Split('-');
                                if (PageNoArray.Length <= 1)
                                {
                                    // The "0" prefix makes an empty piece parse as 0, which is
                                    // skipped; a non-digit throws FormatException, and a value
                                    // above 32767 overflows Int16.
                                    int actualPageNo = Convert.ToInt16("0" + PageNoArray[0]);
                                    if (actualPageNo == 0) continue;
                                    Status = Status && SignPFXStart(actualPageNo, FinalFile, currPath + "temp" + actualPageNo.ToString() + ".pdf");
                                    FinalFile = currPath + "temp" + actualPageNo.ToString() + ".pdf";
                                }
                                else
                                {
                                    int firstPage = Convert.ToInt16("0" + PageNoArray[0]);
                                    int lastPage = Convert.ToInt16("0" + PageNoArray[1]);
                                    for (int j = firstPage; j <= lastPage; j++)
                                    {
                                        Status = Status && SignPFXStart(j, FinalFile, currPath + "temp" + j.ToString() + ".pdf");
                                        FinalFile = currPath + "temp" + j.ToString() + ".pdf";
                                    }
                                }
                            }
                            try
                            {
                                System.IO.File.Copy(FinalFile, SaveAs, true);
                                System.IO.Directory.Delete(currPath, true);
                            }
                            catch
                            {
                                Status = false;
                            }
                        }
                        else
                            Status = false;
                    }
                    else
                    {
                        // An empty value gives 0 and becomes page 1, and a value above the page
                        // count becomes the last page.
                        int MyPageNo = Convert.ToInt16("0" + PInfo.sigOnPageCustomizeNo);
                        if (MyPageNo == 0)
                        {
                            MyPageNo = 1;
                        }
                        if (MyPageNo > R.NumberOfPages)
                            Status = SignPFXStart(R.NumberOfPages, OpenAs, SaveAs);
                        else
                            Status = SignPFXStart(MyPageNo, OpenAs, SaveAs);
                    }
                    break;
            }

            // As in the token path, the temp folder is removed and OpenAs is set back only when a
            // save password created the encrypted copy.
            if (SavePassword != "" && SavePassword != null)//password
            {
                if (System.IO.Directory.Exists(currPath))
                    System.IO.Directory.Delete(currPath, true);
                OpenAs = SourceFile;
            }
            return Status;
        }

        /// <summary>
        /// Call before Signing If PFX Certificate is used.
        /// Specify Page No on which signature is to appear
        /// </summary>
        /// PDFStamp.SignPFXStart(page, OpenAs, SaveAs); 
        /// <param name="page">Page No where signature to appear</param>
        /// <param name="OpenAs"></param>
        /// <param name="SaveAs"></param>
        /// <returns></returns>
        [ComVisible(true)]
        public bool SignPFXStart(int page, String OpenAs, string SaveAs)
        {
            PdfReader R;
            // SavePassword takes precedence for opening, then OpenPassword, then no password, as
            // in the token overload.
            if (SavePassword == "" || SavePassword == null)//password
            {
                if (OpenPassword == "" || OpenPassword == null) //no password
                {
                    R = new PdfReader(OpenAs);
                }
                else
                {
                    R = new PdfReader(OpenAs, ConvertToByte(OpenPassword));
                }
            }
            else
            {
                R = new PdfReader(OpenAs, ConvertToByte(SavePassword));
            }
            using FileStream fout = new FileStream(SaveAs, FileMode.Create, FileAccess.Write);
            // Append mode adds each signature as a new revision so that signatures from earlier
            // chained passes remain.
            PdfStamper stamper = PdfStamper.CreateSignature(R, fout, '\0', null, true);
            stamper.MoreInfo = MetaData.GetMetaData();
            stamper.XmpMetadata = MetaData.GetStreamedMetaData();
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
            appearance.Acro6Layers = true;
            // The private key is given to the appearance here, so iTextSharp computes and embeds
            // the signature itself when the stamper closes, with no manual PreClose step as in the
            // token path.
            appearance.SetCrypto(PFXCertificate.AsymmetricKeyParameter1, PFXCertificate.Chain, null, PdfSignatureAppearance.WincerSigned);


            if (PInfo.Reason != "") appearance.Reason = PInfo.Reason;
            if (PInfo.Contact != "") appearance.Contact = PInfo.Contact;
            if (PInfo.Location != "") appearance.Location = PInfo.Location;
            if (PInfo.isVisibleSign)
            {
                // A fresh field name is taken for each signature, so repeated passes over a
                // chained file each add their own field.
                appearance.SetVisibleSignature(PInfo.rectangle, page, appearance.GetNewSigName());
                //extract the common name from the Subject field of the certificate
                String Name;
                //get the font for the second layer
                Name = PFXCertificate.GetFieldValue("CN");
                iTextSharp.text.Font font = FontFactory.GetFont("Helvetica", 10, iTextSharp.text.Font.NORMAL);
                appearance.Layer2Font = font;

                //get access to the second layer
                PdfTemplate temp = stamper.SignatureAppearance.GetLayer(2);
                float height = temp.Height;
                float lfCoordinates = 20;
                // The cap is 20 plus 10 per visible line, the same calculation as in the token
                // path.
                float top_height = (20 + (PInfo.isVisibleCertificateName ? 10 : 0) + (PInfo.isVisibleSerialNo ? 10 : 0) + ((PInfo.isVisibleDate || PInfo.isVisibleTime) ? 10 : 0) + (PInfo.isVisibleReason ? 10 : 0) + (PInfo.isVisibleLocation ? 10 : 0) + (PInfo.isVisibleContact ? 10 : 0) + (PInfo.isVisibleDistinguishedName ? 10 : 0));
                if (top_height < height)
                    height = top_height;

                // We initialize the alignment of the text for the signature image
                if (PInfo.isVisibleBackImage && PInfo.ImagePath != "" && (PInfo.isImageAsBackground || PInfo.ImageAlign == ClassParameters.imgAlign.Left))
                {
                    if (File.Exists(PInfo.ImagePath))
                    {
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PInfo.ImagePath);
                        if (PInfo.ImagePosition == ClassParameters.imgPosition.AutoFit)
                        {
                            image.ScaleToFit(temp.Width, height - 10);
                        }
                        else if (PInfo.ImagePosition == ClassParameters.imgPosition.Stretch)
                        {
                            float setSize = Math.Min(temp.Width, temp.Height);
                            image.ScaleToFit(setSize, setSize);
                        }
                        else
                        {
                            image.ScalePercent(100.0F);
                        }
                        if (PInfo.ImageAlign == ClassParameters.imgAlign.Left)
                        {
                            image.SetAbsolutePosition(0, 0);
                        }
                        else if (PInfo.ImageAlign == ClassParameters.imgAlign.Center)
                        {
                            image.SetAbsolutePosition((temp.Width - image.ScaledWidth) / 2, 0);
                        }
                        else
                        {
                            image.SetAbsolutePosition(temp.Width - image.ScaledWidth, 0);
                        }
                        image.Alignment = Element.ALIGN_BOTTOM;
                        temp.AddImage(image);
                        if (PInfo.isImageAsBackground)
                        {
                            lfCoordinates = 5;
                        }
                        else
                        {
                            lfCoordinates = image.ScaledWidth + 5;
                        }
                    }
                }
                // The rule and the text lines follow the same layout as the token path, stepping
                // down 10 units per line.
                height -= 10;

                // We add a horizontal line to the second layer of the Signature Field
                temp.MoveTo(temp.Width, height);
                temp.LineTo(PInfo.isVisibleBackImage ? 0 : lfCoordinates, height);
                temp.Stroke();

                // We need the text byte to write the text in
                temp.BeginText();

                if (PInfo.isVisibleCertificateName)
                {
                    BaseFont myFont = BaseFont.CreateFont("Helvetica", "Cp1252", false);
                    temp.SetFontAndSize(myFont, 10);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, PInfo.SignatureHeading.Trim() + " " + Name, lfCoordinates, height, 0);
                }
                BaseFont f_text = BaseFont.CreateFont("Helvetica", "Cp1252", false);
                if (PInfo.isVisibleSerialNo)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "SerialNumber:" + PFXCertificate.GetFieldValue("serialnumber"), lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleDate || PInfo.isVisibleTime)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    if (PInfo.isVisibleDate && PInfo.isVisibleTime)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzz"), lfCoordinates, height, 0);
                    else if (PInfo.isVisibleDate)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("yyyy.MM.dd zzz"), lfCoordinates, height, 0);
                    else if (PInfo.isVisibleTime)
                        temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Date: " + DateTime.Now.ToString("HH:mm:ss zzz"), lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleReason)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Reason:" + PInfo.Reason, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleLocation)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Location:" + PInfo.Location, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleContact)
                {
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Contact:" + PInfo.Contact, lfCoordinates, height, 0);
                }
                if (PInfo.isVisibleDistinguishedName)
                {
                    Name = ((PFXCertificate.GetFieldValue("C") ?? "") != "" ? "C=" + PFXCertificate.GetFieldValue("C") + ";" : "");
                    Name += ((PFXCertificate.GetFieldValue("S") ?? "") != "" ? "S=" + PFXCertificate.GetFieldValue("S") + ";" : "");
                    Name += ((PFXCertificate.GetFieldValue("L") ?? "") != "" ? "L=" + PFXCertificate.GetFieldValue("L") + ";" : "");
                    Name += ((PFXCertificate.GetFieldValue("O") ?? "") != "" ? "O=" + PFXCertificate.GetFieldValue("O") + ";" : "");
                    Name += ((PFXCertificate.GetFieldValue("OU") ?? "") != "" ? "OU=" + PFXCertificate.GetFieldValue("OU") + ";" : "");
                    Name += ((PFXCertificate.GetFieldValue("CN") ?? "") != "" ? "CN=" + PFXCertificate.GetFieldValue("CN") + ";" : "");
                    temp.SetFontAndSize(f_text, 7);
                    temp.SetTextMatrix(1, 1);
                    height -= 10;
                    temp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Name ?? "", lfCoordinates, height, 0);
                }
                // And finally close it
                temp.EndText();

                // The same deferred image step as in the token path, after EndText, outside the
                // text object.
                if (PInfo.isVisibleBackImage && PInfo.ImagePath != "" && !PInfo.isImageAsBackground && PInfo.ImageAlign != ClassParameters.imgAlign.Left)
                {
                    height = temp.Height;
                    lfCoordinates = 20;
                    top_height = (20 + (PInfo.isVisibleCertificateName ? 10 : 0) + (PInfo.isVisibleSerialNo ? 10 : 0) + ((PInfo.isVisibleDate || PInfo.isVisibleTime) ? 10 : 0) + (PInfo.isVisibleReason ? 10 : 0) + (PInfo.isVisibleLocation ? 10 : 0) + (PInfo.isVisibleContact ? 10 : 0) + (PInfo.isVisibleDistinguishedName ? 10 : 0));
                    if (top_height < height)
                        height = top_height;

                    if (File.Exists(PInfo.ImagePath))
                    {
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(PInfo.ImagePath);
                        if (PInfo.ImagePosition == ClassParameters.imgPosition.AutoFit)
                        {
                            image.ScaleToFit(temp.Width, height - 10);
                        }
                        else if (PInfo.ImagePosition == ClassParameters.imgPosition.Stretch)
                        {
                            float setSize = Math.Min(temp.Width, temp.Height);
                            image.ScaleToFit(setSize, setSize);
                        }
                        else
                        {
                            image.ScalePercent(100.0F);
                        }
                        if (PInfo.ImageAlign == ClassParameters.imgAlign.Left)
                        {
                            image.SetAbsolutePosition(0, 0);
                        }
                        else if (PInfo.ImageAlign == ClassParameters.imgAlign.Center)
                        {
                            image.SetAbsolutePosition((temp.Width - image.ScaledWidth) / 2, 0);
                        }
                        else
                        {
                            image.SetAbsolutePosition(temp.Width - image.ScaledWidth, 0);
                        }
                        image.Alignment = Element.ALIGN_BOTTOM;
                        temp.AddImage(image);
                    }
                }
            }
            // IMPORTANT: The signature should always be the last thing to be written in the PDF document (after closing the temp)
            stamper.Close();
            // The signature is created and written by the stamper's Close call above; this method
            // never returns false, and failures reach the caller as exceptions.
            return true;
        }

        /// <summary>
        /// Send email
        /// </summary>
        /// <param name="SenderMailID">Sender email address</param>
        /// <param name="HostName">Host name like- gmail.com</param>
        /// <param name="Password">Password of sender email address</param>
        /// <param name="PortNo">Port number like- 587</param>
        /// <param name="ReceiverMailID">Receiver email address</param>
        /// <param name="Subject">Email subject</param>
        /// <param name="Message">Mssage to send</param>
        /// <param name="Attachments">Total attachments with full path using comma as seperator</param>
        /// <param name="ErrorAsSilent">If false, Error will show in MessageBox</param>
        /// <returns></returns>
        [ComVisible(true)]
        public string SendEMail(string SenderMailID, string HostName, string Password, string PortNo, string ReceiverMailID, string Subject, string Message, string Attachments, bool ErrorAsSilent)
        {
            System.Net.Mail.MailMessage M;
            System.Net.Mail.SmtpClient MailClient;
            // Missing account settings are checked first; whitespace-only values count as missing,
            // and a null argument throws on Trim instead.
            if (SenderMailID.Trim() == "" || HostName.Trim() == "" || Password.Trim() == "" || PortNo.Trim() == "")
            {
                // With ErrorAsSilent false the same text is also shown in a message box; the
                // returned string is the only result either way.
                if (!ErrorAsSilent) System.Windows.Forms.MessageBox.Show("You do not have account configured for sending e-mail.", "Send Mail", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return "You do not have account configured for sending e-mail.";
            }
            if (ReceiverMailID.Trim() == "")
            {
                if (!ErrorAsSilent) System.Windows.Forms.MessageBox.Show("The message could not be sent.\nYou must specify recipient for the message.", "Send Mail", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return "The message could not be sent.\nYou must specify recipient for the message.";
            }
            if (Subject.Trim() == "")
            {
                if (!ErrorAsSilent) System.Windows.Forms.MessageBox.Show("This message has no subject.", "Send Mail", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return "This message has no subject.";
            }
            // The client is configured before the try block, so a port that is not a number throws
            // FormatException to the caller instead of returning an error string.
            MailClient = new System.Net.Mail.SmtpClient();
            MailClient.Credentials = new System.Net.NetworkCredential(SenderMailID, Password);
            MailClient.Port = Convert.ToInt32(PortNo);
            MailClient.Host = HostName;
            // SSL is always turned on, so the host and port must accept an encrypted connection.
            MailClient.EnableSsl = true;
            //Create the message.
            M = new System.Net.Mail.MailMessage();
            // Recipients are split on commas; each piece is added on its own, and an invalid
            // address throws inside the try and comes back as the returned error text.
            string[] mailingList = ReceiverMailID.Split(',');
            try
            {
                //Add the list of recipients.
                M.From = new System.Net.Mail.MailAddress(SenderMailID, "", System.Text.Encoding.UTF8);
                for (int i = 0; i < mailingList.Length; i++)
                {
                    M.To.Add(mailingList[i]);
                }

                //Create the subject and body.
                M.Subject = Subject;
                M.Body = Message;
                //Add any attachments.
                string[] fileattach = Attachments.Split(',');
                // Empty or whitespace-only pieces are skipped, so "a.pdf,,b.pdf" attaches two
                // files; a missing file throws and is reported like any other send error.
                for (int i = 0; i < fileattach.Length; i++)
                {
                    if (fileattach[i].Trim() == "") continue;
                    M.Attachments.Add(new System.Net.Mail.Attachment(fileattach[i]));
                }
                // The body is sent as HTML, so a plain-text message is rendered without its line
                // breaks.
                M.IsBodyHtml = true;
                // A delivery notice is requested only for failed delivery.
                M.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure;
                // Replies go back to the sender address.
                M.ReplyTo = new System.Net.Mail.MailAddress(SenderMailID);

                //Send the message.
                MailClient.Send(M);
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one, since it usually
                // holds the underlying cause; the outer message becomes the message box title.
                string errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                if (!ErrorAsSilent) System.Windows.Forms.MessageBox.Show(errorMessage, ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return errorMessage;
            }
            finally
            {
                // The message and client are disposed on every path, which also releases
                // attachment file handles.
                M.Dispose();
                MailClient.Dispose();
            }
            // Callers tell success from failure only by this exact string, since every failure
            // returns different text.
            return "Send Successfully";
        }

        /// <summary>
        /// Turns a password string into bytes for PdfReader by taking the low 8 bits of each UTF-16
        /// character, so "A" becomes 65 and a character above 255 loses its high byte; every call
        /// passes a non-empty string.
        /// </summary>
        private static byte[] ConvertToByte(string cVal)
        {
            // The output has exactly one byte per character, so its length equals the string's
            // length.
            byte[] tempByte = new byte[cVal.Length];
            for (int i = 0; i < cVal.Length; i++)
            {
                char temp = cVal[i];
                // The cast to byte keeps only the low 8 bits: the character U+0141 becomes 0x41.
                tempByte[i] = (byte)temp;
            }
            return tempByte;
        }
    }
}
