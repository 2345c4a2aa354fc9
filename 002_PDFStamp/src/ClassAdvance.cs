using System;
using System.Text;
using System.Runtime.InteropServices;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;

namespace PDFStamp
{
    [Guid("98A574BA-370A-4f0e-A601-5F34529B50C2"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ClassAdvance
    {
        #region Local Datamember
        [ComVisible(true)]
        public PdfReader objPDFReader;
        [ComVisible(true)]
        public Document oPdfDoc;
        [ComVisible(true)]
        public PdfWriter oPdfWriter;
        #endregion

        #region Read PDF
        [ComVisible(true)]
        public void OpenReader(string FileOpenAs)
        {
            //Open Source File for Reading
            objPDFReader = new PdfReader(FileOpenAs);
        }
        #endregion

        #region Output PDF File
        [ComVisible(true)]
        public void OpenWriter(string FileSaveAs)
        {
            //Setup PDF document in memory
            oPdfDoc = new Document(objPDFReader.GetPageSizeWithRotation(1));

            //open a writer to link it to the output file
            oPdfWriter = PdfWriter.GetInstance(oPdfDoc, new FileStream(FileSaveAs, FileMode.Create));

            //Set some data in this pdf doc
            oPdfDoc.AddCreator("GALNELIO Softwares (I) Pvt. Ltd.");
            oPdfDoc.AddTitle("Income Tax");
            oPdfDoc.Open();
        }

        [ComVisible(true)]
        public void CloseWriter()
        {
            //Close The Pdf Document
            oPdfDoc.Close();
        }

        [ComVisible(true)]
        public void NewPage()
        {
            //set page size and orientation and create new page
            oPdfDoc.SetPageSize(objPDFReader.GetPageSizeWithRotation(1));
            //start new page
            oPdfDoc.NewPage();
        }

        [ComVisible(true)]
        public void NewPage(int PageNo)
        {
            //set page size and orientation and create new page
            oPdfDoc.SetPageSize(objPDFReader.GetPageSizeWithRotation(PageNo));
            //start new page
            oPdfDoc.NewPage();
        }

        [ComVisible(true)]
        public void ImportPage(int PageNo)
        {
            PdfContentByte cb = oPdfWriter.DirectContent;
            //set page size and orientation and create new page
            oPdfDoc.SetPageSize(objPDFReader.GetPageSizeWithRotation(PageNo));
            //start new page
            oPdfDoc.NewPage();
            // Setting the page size before NewPage makes the new page take the dimensions and
            // orientation of the source page being imported.
            PdfImportedPage page = oPdfWriter.GetImportedPage(objPDFReader, PageNo);
            int rotation = objPDFReader.GetPageRotation(PageNo);

            // For 90 and 270, the matrix (0,-1,1,0) with a y offset of the rotated page height
            // turns the imported content so it stands upright on the landscape page. For example,
            // on a 595x842 page rotated 90, the offset is 595.
            if (rotation == 90 || rotation == 270)
                cb.AddTemplate(page, 0,-1, 1, 0, 0, objPDFReader.GetPageSizeWithRotation(PageNo).Height);
            else
                cb.AddTemplate(page, 1, 0, 0, 1, 0, 0);
        }
        #endregion

        #region Write text
        [ComVisible(true)]
        public void WriteTextOnPos(string Text, float Left, float Top, string FontName, float Size, float BoxSpace)
        {


            //Get Current Document
            PdfContentByte cb = oPdfWriter.DirectContent;


            //Coverting the Top Value to pdf Top
            Top = oPdfWriter.PageSize.Height - Top;

            // A BoxSpace of zero or less writes the whole string left-aligned. A positive value
            // centres each character in its own box, BoxSpace points apart.
            if (BoxSpace <= 0)  //normal text
            {
                cb.BeginText();
                // The font is not embedded and uses the CP1250 encoding, so characters outside
                // that code page will not render.
                cb.SetFontAndSize(BaseFont.CreateFont(FontName, BaseFont.CP1250, BaseFont.NOT_EMBEDDED), Size);
                cb.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Text, Left, Top, 0);
                cb.EndText();
            }
            else //Box Text
            {
                for (int i = 0; i < Text.Length; i++)
                {
                    cb.BeginText();
                    cb.SetFontAndSize(BaseFont.CreateFont(FontName, BaseFont.CP1250, BaseFont.NOT_EMBEDDED), Size);
                    cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, Text.Substring(i, 1), Left, Top, 0);
                    // Every character is centred on its own x position, so 'AB' at Left 100 with
                    // BoxSpace 20 puts A at 100 and B at 120.
                    Left = Left + BoxSpace;
                    cb.EndText();
                }
            }
        }
        #endregion

        #region Image
        [ComVisible(true)]
        public bool WriteImageOnPos(float Left, float Top, string FileOpenAs)
        {
            // The file stream is closed when the method returns, once the image has been read.
            using System.IO.Stream fs = new System.IO.FileStream(FileOpenAs, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            PdfContentByte cb = oPdfWriter.DirectContent;
            Image img = Image.GetInstance(fs);

            // Unlike the text methods, Top here is used as given, measured from the bottom of the
            // page and locating the image's lower-left corner.
            img.SetAbsolutePosition(Left, Top);
            cb.AddImage(img);
            return true;
        }

        [ComVisible(true)]
        public bool WriteImageOnPos(float Left, float Top, Image image)
        {
            PdfContentByte cb = oPdfWriter.DirectContent;
            image.SetAbsolutePosition(Left, Top);
            cb.AddImage(image);
            return true;
        }

        #endregion

        /// <summary>
        /// Write the text to the PDF document
        /// </summary>
        [ComVisible(true)]
        public static byte[] WriteToPdf(string sourceFile, string stringToWriteToPdf)
        {
            PdfReader reader = new PdfReader(sourceFile);
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, memoryStream);
                for (int pageIndex = 1; pageIndex <= reader.NumberOfPages; pageIndex++)
                {
                    iTextSharp.text.Rectangle pageRectangle = reader.GetPageSizeWithRotation(pageIndex);
                    // The under-content layer draws the stamp beneath the existing page content,
                    // so opaque page content can hide it.
                    PdfContentByte pdfData = stamper.GetUnderContent(pageIndex);
                    pdfData.BeginText();
                    BaseFont baseFont = BaseFont.CreateFont("Helvetica-Bold", System.Text.Encoding.ASCII.EncodingName, false);
                    pdfData.SetFontAndSize(baseFont, 40);
                    //Determining the text location. In this case, the middle of the page.
                    pdfData.SetRgbColorFill(255, 0, 0);
                    // Atan2 of height over width gives the angle of the page diagonal, so the text
                    // runs corner to corner. For 595x842 this is about 54.7 degrees.
                    float pageAngle = (float)GetHypotenuseAngleInDegreesFrom(pageRectangle.Height, pageRectangle.Width);
                    pdfData.ShowTextAligned(Element.ALIGN_CENTER, stringToWriteToPdf, pageRectangle.Width / 2, pageRectangle.Height / 2, pageAngle);
                    pdfData.EndText();
                }
                // Flattening merges form field values into the page content, so the returned PDF
                // has no editable fields.
                stamper.FormFlattening = true;
                // Closing the stamper writes the rest of the PDF into the stream. ToArray after
                // this returns the complete file.
                stamper.Close();
                //close the stream. This is necessary so the bytes all get moved into the memory stream. 
                //They are not moved into the memory stream if it has not yet been closed.
                return memoryStream.ToArray();
            }
        }

        private static double GetHypotenuseAngleInDegreesFrom(double opposite, double adjacent)
        {
            double angleInRadians = Math.Atan2(opposite, adjacent);
            double pageAngle = angleInRadians * (180 / Math.PI);
            return pageAngle;
        }

        [ComVisible(true)]
        public bool XmlText(string xFile, string pFile, string oFile)
        {
            PdfReader reader = new PdfReader(pFile);
            // Create truncates an existing output file. The xFile argument and the XFA form are not
            // used.
            PdfStamper stamper = new PdfStamper(reader, new FileStream(oFile, FileMode.Create));
            AcroFields form = stamper.AcroFields;
            XfaForm Xfaform = form.Xfa;
            stamper.Close();
            return true;
        }
    }
}
