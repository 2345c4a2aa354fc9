/*
 * Checks and records registration state using the external ClsInfo component and the per-user
 * Visual Basic settings store. checkRegistration reads the stored key, passes it with
 * Program.SystemID to ClsInfo.CheckKey, and splits the pipe-delimited result; success sets
 * Program's registration fields and writes a marker file next to the executable, while failure
 * deletes that file. In the LAN configuration, it then falls back to a marker file under
 * Program.vDataPath. ISRegistration tries two product codes in turn, and RegSoft shows the ClsInfo
 * registration dialog and saves the returned key.
 */
using System;
using KDKWIN;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.IO;
namespace ZenPDFSigner.Classes
{
    class CheckRegistration
    {

        public string ISRegistration()
        {

            string vPName = "KDKPRODUCT117";
            string vVeryFyResult = "";

            vVeryFyResult = checkRegistration(vPName);

           
                // IsRegister is global and checkRegistration sets it but never clears it, so a
                // true value from any earlier call also ends the search here.
                if (DalneTo.Program.IsRegister )
                    return vVeryFyResult;

                // The second product code is tried only when the first one left IsRegister false.
                vPName = "KDKPRODUCT140";
                vVeryFyResult = checkRegistration(vPName);
                if (DalneTo.Program.IsRegister)
                    return vVeryFyResult;
     
            // Reached only when neither code registers; on success, the caller instead gets the
            // key string returned by checkRegistration.
            return "Demo Version";
        }

        string checkRegistration(string vPName)
        {

            ClsInfo vClsInfo = new ClsInfoClass();
            string vResult;
            string[] vResult1;
            string vKey = "";
            // Falls back to an empty key when nothing is stored; CheckKey is still called with it.
            vKey = Interaction.GetSetting("GALNELIO Software\\PDFSIGN", "Registration", "RegKey", "");
            // vPName is passed by ref, so the value used in the LAN recheck below is whatever
            // CheckKey leaves in it.
            vResult = vClsInfo.CheckKey(vKey, DalneTo.Program.SystemID, ref vPName).ToString();
            if (vResult!="")
            {
                vResult1 = vResult.Split('|');
                // Index 0 is the success flag and index 2 becomes zenPName, so a success result
                // must carry at least three fields.
                if (vResult1[0] == "True")
                {

                    DalneTo.Program.IsRegister = true;
                    DalneTo.Program.ZenLicKey = vKey;
                    DalneTo.Program.zenPName = vResult1[2];
                    // The marker is written only if absent, holding SystemID and key on two
                    // CRLF-terminated lines.
                    if (!File.Exists(Application.StartupPath + "\\KDKPDF.GALNELIO"))
                    {                        
                        File.WriteAllText(Application.StartupPath + "\\KDKPDF.GALNELIO", DalneTo.Program.SystemID+"\r\n"+ vKey + "\r\n");
                    }
                }
                else
                {
                    // A non-success result removes the local marker file.
                    if (File.Exists(Application.StartupPath + "\\KDKPDF.GALNELIO"))
                    {
                        File.Delete(Application.StartupPath + "\\KDKPDF.GALNELIO");
                    }
 
                }

            }
           


            // The LAN fallback runs only while still unregistered, reading the marker under
            // vDataPath.
            if (!DalneTo.Program.IsRegister && DalneTo.Program.IsLanVersion)
            {
                if (File.Exists(DalneTo.Program.vDataPath + "\\KDKPDF.GALNELIO"))
                {
                    vResult1 = File.ReadAllLines(DalneTo.Program.vDataPath + "\\KDKPDF.GALNELIO");
                    for (int i = 0; i < vResult1.Length; i++ )
                    {
                        // Lines of three characters or fewer are skipped; a "ZEN" line replaces
                        // the global SystemID and a line with the other prefix replaces the key,
                        // both upper-cased, and later matches win.
                        if (vResult1[i].Length > 3)
                        {
                            if (vResult1[i].StartsWith("ZEN"))
                            {
                                DalneTo.Program.SystemID = vResult1[i].ToUpper() ;
                            }
                            if (vResult1[i].StartsWith("GALNELIO"))
                            {
                                vKey = vResult1[i].ToUpper() ;
                            }
                        }
                    }

                    // Runs even if no line matched, in which case the key and SystemID from before
                    // are checked again.
                    vResult = vClsInfo.CheckKey(vKey, DalneTo.Program.SystemID, ref vPName).ToString();
                    if (vResult != "")
                    {
                        vResult1 = vResult.Split('|');
                        if (vResult1[0] == "True")
                        {

                            DalneTo.Program.IsRegister = true;
                            DalneTo.Program.ZenLicKey = vKey;
                            DalneTo.Program.zenPName = vResult1[2];
                        }
                    }
                }
            }
            // Returns the key last tried, whether or not it was accepted.
            return vKey;
        }
        public void RegSoft()
        {
            ClsInfo vClsInfo = new ClsInfoClass();
            string vResult;
            string vKey = "";
            string vPName = "";
            vPName = "";
           


        
            if (vPName == "")
            {
               vPName = "KDKPRODUCT117|||||||||||||" ;

            }

            // On success, the result must have at least eleven pipe-separated fields, since index
            // 10 is read; index 6 is the key and index 2 the product name.
            vResult = vClsInfo.ShowRegistration("Zen PDF Signer", DalneTo.Program.SystemID, vPName);
            if (vResult != "")
            {
                string[] vResult1 = vResult.Split('|');
                if (vResult1[0] == "True")
                {
                    string X1 = vResult1[9];
                    string PDuc = vResult1[8];
                    string vEmail = vResult1[10];
                    DalneTo.Program.IsRegister= true;
                    vKey = vResult1[6];
                    DalneTo.Program.zenPName = vResult1[2];
                    // Saved under the same registry path and value name that checkRegistration
                    // reads, so later starts find this key.
                    Interaction.SaveSetting("GALNELIO Software\\PDFSIGN", "Registration", "RegKey", vResult1[6]);
                }

            }
           

        }
       
    }
}
