/*
 * Lets the user pick a certificate from the current user's personal store, keeps it as a .NET
 * certificate plus a BouncyCastle copy, and exposes both for signing and for reading subject
 * fields. Construction runs the picker straight away, so Card, Chain and GetFieldValue depend on a
 * certificate having been chosen there or by a later SetCertificate call. SignMsg signs bytes with
 * whichever certificate the caller passes in.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using System.Security.Cryptography.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using iTextSharp.text.pdf;
using System.Runtime.InteropServices;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using ContentInfo = System.Security.Cryptography.Pkcs.ContentInfo;

namespace PDFStamp.TokenCertificate
{
    [Guid("2EEDFBD6-A900-42f4-9F6C-813C66A48878"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class Certificate
    {
        #region Local data members
        protected X509Certificate2 card;
        protected X509CertificateParser objAsymmetricKeyParameter;
        /// <summary>
        /// Holds just the chosen certificate, parsed once, with no issuer certificates.
        /// </summary>
        protected X509Certificate[] chain;
        #endregion

        #region Destructor
        ~Certificate()
        {
            card = null;
            objAsymmetricKeyParameter = null;
            chain = null;
        }
        #endregion

        #region Token
        [ComVisible(true)]
        public void SetCertificate(IntPtr hwndParent)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection CertCollection = store.Certificates;
            // Only card is cleared here, so after a cancel the chain and parser still hold any
            // earlier selection.
            this.card = null;
            // The dialog allows a single selection and returns an empty collection when the user
            // cancels.
            CertCollection = X509Certificate2UI.SelectFromCollection(CertCollection, "Certificates", "Select one to sign", X509SelectionFlag.SingleSelection, hwndParent);
            store.Close();
            if (CertCollection.Count > 0)
            {
                X509Certificate2Enumerator enumerator = CertCollection.GetEnumerator();
                // With SingleSelection the collection holds at most one item, so the first element
                // is the chosen certificate.
                enumerator.MoveNext();
                this.card = enumerator.Current;
                this.objAsymmetricKeyParameter = new X509CertificateParser();
                this.chain = new X509Certificate[] { this.objAsymmetricKeyParameter.ReadCertificate(this.card.RawData) };                
            }            
            else
            {
                // An empty selection is reported as a cancel instead of leaving card null without
                // notice.
                throw (new Exception("The operation was canceled by the user.\r\n"));
            }
        }

        public Certificate()
        {
            // A zero handle shows the picker with no owner window.
            IntPtr hwndParent=(IntPtr)0;
            try
            {
                // Any exception, a cancel included, is swallowed, so the object may exist with
                // card and chain still null.
                this.SetCertificate(hwndParent);                
            }
            catch
            {               
            }
        }

        [ComVisible(true)]
        public byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            ContentInfo contentInfo = new ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo, detached);   
            CmsSigner cmsSigner = new CmsSigner(signerCert);
            // Only the signer's own certificate is embedded in the signature, not its chain.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            cmsSigner.DigestAlgorithm = new System.Security.Cryptography.Oid("2.16.840.1.101.3.4.2.1");
            try
            {
                // Passing false for silent lets the platform prompt the user, for example for a
                // token PIN.
                signedCms.ComputeSignature(cmsSigner, false);                
            }
            catch 
            {
                // Any signing failure is reported as null, not as an exception.
                return null;
            }
            return signedCms.Encode();
        }

        [ComVisible(true)]
        public static Certificate GetTokenCertificate(IntPtr hwndParent)
        {
            try
            {
                // The hwndParent argument is not passed on, so the picker always opens without an
                // owner window.
                return new Certificate();
            }
            catch
            {
                return null;
            }
        }

        [ComVisible(true)]
        public X509Certificate[] Chain
        {
            get
            {
                return this.chain;
            }
        }

        [ComVisible(true)]
        public X509Certificate2 Card
        {
            get 
            { 
                return this.card; 
            }
        }

        [ComVisible(true)]
        public X509CertificateParser AsymmetricKeyParameter1
        {
            get 
            { 
                return this.objAsymmetricKeyParameter; 
            }
        }
        #endregion

        [ComVisible(true)]
        public string GetFieldValue(string FieldID)
        {
            // The comparison ignores case, so "serialnumber" also returns the serial number, while
            // other IDs go to the subject name lookup.
            if(FieldID.ToUpper()=="SERIALNUMBER")
                return this.chain[0].SerialNumber.ToString();
            else
                return PdfPkcs7.GetSubjectFields(this.chain[0]).GetField(FieldID);
        }
    }
}
