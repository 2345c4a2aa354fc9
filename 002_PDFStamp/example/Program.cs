// PDFStamp example: does a COM client's part, one command a job. Options come as "--name value"
// pairs after the command; run it without arguments for the list.
using System;
using System.Collections.Generic;
using System.IO;
using PDFStamp;
using PDFStamp.MetaData;
using PDFStamp.Parameters;

namespace PDFStampExample
{
    static class Program
    {
        /// <summary>
        /// This text is printed when there are no arguments or the command is unknown.
        /// </summary>
        const string Usage = @"PDFStampExample <command> [--option value ...]
  sign-pfx        --in --out [--pfx FILE [--password PW]] (no --pfx: file and password dialogs)
  sign-token      --in --out (the certificate is chosen from the CurrentUser My store)
                  both signs take: --pages First|Last|Both|All|Customize [--custom 1,3-5]
                  --open-password --save-password --reason --contact --location --heading
                  --flags isVisibleDate,isVisibleReason,isVisibleSign=false,... (ClassParameters)
                  --image FILE --image-position AutoFit|Stretch|Original --image-align Left|Center|Right
                  --rect llx,lly,urx,ury --author --title --subject --keywords --producer --creator
  remove-password --in --out [--open-password]
  compose         --in --out [--pages 1,2] [--text T --at X,Y] [--box T --box-at X,Y --space N]
                  [--font Helvetica --size 12] [--image FILE --image-at X,Y]
  watermark       --in --out --text
  xmltext         --xml --in --out
  mail            --host --port --account --password --to a@x,b@y --subject --body [--attach f1,f2]";

        /// <summary>
        /// Filled once in Main and read by Opt and Numbers. When a name repeats, its later value
        /// replaces the earlier one.
        /// </summary>
        static Dictionary<string, string> options = new Dictionary<string, string>();

        /// <summary>
        /// An option that was not given yields the fallback, which is null unless a default is
        /// passed.
        /// </summary>
        static string Opt(string name, string fallback = null)
        {
            return options.TryGetValue(name, out string value) ? value : fallback;
        }

        /// <summary>
        /// Splits on commas and parses each part with the current culture, so "36,36,236,106"
        /// becomes four floats. A part that is not a number throws.
        /// </summary>
        static float[] Numbers(string name, string fallback)
        {
            return Array.ConvertAll(Opt(name, fallback).Split(','), float.Parse);
        }

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // Pairs start after the command and are read two at a time; a final name without a
            // value is dropped. For {"sign-pfx","--in","a.pdf"}, "in" maps to "a.pdf".
            for (int i = 1; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            // A COM client hands full paths; the library cuts the file name for its prompt from one.
            foreach (string path in new[] { "in", "out", "image" })
                if (Opt(path) != null)
                    options[path] = Path.GetFullPath(Opt(path));

            // One signer is built for every command, and options that were not given leave its
            // properties null.
            ClassPDFSigner signer = new ClassPDFSigner { OpenAs = Opt("in"), SaveAs = Opt("out"), OpenPassword = Opt("open-password"), SavePassword = Opt("save-password") };
            switch (args[0])
            {
                case "sign-pfx":
                    // With no --pfx, the certificate comes from dialogs. With --pfx only, the
                    // one-argument constructor is used, and with --pfx and --password, the
                    // two-argument one.
                    if (Opt("pfx") == null)
                        signer.PFXCertificate = PDFStamp.PFXCertificate.Certificate.GetPFXCertificate();
                    else if (Opt("password") == null)
                        signer.PFXCertificate = new PDFStamp.PFXCertificate.Certificate(Opt("pfx"));
                    else
                        signer.PFXCertificate = new PDFStamp.PFXCertificate.Certificate(Opt("pfx"), Opt("password"));
                    // SetParameters sets PInfo and MetaData before the sign call.
                    SetParameters(signer);
                    Console.WriteLine(signer.SignPFXStart());
                    break;
                case "sign-token":
                    // The picker opens here, before the parameters are set.
                    signer.TokenCertificate = PDFStamp.TokenCertificate.Certificate.GetTokenCertificate(IntPtr.Zero);
                    SetParameters(signer);
                    Console.WriteLine(signer.SignTokenStart());
                    break;
                case "remove-password":
                    // Takes the paths as arguments; the open password comes from the signer's
                    // OpenPassword.
                    Console.WriteLine(signer.SaveAsPasswordRemove(Opt("in"), Opt("out")));
                    break;
                case "compose":
                    Compose();
                    break;
                case "watermark":
                    // WriteToPdf is static and returns bytes, which Main writes to --out.
                    File.WriteAllBytes(Opt("out"), ClassAdvance.WriteToPdf(Opt("in"), Opt("text")));
                    break;
                case "xmltext":
                    Console.WriteLine(new ClassAdvance().XmlText(Opt("xml"), Opt("in"), Opt("out")));
                    break;
                case "mail":
                    // Missing options become empty strings here rather than null. Note that
                    // SendEMail takes account, host, password, port in that order, which differs
                    // from the usage text.
                    Console.WriteLine(signer.SendEMail(Opt("account", ""), Opt("host", ""), Opt("password", ""), Opt("port", ""), Opt("to", ""), Opt("subject", ""), Opt("body", ""), Opt("attach", ""), true));
                    break;
                // Only an unknown command returns 2. Every known command returns 0, whatever its
                // result.
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }
            return 0;
        }

