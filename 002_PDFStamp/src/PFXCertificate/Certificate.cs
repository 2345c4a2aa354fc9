/*
 * Loads a PKCS#12 (.pfx) file with BouncyCastle and exposes its private key and certificate chain
 * to COM callers. Each constructor sets szPath and szPassword and then calls ProcessCertificate,
 * which opens the store, picks a key alias and fills objAsymmetricKeyParameter and chain. The
 * parameterless constructor goes through SetCertificate, which asks for the file and password in
 * dialogs and asks again after a bad password. The other constructors take the path and password
 * as arguments, show any error and rethrow it.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Pkcs;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Utilities.Collections;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Utilities;

namespace PDFStamp.PFXCertificate
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("30968de7-eae6-498e-ac77-327fec2d7d12")]
    public class Certificate
    {
        /// <summary>
        /// Private key of the alias found by ProcessCertificate; null until a load succeeds.
        /// </summary>
        protected AsymmetricKeyParameter objAsymmetricKeyParameter;
        /// <summary>
        /// Certificates of that key's chain; null when no load has succeeded, as after a cancel in
        /// the parameterless constructor.
        /// </summary>
        protected X509Certificate[] chain;
        ~Certificate()
        {
            szPath = null;
            szPassword = null;
            objAsymmetricKeyParameter = null;
            chain = null;
        }
        [ComVisible(true)]
        public void SetCertificate()
        {
            // Only .pfx files are offered; cancelling this dialog clears the path and password and
            // throws.
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "Certificate files *.pfx|*.pfx";
            op.Title = "Select a Cerfificate file";
            DialogResult response = op.ShowDialog();
            if (response == DialogResult.OK)
            {
                szPath = op.FileName;
                // Prompt for password
                FormPassword frmPass;
                // Repeats until ProcessCertificate succeeds: a failed load shows the error, drops
                // the password and asks again, and Cancel in the password form leaves by throwing.
                // The file is not chosen again, so a file that cannot be loaded keeps failing
                // until the user cancels.
                while (true)
                {
                    frmPass = new FormPassword();
                    if (frmPass.ShowDialog() == DialogResult.OK)
                    {
                        szPassword = frmPass.Password.Text;
                    }
                    else
                    {
                        szPath = null;
                        szPassword = null;
                        throw new Exception("The operation was canceled by the user.\r\n");
                    }

                    try
                    {
                        // DoEvents lets pending window messages, such as those from the closed
                        // password form, be handled around the load.
                        Application.DoEvents();
                        ProcessCertificate();
                        Application.DoEvents();
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show(err.Message, Assembly.GetExecutingAssembly().GetName().Name,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        szPassword = null;
                        continue;
                    }
                    break;
                }//end while
            }
            else
            {
                szPath = null;
                szPassword = null;
                throw new Exception("The operation was canceled by the user.\r\n");
            }
        }

        protected string szPath = null;
        protected string szPassword = null;

        public Certificate()
        {
            try
            {
                // Any exception, including the cancel thrown by SetCertificate, is swallowed here,
                // so the object is still created with no key or chain.
                SetCertificate();
            }
            catch
            {
                szPath=null;
                szPassword = null;
            }
         }

        public Certificate(string szCertificatePath)
        {           
            szPath=szCertificatePath;			                    
            // Without a password argument the file is opened with the empty password, which is
            // what a PFX exported without a password uses.
            szPassword = "";
            try
            {
                    ProcessCertificate();
            }
            catch(Exception err)
            {
                MessageBox.Show(err.Message,Assembly.GetExecutingAssembly().GetName().Name,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Only the message goes into the new exception, after the user has already seen it
                // in the message box.
                throw new Exception(err.Message);
            }    
        }

        public Certificate(string szCertificatePath, string szCertificatePassword)
        {           
            szPath=szCertificatePath;			
            szPassword = szCertificatePassword;        
            try
            {
                ProcessCertificate();
            }
            catch(Exception err)
            {
                MessageBox.Show(err.Message,Assembly.GetExecutingAssembly().GetName().Name,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new Exception(err.Message);
            }    
        }		
        

        private bool ProcessCertificate()
        {
            string alias = null;
            try
            {
                Pkcs12Store  pk12 = new Pkcs12StoreBuilder().Build();
                // Load throws on a wrong password or a file that is not PKCS#12; that exception
                // reaches the constructor or the retry loop in SetCertificate.
                pk12.Load( new FileStream( szPath, FileMode.Open, FileAccess.Read ), szPassword.ToCharArray() );
                
                // Iterate all certificate entries which count is > 1 if certificate has a chain.
                if (pk12.Count > 0)
                {
                    // alias is overwritten on each pass, so after the loop it holds the first key
                    // entry, or the last alias when none holds a key; an empty store leaves it
                    // null.
                    foreach (string k in pk12.Aliases)
                        if (pk12.IsKeyEntry(alias = k))
                            break;
                }
                    
                // Obtain the private key and ceritifcate chain belonging to the matched
                // alias/friendlyname name-tag.   
                objAsymmetricKeyParameter = pk12.GetKey(alias).Key;                
                // Re-pack the certificate chain
                Org.BouncyCastle.Pkcs.X509CertificateEntry[]  chainEntries = pk12.GetCertificateChain(alias);

                // Copies the entries into plain certificates; entry 0 is the certificate for the
                // key, which GetFieldValue reads.
                chain = new X509Certificate[chainEntries.Length];
            
                for (int i= 0; i < chainEntries.Length; ++i)
                    chain[i] = chainEntries[i].Certificate;
                return true;
            }
            catch(Exception err)
            {
                throw new Exception(err.Message);
            }
        }

        [ComVisible(true)]
        public static Certificate GetPFXCertificate()
        {
            try
            {
                // The constructor catches its own failures, so a cancelled selection still returns
                // an instance whose Chain and AsymmetricKeyParameter1 are null.
                return new Certificate();
            }
            catch
            {
                return null;
            }
        }
        [ComVisible(true)]
        public AsymmetricKeyParameter AsymmetricKeyParameter1 
        {
            get
            {
                return this.objAsymmetricKeyParameter;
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
        public string GetFieldValue(string FieldID)
        {
            // The comparison ignores case only for SERIALNUMBER. Other IDs go to PdfPkcs7 subject
            // lookup on the first certificate in the chain. This throws if no certificate was
            // loaded.
            if (FieldID.ToUpper() == "SERIALNUMBER")
                return this.Chain[0].SerialNumber.ToString();
            else
            {
                // GetSubjectFields parses the subject of Chain[0]; FieldID names a subject
                // attribute such as CN, and an attribute that is absent gives null.
                return PdfPkcs7.GetSubjectFields(this.Chain[0]).GetField(FieldID);
            }
        }
    }
}
