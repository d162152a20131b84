/*
 * User control that shows the preview image stored inside a drawing file, in a docked picture box.
 * Setting FileName or calling ShowBitmap reads the file through GetPreviewBitmap, caches the raw
 * image in mPreview and hands a resized copy to the picture box; RefreshPreview(false) rescales
 * that cache without reading the file again. StretchBitmap chooses between filling the box and
 * keeping the aspect ratio, and it only takes effect at the next refresh. Clicks and double-clicks
 * on inner controls are forwarded, so callers can listen on the user control itself.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace HPControls
{

    public class HPDWGPreview : UserControl
    {
        /// <summary>
        /// When true, RefreshPreview fills the whole picture box; when false, it scales the image
        /// evenly so it fits.
        /// </summary>
        private bool mStretchBitmap;
        private string mFileName;
        /// <summary>
        /// Unscaled bitmap read from the file, kept so that a resize can rescale without reading
        /// the file again.
        /// </summary>
        private Bitmap mPreview;
        private PictureBox pictureBoxPreview;
        private System.ComponentModel.IContainer components = null;

        #region Events

        /// <summary>
        /// WireAllControls runs after InitializeComponent, so the picture box already exists and
        /// gets the click forwarding; setting FileName to an empty string then clears any image
        /// through ShowBitmap.
        /// </summary>
        public HPDWGPreview()
        {
            InitializeComponent();
            WireAllControls(this);
            mStretchBitmap = false;
            mFileName = "";
            FileName = "";

        }

        private void SCDWGPreview_Load(object sender, EventArgs e)
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Changing this does not redraw; the new mode applies at the next ShowBitmap or resize.
        /// </summary>
        public bool StretchBitmap
        {
            get
            {
                return mStretchBitmap;
            }
            set
            {
                mStretchBitmap = value;
            }
        }

        /// <summary>
        /// The setter stores the name before calling ShowBitmap, so a path that does not exist
        /// stays stored while the previous image is still shown.
        /// </summary>
        public string FileName
        {
            get
            {
                return mFileName;
            }
            set
            {
                mFileName = value;
                ShowBitmap(mFileName);
            }
        }

        /// <summary>
        /// Write-only counterpart of FileName with the same setter behaviour.
        /// </summary>
        public string dwgFileName
        {
            set
            {
                mFileName = value;
                ShowBitmap(mFileName);
            }
        }

        /// <summary>
        /// Reads and writes the size of the inner picture box, not the size of the user control
        /// itself.
        /// </summary>
        public Size _Size
        {
            get
            {
                return this.pictureBoxPreview.Size;
            }
            set
            {
                this.pictureBoxPreview.Size = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Works on the image the picture box holds now, which is the scaled copy and not mPreview,
        /// so a later refresh from the cache shows the uninverted picture again.
        /// </summary>
        public void InvertBitmap()
        {
            Bitmap bmap = (Bitmap)this.pictureBoxPreview.Image;
            if (bmap != null)
            {
                System.Drawing.Imaging.BitmapData bmapData = bmap.LockBits(new Rectangle(0, 0, bmap.Width, bmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                // Copies every pixel row out in premultiplied 32-bit layout; Stride already
                // includes any row padding, so len covers the whole buffer.
                int len = bmapData.Stride * bmapData.Height;
                byte[] bAlpha = new byte[len];
                System.Runtime.InteropServices.Marshal.Copy(bmapData.Scan0, bAlpha, 0, len);
                bmap.UnlockBits(bmapData);

                // Pixels sit in memory as blue, green, red, alpha, so the loop inverts the three
                // colour bytes of each 4-byte pixel and leaves alpha as it is.
                for (int i = 0; i < len; i = i + 4)
                {
                    bAlpha[i + 0] = (byte)(255 - bAlpha[i + 0]);
                    bAlpha[i + 1] = (byte)(255 - bAlpha[i + 1]);
                    bAlpha[i + 2] = (byte)(255 - bAlpha[i + 2]);
                }

                // A second lock, in write mode, copies the changed bytes back into the same
                // bitmap.
                System.Drawing.Imaging.BitmapData bmapDataout = bmap.LockBits(new Rectangle(0, 0, bmap.Width, bmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                System.Runtime.InteropServices.Marshal.Copy(bAlpha, 0, bmapDataout.Scan0, len);
                bmap.UnlockBits(bmapDataout);
                pictureBoxPreview.Image = bmap;
            }
        }
        /// <summary>
        /// Sets the stretch mode first so that the refresh started by ShowBitmap already uses it.
        /// </summary>
        public void ShowBitmap(string FileName, bool Stretch)
        {
            mStretchBitmap = Stretch;
            ShowBitmap(FileName);
        }

        /// <summary>
        /// An empty name clears the cache and the picture box, while a null name or a path that
        /// does not exist changes nothing. Only an existing file is stored and loaded.
        /// </summary>
        public void ShowBitmap(string FileName)
        {
            if (FileName != null && FileName.Length == 0)
            {
                mFileName = "";
                mPreview = null;
                pictureBoxPreview.Image = null;
            }
            if (System.IO.File.Exists(FileName))
            {
                mFileName = FileName;
                // mFileName must be set before this call, because RefreshPreview reads the file
                // through the FileName property.
                RefreshPreview(true);
            }
        }

        /// <summary>
        /// With FromFile the drawing is read again and mPreview is replaced; otherwise the cached
        /// bitmap is reused. A null bitmap clears the box.
        /// </summary>
        private void RefreshPreview(bool FromFile)
        {
            Bitmap bmap;
            if (FromFile)
            {
                bmap = GetPreviewBitmap(FileName);
                mPreview = bmap;
            }
            else
            {
                bmap = mPreview;
            }

            if (bmap != null)
            {
                Size sz;
                sz = new Size();

                if (mStretchBitmap)
                {
                    sz.Width = pictureBoxPreview.Width;
                    sz.Height = pictureBoxPreview.Height;
                }
                else
                {
                    // Fit mode takes the smaller of the two ratios so the whole image fits: a
                    // 256×128 preview in a 128×128 box gives ratios 0.5 and 1.0, so it is drawn at
                    // 128×64.
                    double dblXscale = (double)pictureBoxPreview.Width / (double)bmap.Width;
                    double dblYscale = (double)pictureBoxPreview.Height / (double)bmap.Height;
                    double dblScale = Math.Min(dblXscale, dblYscale);

                    sz.Width = (int)(bmap.Width * dblScale);
                    sz.Height = (int)(bmap.Height * dblScale);
                }

                // The display copy is a new bitmap at the computed size, so mPreview keeps its
                // original resolution.
                Bitmap b = new Bitmap(bmap, sz);
                pictureBoxPreview.Image = b;
            }
            else
            {
                pictureBoxPreview.Image = null;
            }
        }

        /// <summary>
        /// Returns null when the sentinel does not match, when no type 2 or type 6 image record is
        /// listed, or when any read or decode step throws, because the catch swallows every
        /// exception.
        /// </summary>
        private Bitmap GetPreviewBitmap(string FileName)
        {
            try
            {
                //Create the BinaryReader to read in the bytes from the file.
                //We need to read the bytes from the dwg file directly since there
                //is no direct support for the preview bitmap in the object model.
                //
                //Protect stream with Filemode.Open and ShareMode.Shared to allow use if file is opened by AutoCAD
                System.IO.FileStream fs = new System.IO.FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                System.IO.BinaryReader br = new System.IO.BinaryReader(fs);

                //Position the file pointer at the position of the int containing
                //the file offset of the preview bitmap (always 0x0D).
                long position = byte.Parse("D", System.Globalization.NumberStyles.AllowHexSpecifier);
                br.BaseStream.Seek(position, SeekOrigin.Begin);

                //Read in the int value containg the FilePos of the preview Bitmap.

                int ImgPos = br.ReadInt32();

                //Now seek to the position of the preview record within the file.
                br.BaseStream.Seek(ImgPos, SeekOrigin.Begin);

                //Read in the image sentinel, which should be: 1F 25 6D 07 D4 36 28 28 9D 57 CA 3F 9D 44 10 2B.
                byte[] bArraySentinel;

                bArraySentinel = new byte[]{byte.Parse("1F", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("25", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("6D", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("7", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("D4", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("36", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("28", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("28", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("9D", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("57", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("CA", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("3F", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("9D", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("44", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("10", System.Globalization.NumberStyles.AllowHexSpecifier),
                    byte.Parse("2B", System.Globalization.NumberStyles.AllowHexSpecifier)
                  };

                byte[] bArrayRead = new byte[16];

                bArrayRead = br.ReadBytes(16);
                // The 16 bytes read at ImgPos must equal the expected sentinel exactly; any
                // difference skips to the end and returns null.
                if (bArraySentinel.SequenceEqual(bArrayRead))
                {
                    //Read the 4 bytes that hold the overall size of the image data
                    int RawHeaderSize = br.ReadInt32();

                    //Now read the count of overall images present
                    byte nCountImages = br.ReadByte();

                    //Set these variables to 0 for subsequent If statements to check and
                    //make sure they are given values.
                    int RawStart = 0;
                    int RawSize = 0;
                    int PlaceableMetaStart = 0;
                    int PlaceableMetaSize = 0;
                    bool PMfound = false;


                    int DibStart = 0;
                    int DibSize = 0;
                    bool Dibfound = false;

                    int EnhMetaStart = 0;
                    int EnhMetaSize = 0;
                    bool EnhMfound = false;


                    //Walk the image count and collect the start and size of each image record.
                    int i = 0;
                    // Each record is a type byte followed by a 32-bit start offset and a 32-bit
                    // size. Types 2, 3 and 6 also set a found flag, but only the type 2 and type 6
                    // flags are checked below.
                    for (i = 0; i < nCountImages; i++)
                    {
                        byte BheaderType = br.ReadByte();
                        switch (BheaderType)
                        {
                            case 1:
                                RawStart = br.ReadInt32();
                                RawSize = br.ReadInt32();
                                break;
                            case 2:
                                PlaceableMetaStart = br.ReadInt32();
                                PlaceableMetaSize = br.ReadInt32();
                                PMfound = true;
                                break;
                            case 3:
                                DibStart = br.ReadInt32();
                                DibSize = br.ReadInt32();
                                Dibfound = true;
                                break;
                            case 6:
                                EnhMetaStart = br.ReadInt32();
                                EnhMetaSize = br.ReadInt32();
                                EnhMfound = true;
                                break;
                        }
                    }

                    // Type 2 takes precedence: when it is present, a type 6 record is never read.
                    if (PMfound)
                    {
                        // Seek to the beginning of the image data (a DIB).

                        br.BaseStream.Seek(PlaceableMetaStart, SeekOrigin.Begin);

                        //
                        // The data is a DIB ... what GDI+ calls a Bitmap.  (BITMAPINFOHEADER).
                        // Knowing the size of the DIB (above) we can create a Memory Stream
                        // that contains a Bitmap File Header followed by the DIB.
                        // You can then execute FromStream on the MemoryStream to
                        // get back a Bitmap.
                        //
                        // A BITMAPFILEHEADER contains the following fields:
                        // WORD bfType              2 bytes
                        // DWORD bfSize             4 bytes
                        // WORD bfReserved1         2 bytes
                        // WORD bfReserved2         2 bytes
                        // DWORD bfOff              4 bytes
                        //
                        // bfType must be "BM" (16706)
                        // bfOffBits is the size of Bitmap File Header (14) + BITMAPINFOHEADER (typically 40).

                        byte[] fileheader = new byte[PlaceableMetaSize + 14];

                        // Bytes 0 and 1 hold the type field and bytes 10 and 11 the low half of
                        // the offset field from the layout above; the size and reserved fields
                        // stay zero.
                        fileheader[0] = byte.Parse("42", System.Globalization.NumberStyles.AllowHexSpecifier);
                        fileheader[1] = byte.Parse("4D", System.Globalization.NumberStyles.AllowHexSpecifier);

                        fileheader[10] = byte.Parse("36", System.Globalization.NumberStyles.AllowHexSpecifier);
                        fileheader[11] = byte.Parse("4", System.Globalization.NumberStyles.AllowHexSpecifier);

                        byte[] b = new byte[PlaceableMetaSize];
                        b = br.ReadBytes(PlaceableMetaSize);
                        // The record data is placed right after the 14-byte header, which is why
                        // the array is PlaceableMetaSize + 14 long.
                        b.CopyTo(fileheader, 14);
                        var ms = new System.IO.MemoryStream(fileheader);
                        // The MemoryStream is left open, because GDI+ needs the source stream for
                        // the whole lifetime of a Bitmap created from it.
                        Bitmap oReturn = new Bitmap(ms);

                        fs.Close();
                        return oReturn;
                    }

                    // Type 6 fallback: the record is loaded with Image.FromStream and copied into
                    // a new Bitmap, so the memory stream can be disposed when the using block
                    // ends.
                    if (EnhMfound)
                    {
                        br.BaseStream.Seek(EnhMetaStart, SeekOrigin.Begin);
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            byte[] emf = br.ReadBytes(EnhMetaSize);
                            memoryStream.Write(emf, 0, emf.Length);
                            memoryStream.Position = 0;
                            Bitmap oDIBbmp = new Bitmap(Image.FromStream(memoryStream));

                            fs.Close();
                            return oDIBbmp;
                        }
                    }
                }

                // Reached when the sentinel does not match or neither record type was found; the
                // method then returns null.
                fs.Close();
            }
            catch
            { }

            return null;
        }


        #endregion

        /// <summary>
        /// Rescales the cached preview to the new size without touching the file.
        /// </summary>
        private void SCDWGPreview_Resize(object sender, EventArgs e)
        {
            RefreshPreview(false);
        }

        /// <summary>
        /// Recurses into nested controls, so every descendant present at call time forwards Click
        /// and DoubleClick; controls added later are not wired.
        /// </summary>
        private void WireAllControls(Control cont)
        {
            foreach (Control ctl in cont.Controls)
            {
                ctl.Click += new EventHandler(ctl_Click);
                ctl.DoubleClick += new EventHandler(ctl_DoubleClick);

                if (ctl.HasChildren)
                {
                    //recursive call
                    WireAllControls(ctl);
                }
            }
        }

        private void ctl_Click(object sender, EventArgs e)
        {
            // Raises the user control's own Click with empty arguments, whichever child was
            // clicked.
            this.InvokeOnClick(this, EventArgs.Empty);
        }

        private void ctl_DoubleClick(object sender, EventArgs e)
        {
            // Passes the child's event arguments on as this control's DoubleClick.
            this.OnDoubleClick(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxPreview
            // 
            this.pictureBoxPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxPreview.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxPreview.Name = "pictureBoxPreview";
            this.pictureBoxPreview.Size = new System.Drawing.Size(128, 128);
            this.pictureBoxPreview.TabIndex = 0;
            this.pictureBoxPreview.TabStop = false;
            // 
            // HPDWGPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBoxPreview);
            this.Name = "HPDWGPreview";
            this.Size = new System.Drawing.Size(128, 128);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
            this.ResumeLayout(false);
        }

        #region IComCallable

        /// <summary>
        /// Nested interface whose members match the public ShowBitmap overloads and InvertBitmap of
        /// the enclosing control.
        /// </summary>
        public interface IComCallable
        {
            void ShowBitmap(string dwgName);
            void ShowBitmap(string dwgName, bool Stretch);
            void InvertBitmap();
        }

        #endregion




    }
}
