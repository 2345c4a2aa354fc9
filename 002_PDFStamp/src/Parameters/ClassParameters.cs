/*
 * Holds the settings for a visible PDF signature: which pages to sign, the text items to show, an
 * optional image and the stamp rectangle. Page choice, image position and alignment live in fields
 * with fixed defaults. The text and visibility settings share the info Hashtable, whose getters
 * return a default when a key was never set. Because those setters call Hashtable.Add, each such
 * value can be set once per instance, and setting it a second time throws ArgumentException.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using iTextSharp.text;

namespace PDFStamp.Parameters
{
    [ComVisible(true), Guid("30968de7-eae6-498e-ac77-327fec2d7d19"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    public class ClassParameters
	{
        /// <summary>
        /// Stamp area in PDF user space, set through the Rectangle method; null until that method
        /// is called or the field is assigned directly.
        /// </summary>
        [ComVisible(true)]
        public iTextSharp.text.Rectangle rectangle;
        
        /// <summary>
        /// Keyed by property name, except isVisibleSign, which uses the key isVisible. A missing
        /// key reads as null from the Hashtable indexer, and the getters turn that null into their
        /// defaults.
        /// </summary>
        private Hashtable info = new Hashtable();
		
        [ComVisible(true)]
        public enum imgPosition{AutoFit, Stretch, Original}
        [ComVisible(true)]
        /// <summary>Enum used in ImageAlign property method.</summary>
        public enum imgAlign{Left, Center, Right}
        [ComVisible(true)]
        public enum SigOnPage {First, Last, Both, All, Customize}

        /// <summary>
        /// sigOnPage starts as First until a caller sets another value.
        /// </summary>
        private SigOnPage sp = SigOnPage.First;
        [ComVisible(true)]
        /// <summary>Sign the first, last, both, all or customized pages.</summary>
        public SigOnPage sigOnPage
        {
            set
            {
                this.sp = value;
            }
            get{return this.sp;}
        }
        
        /// <summary>
        /// Stored as given, with no parsing or checking in this class; null by default.
        /// </summary>
        private string cp = null;
        [ComVisible(true)]
        public string sigOnPageCustomizeNo
        {
            set
            {
                this.cp = value;
            }
            get{return this.cp;}
        }
        [ComVisible(true)]
        public string Reason
        {
            set{
                // Add throws ArgumentException if Reason was already set; Contact, Location,
                // ImagePath and the isVisible flags below behave the same way.
                this.info.Add("Reason",value);
            }
            // Reason, Contact, Location and ImagePath have no default, so an unset key reads as
            // null.
            get{return (string)this.info["Reason"];}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleCertificateName{
            get
            {
                // Unset flags read as false; the cast to bool runs only once a value was stored.
                if(this.info["isVisibleCertificateName"]==null)                    
                    return false;
                return (bool)this.info["isVisibleCertificateName"];
            }
            set{this.info.Add("isVisibleCertificateName", value);}
        }
        [ComVisible(true)]
        public string Contact{
            set{
                this.info.Add("Contact",value);
            }
            get{return (string)this.info["Contact"];}
        }
        [ComVisible(true)]
        public string Location{
            set{
                this.info.Add("Location",value);
            }
            get{return (string)this.info["Location"];}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleSerialNo
        {
            get
            {
                if(this.info["isVisibleSerialNo"] == null)
                    return false;
                return (bool)this.info["isVisibleSerialNo"];
            }
            set{this.info.Add("isVisibleSerialNo",value);}
        }		
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleDate{
            get{
                if(this.info["isVisibleDate"]==null)
                    return false;
                return (bool)this.info["isVisibleDate"];
            }
            set{this.info.Add("isVisibleDate", value);}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleTime
        {
            get
            {
                if(this.info["isVisibleTime"]==null)
                    return false;
                return (bool)this.info["isVisibleTime"];
            }
            set{this.info.Add("isVisibleTime",value);}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleReason
        {
            get{
                if(this.info["isVisibleReason"]==null)
                    return false;
                return (bool)this.info["isVisibleReason"];
            }
            set{this.info.Add("isVisibleReason",value);}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleLocation
        {
            get{
                if(this.info["isVisibleLocation"] == null)
                    return false;
                return (bool)this.info["isVisibleLocation"];
            }
            set{this.info.Add("isVisibleLocation",value);}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleContact
        {
            get
            {
                if(this.info["isVisibleContact"]==null)
                    return false;
                return (bool)this.info["isVisibleContact"];
            }
            set{this.info.Add("isVisibleContact",value);}
        }
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleDistinguishedName
        {
            get
            {
                if(this.info["isVisibleDistinguishedName"]==null)
                    return false;
                return (bool)this.info["isVisibleDistinguishedName"];
            }
            set{this.info.Add("isVisibleDistinguishedName",value);}                                    
        }
        [ComVisible(true)]
        /// <summary>The signature header.</summary>
        public string SignatureHeading
        {
              set{this.info.Add("SignatureHeading",value);}
              get
              {
                  // Storing null also yields this default, but the key is then taken, so a later
                  // set throws.
                  if(this.info["SignatureHeading"]==null)
                      return "Digitally signed by:";
                  return (string)this.info["SignatureHeading"];
              }
        }		
        [ComVisible(true)]
        /// <summary>Default is true.</summary>
        public bool isVisibleSign
        {
            get
            {
                // Reads the key isVisible, not isVisibleSign; unlike the other flags, an unset
                // value means true.
                if(this.info["isVisible"]==null)
                    return true;
                return (bool)this.info["isVisible"];
            }
            set{this.info.Add("isVisible",value);}
        }
		[ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isVisibleBackImage
        {
			get
			{
				if(this.info["isVisibleBackImage"]==null)
					return false;
				return (bool)this.info["isVisibleBackImage"];
			}
            set{this.info.Add("isVisibleBackImage", value);}
		}		
        [ComVisible(true)]
        /// <summary>Default is false.</summary>
        public bool isImageAsBackground
        {
			get
			{
				if(this.info["isImageAsBackground"]==null)
					return false;
				return (bool)this.info["isImageAsBackground"];
			}
            set{this.info.Add("isImageAsBackground", value);}
		}		
		/// <summary>
		/// These fields are not in info, so ImagePosition and ImageAlign can be set any number of
		/// times.
		/// </summary>
		private imgPosition IPos = imgPosition.AutoFit;
        [ComVisible(true)]
		public imgPosition ImagePosition
		{
			get{return IPos;}
			set{IPos = value;}
		}
		private imgAlign IAlig = imgAlign.Left;
		
        [ComVisible(true)]
		/// <summary>By default is imgAlign.Left</summary>
		public imgAlign ImageAlign
		{
			get{return IAlig;}
			set{IAlig = value;}
		}		

		[ComVisible(true)]
        public string ImagePath{
            get{return (string)this.info["ImagePath"];}
            set{
                
                
                // The path is stored without checking that the file exists.
                this.info.Add("ImagePath", value);}
		}

        [ComVisible(true)]
        public void Rectangle(float llx, float lly, float urx, float ury)
        {
            // Lower-left (llx, lly) and upper-right (urx, ury) corners in PDF points, so
            // Rectangle(100, 100, 300, 150) gives a box 200 wide and 50 high; each call replaces
            // the earlier rectangle.
            rectangle = new iTextSharp.text.Rectangle(llx, lly, urx, ury);
            
        }
    }
}