        static void SetParameters(ClassPDFSigner signer)
        {
            ClassParameters p = new ClassParameters();
            // Defaults to First. Enum.Parse is case-sensitive and throws on any name not in
            // SigOnPage.
            p.sigOnPage = (ClassParameters.SigOnPage)Enum.Parse(typeof(ClassParameters.SigOnPage), Opt("pages", "First"));
            // The custom page list is passed on as text, for example "1,3-5".
            p.sigOnPageCustomizeNo = Opt("custom");
            // Only options that were given overwrite the ClassParameters defaults.
            if (Opt("reason") != null) p.Reason = Opt("reason");
            if (Opt("contact") != null) p.Contact = Opt("contact");
            if (Opt("location") != null) p.Location = Opt("location");
            if (Opt("heading") != null) p.SignatureHeading = Opt("heading");
            // Each flag names a ClassParameters property that is set by reflection. A bare name
            // means true, so "isVisibleDate,isVisibleSign=false" sets the first to true and the
            // second to false.
            foreach (string flag in Opt("flags", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = flag.Split('=');
                typeof(ClassParameters).GetProperty(pair[0]).SetValue(p, pair.Length == 1 || bool.Parse(pair[1]));
            }
            if (Opt("image") != null) p.ImagePath = Opt("image");
            p.ImagePosition = (ClassParameters.imgPosition)Enum.Parse(typeof(ClassParameters.imgPosition), Opt("image-position", "AutoFit"));
            p.ImageAlign = (ClassParameters.imgAlign)Enum.Parse(typeof(ClassParameters.imgAlign), Opt("image-align", "Left"));
            // Without --rect the signature box runs from 36,36 to 236,106, given as
            // llx,lly,urx,ury.
            float[] r = Numbers("rect", "36,36,236,106");
            p.Rectangle(r[0], r[1], r[2], r[3]);
            signer.PInfo = p;

            // The metadata follows the same rule: only the fields given are set.
            ClassMetaData m = new ClassMetaData();
            if (Opt("author") != null) m.Author = Opt("author");
            if (Opt("title") != null) m.Title = Opt("title");
            if (Opt("subject") != null) m.Subject = Opt("subject");
            if (Opt("keywords") != null) m.Keywords = Opt("keywords");
            if (Opt("producer") != null) m.Producer = Opt("producer");
            if (Opt("creator") != null) m.Creator = Opt("creator");
            signer.MetaData = m;
        }

        /// <summary>
        /// The calls must follow this order: open the reader, then the writer, import pages, write
        /// on them, and close the writer.
        /// </summary>
        static void Compose()
        {
            ClassAdvance advance = new ClassAdvance();
            advance.OpenReader(Opt("in"));
            advance.OpenWriter(Opt("out"));
            // Pages are imported in the listed order, and page 1 is used when --pages is absent.
            foreach (string page in Opt("pages", "1").Split(','))
                advance.ImportPage(int.Parse(page));
            // What follows is written on the last imported page.
            string font = Opt("font", "Helvetica");
            float size = float.Parse(Opt("size", "12"));
            if (Opt("text") != null)
            {
                float[] at = Numbers("at", "72,72");
                // A last argument of 0 writes plain text that starts at x.
                advance.WriteTextOnPos(Opt("text"), at[0], at[1], font, size, 0);
            }
            if (Opt("box") != null)
            {
                float[] at = Numbers("box-at", "72,120");
                // Boxed characters are centred --space apart, so "AB" at x 300 with space 20 puts
                // their centres at 300 and 320.
                advance.WriteTextOnPos(Opt("box"), at[0], at[1], font, size, float.Parse(Opt("space", "20")));
            }
            if (Opt("image") != null)
            {
                float[] at = Numbers("image-at", "72,300");
                advance.WriteImageOnPos(at[0], at[1], Opt("image"));
            }
            // Closing the writer finishes the output file.
            advance.CloseWriter();
        }
    }
}
