/*
 * Starts the desktop application: it builds a major.minor.build version string and writes it with
 * the product name to an INI file beside the executable. It shows a splash form while the main
 * form is built. If IsRegister is still false after that, it opens the registration dialog through
 * CheckRegistration. Before running the main form, it promotes a downloaded update.TMP to
 * update.Exe in a sibling support folder and launches that updater. The static fields are shared
 * state that CheckRegistration reads and writes, so IsRegister and SystemID are settled before
 * CheckUpdetion builds the updater arguments.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace DalneTo
{
	static class Program
	{
       public static string Ver;
        static public string LenString="";
        static public string SystemID = "";
        static public string zenPName= "";
        static public string ZenLicKey = "";

        static public bool IsRegister = false;
       static public string PName = "Zen PDF Signer";
       static public string vDataPath = "";
       static public bool IsLanVersion = false;

       static public frmMain MainForm;
       [STAThread]
       static void Main()
       {
          Ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()+"."+
                       System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." +
                       System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
           Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          // Runs only after Ver is set, because the INI records that value.
          CreateINI("ZenPDFSigner");
          FrmSplash vFrmSplash = new FrmSplash();
          MainForm = new frmMain();
          // The splash is visible only while the frmMain constructor runs.
          vFrmSplash.Close();

          if (!IsRegister)
          {

              ZenPDFSigner.Classes.CheckRegistration CRG = new ZenPDFSigner.Classes.CheckRegistration();
              CRG.RegSoft();

          }

          CheckUpdetion("ZenPDFSigner");

          Application.Run(MainForm);

        }

        static void CheckUpdetion(string ProductName)
        {
            // Both paths go through the startup folder's parent, so the updater sits in a sibling
            // directory rather than under the application.
            string TmpPath = System.Windows.Forms.Application.StartupPath+ @"\..\KDK Support\update.TMP";
            string vPath = System.Windows.Forms.Application.StartupPath + @"\..\KDK Support\update.Exe";
            if (File.Exists(TmpPath))
            {
                try
                {
                    // A pending update.TMP overwrites update.Exe and is then removed; any copy or
                    // delete failure is swallowed, and update.Exe, if present, still runs below.
                    File.Copy(TmpPath, vPath, true);
                    File.Delete(TmpPath);
                }
                catch
                {
 
                }
 
            }
            if (File.Exists(vPath))
            {
                System.Diagnostics.Process MyProcess = new System.Diagnostics.Process();
                MyProcess.StartInfo.FileName = vPath;
                // Arguments form one pipe-joined string: startup path, product name, SystemID,
                // then the product name again if registered or "Unregister" otherwise. For
                // example, product P and SystemID S while unregistered give
                // "<startup>|P|S|Unregister".
                MyProcess.StartInfo.Arguments = System.Windows.Forms.Application.StartupPath + @"|" + ProductName + @"|" + SystemID + @"|" + (IsRegister ? ProductName : "Unregister");
                MyProcess.Start();

            }
        }
        static void CreateINI(string ProductName)
        {
            string vIniText = "[Product]" + '\r' + '\n';
            vIniText += ProductName + '\r' + '\n';
            vIniText += "[Version]" + '\r' + '\n';
            vIniText += Ver;
            // The INI is overwritten on every start as four CRLF-separated lines, with no newline
            // after the version.
            File.WriteAllText(Application.StartupPath + @"\" + ProductName + ".ini", vIniText);
        }
	}
}
