// Stand-in for MODI's document and page classes: a document is a multi-page TIFF, and each page's
// recognized text travels in its ImageDescription tag, as an MDI file carries its OCR text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using BitMiracle.LibTiff.Classic;

namespace MODI
{
    public enum MiTHUMBNAIL_SIZE { miTHUMB_SIZE_LARGE }

    public enum MiFILE_FORMAT { miFILE_FORMAT_DEFAULTVALUE, miFILE_FORMAT_TIFF, miFILE_FORMAT_MDI }

    public enum MiCOMP_LEVEL { miCOMP_LEVEL_MEDIUM }

    public interface Document
    {
        List<IImage> Images { get; }
        void Create(string path);
        void Save();
        void SaveAs(string path, MiFILE_FORMAT format, MiCOMP_LEVEL compression);
        void Close(bool saveChanges);
        void PrintOut(int from, int to, int copies, string printerName, string printToFileName);
    }

    public interface IImage
    {
        Layout Layout { get; }
        void Rotate(int degrees);
        stdole.IPictureDisp get_Thumbnail(MiTHUMBNAIL_SIZE size);
    }

    public class Layout
    {
        public string Text;
    }

    internal class Picture : stdole.IPictureDisp
    {
        public Picture(Bitmap bitmap)
        {
            Handle = bitmap.GetHbitmap();
        }

        public IntPtr Handle { get; }
        public IntPtr hPal { get { return IntPtr.Zero; } }
    }

    internal class ImageClass : IImage, IMiSelectableImage
    {
        internal Bitmap Bitmap;
        internal string Text;

        public Layout Layout
        {
            get { return new Layout { Text = Text ?? throw new InvalidOperationException("The page has not been recognized.") }; }
        }

        public void Rotate(int degrees)
        {
            Bitmap.RotateFlip((RotateFlipType)((degrees / 90 % 4 + 4) % 4));
        }

        public stdole.IPictureDisp get_Thumbnail(MiTHUMBNAIL_SIZE size)
        {
            float scale = 128f / Math.Max(Bitmap.Width, Bitmap.Height);
            using (var thumb = new Bitmap(Bitmap, (int)(Bitmap.Width * scale), (int)(Bitmap.Height * scale)))
            {
                return new Picture(thumb);
            }
        }

        public stdole.IPictureDisp ExportToPicture(int x, int y)
        {
            return new Picture(Bitmap);
        }
    }

    public class DocumentClass : Document
    {
        private string path;

        public List<IImage> Images { get; } = new List<IImage>();

        public void Create(string path)
        {
            using (var tiff = System.Drawing.Image.FromFile(path))
            {
                for (int i = 0; i < tiff.GetFrameCount(FrameDimension.Page); i++)
                {
                    tiff.SelectActiveFrame(FrameDimension.Page, i);
                    string text = null;
                    if (Array.IndexOf(tiff.PropertyIdList, 0x010E) >= 0)
                        text = System.Text.Encoding.UTF8.GetString(tiff.GetPropertyItem(0x010E).Value).TrimEnd('\0');
                    Images.Add(new ImageClass { Bitmap = new Bitmap(tiff), Text = text });
                }
            }
            this.path = path;
        }

        public void Save()
        {
            SaveAs(path, MiFILE_FORMAT.miFILE_FORMAT_DEFAULTVALUE, MiCOMP_LEVEL.miCOMP_LEVEL_MEDIUM);
        }

        /// <summary>
        /// Whatever the format and compression arguments say, this stub writes every page as an
        /// LZW-compressed 24-bit RGB TIFF, unlike MODI, which writes an MDI file for
        /// miFILE_FORMAT_MDI.
        /// </summary>
        public void SaveAs(string path, MiFILE_FORMAT format, MiCOMP_LEVEL compression)
        {
            using (var tiff = Tiff.Open(path, "w"))
            {
                foreach (ImageClass page in Images)
                {
                    var bitmap = page.Bitmap;
                    tiff.SetField(TiffTag.IMAGEWIDTH, bitmap.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, bitmap.Height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    if (page.Text != null)
                        tiff.SetField(TiffTag.IMAGEDESCRIPTION, page.Text);
                    var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    var row = new byte[bitmap.Width * 3];
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        for (int x = 0; x < row.Length; x += 3)
                        {
                            byte blue = row[x];
                            row[x] = row[x + 2];
                            row[x + 2] = blue;
                        }
                        tiff.WriteScanline(row, y);
                    }
                    bitmap.UnlockBits(data);
                    tiff.WriteDirectory();
                }
            }
        }

        /// <summary>
        /// This stub ignores saveChanges and never writes, whereas MODI saves the document first
        /// when saveChanges is true.
        /// </summary>
        public void Close(bool saveChanges)
        {
            foreach (ImageClass page in Images)
                page.Bitmap.Dispose();
            Images.Clear();
        }

        /// <summary>
        /// This stub ignores printToFileName and always sends the job to the printer, whereas MODI
        /// prints to that file when a name is given.
        /// </summary>
        public void PrintOut(int from, int to, int copies, string printerName, string printToFileName)
        {
            int page = from;
            var print = new System.Drawing.Printing.PrintDocument();
            print.PrinterSettings.PrinterName = printerName;
            print.PrinterSettings.Copies = (short)copies;
            print.PrintPage += (sender, e) =>
            {
                var bitmap = ((ImageClass)Images[page]).Bitmap;
                var bounds = e.MarginBounds;
                float scale = Math.Min((float)bounds.Width / bitmap.Width, (float)bounds.Height / bitmap.Height);
                e.Graphics.DrawImage(bitmap, bounds.X, bounds.Y, bitmap.Width * scale, bitmap.Height * scale);
                e.HasMorePages = ++page <= (to < 0 ? Images.Count - 1 : to);
            };
            print.Print();
        }
    }
}
