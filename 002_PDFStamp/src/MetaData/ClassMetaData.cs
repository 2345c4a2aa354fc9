using System;
using System.IO;
using System.Collections;
using System.util;
using System.Runtime.InteropServices;
using iTextSharp.text.xml.xmp;
using System.Security;
using System.Security.Permissions;

namespace PDFStamp.MetaData
{
    /// <summary>
    /// Collects document info entries and serializes them as an XMP packet.
    /// </summary>
    [ComVisible(true) ,Guid("30968de7-eae6-498e-ac77-327fec2d7d14"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    public class ClassMetaData
	{
        [ComVisible(true)]
        public NullValueDictionary<string, string> Info{
            // Returns the live table, so changes made by callers affect the stored metadata
            // directly.
            get{return info;}
            // Replacing the table discards any values set earlier. A null value makes later
            // setters and GetStreamedMetaData fail.
            set{this.info = value;}
        }

        [ComVisible(true)]
        public NullValueDictionary<string, string> GetMetaData(){return info;}

        [ComVisible(true)]
        public string Author{
            get{return info["Author"];}
            // Setting a value again, or one already in a table assigned through Info, replaces it.
            set{this.info["Author"] = value;}
        }
        [ComVisible(true)]
        public string Title{
            get{return info["Title"];}
            set{this.info["Title"] = value;}
        }
        [ComVisible(true)]
        public string Subject{
            get{return info["Subject"];}
            set{this.info["Subject"] = value;}
        }
        [ComVisible(true)]
        public string Keywords{
            get{return info["Keywords"];}
            set{this.info["Keywords"] = value;}
        }
        [ComVisible(true)]
        public string Producer{
            get{return info["Producer"];}
            set{this.info["Producer"] = value;}
        }
        [ComVisible(true)]
        public string Creator{
            get{return info["Creator"];}
            set{this.info["Creator"] = value;}
        }

        private NullValueDictionary<string, string> info = new NullValueDictionary<string, string>();

        public ClassMetaData()
		{
		}
		
		[ComVisible(true)]
		/// <summary>Get stream array of bytes for MetaData.</summary>
		public byte[] GetStreamedMetaData()
		{
			MemoryStream os = new MemoryStream();
			// XmpWriter turns the table entries into XMP. Closing it flushes the packet into
			// the MemoryStream before the bytes are read. An empty table still produces a packet
			// with no document fields.
			XmpWriter xmp = new XmpWriter(os, this.info);
			xmp.Close();
			return os.ToArray();
		}
	}
}
