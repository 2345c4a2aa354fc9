using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.util;
using iTextSharp.text.pdf;

namespace pdfSigner
{
    /// <summary>
    /// SignAllPages and PreClose(exclusions, pages, fieldNames) on PdfSignatureAppearance, which
    /// Class1.SignDocument calls: with SignAllPages set, the one signature being made belongs to
    /// the signature field of every page, so each field gets its value and its appearance.
    /// </summary>
    public static class SignatureAppearanceExtensions
    {
        private static readonly ConditionalWeakTable<PdfSignatureAppearance, StrongBox<bool>> signAllPages = new ConditionalWeakTable<PdfSignatureAppearance, StrongBox<bool>>();

        extension(PdfSignatureAppearance appearance)
        {
            public bool SignAllPages
            {
                get { return signAllPages.TryGetValue(appearance, out StrongBox<bool> box) && box.Value; }
                set { signAllPages.GetValue(appearance, key => new StrongBox<bool>()).Value = value; }
            }

            public void PreClose(INullValueDictionary<PdfName, int> exclusionSizes, int pages, List<string> fieldNames)
            {
                if (appearance.SignAllPages)
                    appearance.SignatureEvent = new AllPagesEvent(appearance, pages, fieldNames);
                appearance.PreClose(exclusionSizes);
            }
        }

        /// <summary>
        /// Called inside PreClose once the signed field's widget holds the signature (/V) and its
        /// appearance (/AP), before the document is written: copies both to the other fields.
        /// </summary>
        private class AllPagesEvent : PdfSignatureAppearance.ISignatureEvent
        {
            private readonly PdfSignatureAppearance appearance;
            private readonly int pages;
            private readonly List<string> fieldNames;

            public AllPagesEvent(PdfSignatureAppearance appearance, int pages, List<string> fieldNames)
            {
                this.appearance = appearance;
                this.pages = pages;
                this.fieldNames = fieldNames;
            }

            public void GetSignatureDictionary(PdfDictionary sig)
            {
                AcroFields fields = appearance.Stamper.AcroFields;
                PdfDictionary signed = fields.GetFieldItem(appearance.FieldName).GetWidget(0);
                for (int i = 0; i < pages; i++)
                {
                    if (fieldNames[i] == appearance.FieldName)
                        continue;
                    AcroFields.Item item = fields.GetFieldItem(fieldNames[i]);
                    item.WriteToAll(PdfName.V, signed.Get(PdfName.V), AcroFields.Item.WRITE_VALUE | AcroFields.Item.WRITE_MERGED);
                    item.WriteToAll(PdfName.Ap, signed.Get(PdfName.Ap), AcroFields.Item.WRITE_WIDGET | AcroFields.Item.WRITE_MERGED);
                    item.MarkUsed(fields, AcroFields.Item.WRITE_VALUE | AcroFields.Item.WRITE_WIDGET);
                }
            }
        }
    }
}
