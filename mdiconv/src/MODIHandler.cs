/*
 * Wraps a MODI document loaded from a file so a form can open it, rotate pages, build thumbnails,
 * search its recognised text, print it and export chosen pages to numbered image files, a PDF,
 * plain text or another MODI file format. Open swaps in the new document and resets the search
 * state, and most other public methods return early when no document is open. The image and PDF
 * exports bind the shared AxMiDocView to the document and start a thread. That thread selects each
 * page in the viewer and asks the WaitForm's thread, through Invoke, to export it as a picture.
 * The worker reports progress through WaitForm and closes it when it finishes or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AxMODI;
using System.IO;
using System.Drawing.Imaging;

namespace mdiconv
{
    public class MODIHandler
    {
        private MODI.Document doc;
        /// <summary>
        /// Viewer shared by the image and PDF exports; they set its Document and read each page
        /// back through its ImageSelection.
        /// </summary>
        private AxMiDocView converter;
        /// <summary>
        /// Folder for the scratch file SaveToDoc writes after its export; it is created on demand.
        /// </summary>
        private string tmpDir;
        /// <summary>
        /// Direction of the last Initialize call on finder; a change of direction makes Search
        /// restart the finder.
        /// </summary>
        private bool lastBack;
        private bool isOpen;
        private bool isOCRDone;
        private string fileName;
        /// <summary>
        /// Page count captured in Open; nothing else here updates it.
        /// </summary>
        private int lastPage;

        public bool IsOpen { get { return isOpen; } }
        public bool IsOCRDone { get { return isOCRDone; } }
        public MODI.Document Doc { get { return doc; } }
        public string FileName { get { return fileName; } }
        public int LastPage { get { return lastPage; } }

        /// <summary>
        /// Keeps its position between Search calls, so repeating the same text and direction moves
        /// on to the next hit.
        /// </summary>
        private MODI.MiDocSearch finder = new MODI.MiDocSearchClass();
        private string lastSearch = "";

        /// <summary>
        /// docView may be null; the image and PDF exports then return without doing anything.
        /// </summary>
        public MODIHandler(AxMiDocView docView, string tmp)
        {
            this.converter = docView;
            this.tmpDir = tmp;
        }

        /// <summary>
        /// Loads file into a fresh MODI document and replaces the current one only when that load
        /// succeeds and yields at least one page; otherwise the current document stays open and
        /// false is returned.
        /// </summary>
        public bool Open(string file)
        {
            MODI.Document newDoc = new MODI.DocumentClass();
            try
            {
                newDoc.Create(file);
            }
            catch
            {
                return false;
            }

            if (newDoc.Images.Count > 0)
            {
                if (isOpen)
                {
                    // The previous document is closed without saving before its reference is
                    // overwritten.
                    doc.Close(false);
                }

                this.doc = newDoc;
                this.fileName = file;

                this.isOpen = true;
                // A successful open marks OCR as done, which Search and SaveToTxt require.
                this.isOCRDone = true;

                this.lastSearch = "";
                this.lastBack = false;
                this.lastPage = doc.Images.Count;
                return true;
            }

            // A file with no pages is closed again before returning false.
            newDoc.Close(false);
            return false;
        }

        /// <summary>
        /// page is zero-based, and an index at or past the page count returns false. The rotation
        /// changes the in-memory image; SaveToDocAsync saves it to the file before exporting.
        /// </summary>
        public bool RotatePage(int page, int deg)
        {
            if (!isOpen) return false;

            if (page >= doc.Images.Count)
                return false;

            doc.Images[page].Rotate(deg);

            return true;
        }

        /// <summary>
        /// Returns 80x106 thumbnails keyed "Page 1", "Page 2" and so on in page order; with no open
        /// document or no pages the list is empty.
        /// </summary>
        public System.Windows.Forms.ImageList MakeThumbs()
        {
            int id = 1;
            var imgs = new System.Windows.Forms.ImageList();
            imgs.ImageSize = new System.Drawing.Size(80, 106);

            if (!isOpen) return imgs;

            if (doc.Images.Count < 1)
                return imgs;

            foreach (MODI.IImage img in doc.Images)
            {
                string name = "Page " + id.ToString();
                ++id;
                var pict = img.get_Thumbnail(MODI.MiTHUMBNAIL_SIZE.miTHUMB_SIZE_LARGE);
                // The MODI thumbnail is turned into a GDI+ bitmap from its bitmap and palette
                // handles.
                var thumb = System.Drawing.Image.FromHbitmap((IntPtr)pict.Handle, (IntPtr)pict.hPal);
                imgs.Images.Add(name, thumb);
            }

            return imgs;
        }

        /// <summary>
        /// Runs on the worker thread and writes each listed page as its own file, named from
        /// outFileName with the one-based page number padded to three digits: page index 4 of
        /// C:\out\scan.png becomes C:\out\scan 005.png.
        /// </summary>
        private static void SaveToImages(AxMiDocView docView, IList<int> pages, string outFileName, ImageFormat format, WaitForm wait)
        {
            try
            {
                wait.Status = "Converting images...";

                foreach (var p in pages)
                {
                    var curName = Path.GetFileNameWithoutExtension(outFileName) + " " + (p + 1).ToString("D3") + Path.GetExtension(outFileName);
                    wait.Status = "Saving " + curName + "...";

                    var curFile = Path.Combine(Path.GetDirectoryName(outFileName), curName);

                    docView.SelectAll(p);

                    stdole.IPictureDisp pic = null;

                    // ExportToPicture reads the selection SelectAll just made, so these two calls
                    // must stay in this order; only the export is run through the form's thread.
                    wait.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            pic = docView.ImageSelection.ExportToPicture(1, 0);
                        }));

                    // A page whose export yields no picture produces no file.
                    if (pic != null)
                    {
                        var img = System.Drawing.Image.FromHbitmap((IntPtr)pic.Handle, (IntPtr)pic.hPal);
                        img.Save(curFile, format);
                        img.Dispose();
                    }
                }

                wait.CloseSafe();
            }
            catch
            {
                // Any exception ends the loop, so files already written stay and later pages are
                // not produced.
                wait.MessageSafe("Conversion failed.");
                wait.CloseSafe();
            }
        }

        /// <summary>
        /// Binds the viewer to the current document before the thread starts, then returns at once
        /// while the worker runs.
        /// </summary>
        public void SaveToImagesAsync(IList<int> pages, string outFileName, ImageFormat format, WaitForm wait)
        {
            if (!isOpen) return;

            if (converter == null)
                return;

            converter.Document = doc;

            var thread = new System.Threading.Thread(
                () =>
                {
                    SaveToImages(converter, pages, outFileName, format, wait);
                });
            thread.Start();
        }

        /// <summary>
        /// Creates its own WaitForm and passes it to the worker; this method does not show it.
        /// </summary>
        public void SaveToImagesAsync(IList<int> pages, string outFileName, ImageFormat format)
        {
            var wait = new WaitForm();

            SaveToImagesAsync(pages, outFileName, format, wait);
        }

        /// <summary>
        /// Writes the recognised text of each listed page in the order given. A page whose text
        /// cannot be read is skipped silently, and an existing outFile is overwritten.
        /// </summary>
        public void SaveToTxt(IList<int> pages, string outFile)
        {
            if (!isOpen) return;

            if (!isOCRDone) return;

            using (var file = new StreamWriter(outFile))
            {
                foreach (var p in pages)
                {
                    try
                    {
                        file.WriteLine(doc.Images[p].Layout.Text);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Adds one PDF page per exported picture, sized to the picture in points, with the picture
        /// drawn at the origin. The file is saved only after the loop, so an exception midway
        /// writes no PDF. closeForm lets a caller keep the form open.
        /// </summary>
        private static void SaveToPDF(AxMiDocView docView, IList<int> pages, string outFileName, WaitForm wait, bool closeForm = true)
        {
            try
            {
                var pdocument = new PdfSharp.Pdf.PdfDocument();
                wait.Status = "Converting document...";

                foreach (var p in pages)
                {
                    wait.Status = "Saving " + Path.GetFileName(outFileName) + " page " + (p + 1).ToString() + "...";
                    docView.SelectAll(p);

                    stdole.IPictureDisp pic = null;
                    wait.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        pic = docView.ImageSelection.ExportToPicture(1, 0);
                    }));

                    if (pic != null)
                    {
                        var ppage = pdocument.AddPage();

                        var img = System.Drawing.Image.FromHbitmap((IntPtr)pic.Handle, (IntPtr)pic.hPal);
                        // The bitmap is re-encoded as PNG in memory because XImage is loaded from
                        // a stream.
                        var png = new MemoryStream();
                        img.Save(png, ImageFormat.Png);
                        img.Dispose();
                        var ximg = PdfSharp.Drawing.XImage.FromStream(png);
                        ppage.Width = ximg.PointWidth;
                        ppage.Height = ximg.PointHeight;
                        var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(ppage);

                        gfx.DrawImage(ximg, 0, 0);
                        ximg.Dispose();
                    }
                }

                pdocument.Save(outFileName);

                if (closeForm)
                    wait.CloseSafe();
            }
            catch
            {
                wait.MessageSafe("Conversion failed.");

                if (closeForm)
                    wait.CloseSafe();
            }
        }

        /// <summary>
        /// Same sequence as the image export: bind the viewer, then run the export on a new thread.
        /// </summary>
        public void SaveToPDFAsync(IList<int> pages, string outFileName, WaitForm wait)
        {
            if (!isOpen) return;

            if (converter == null)
                return;

            converter.Document = doc;

            var thread = new System.Threading.Thread(
                () =>
                {
                    SaveToPDF(converter, pages, outFileName, wait);
                });
            thread.Start();
        }
        public void SaveToPDFAsync(IList<int> pages, string outFileName)
        {
            var wait = new WaitForm();
            SaveToPDFAsync(pages, outFileName, wait);
        }


        /// <summary>
        /// Reopens the MODI file from disk in a second document, keeps only the listed pages and
        /// saves them as outFile in the requested format.
        /// </summary>
        private static void SaveToDoc(IList<int> pages, string modiFile, string outFile, MODI.MiFILE_FORMAT format,
            WaitForm wait, string tmpDir, bool closeForm = true)
        {
            MODI.Document newDoc = null;

            try
            {
                wait.Status = "Saving to " + Path.GetFileName(outFile) + "...";
                newDoc = new MODI.DocumentClass();
                newDoc.Create(modiFile);
                // Pages are removed from the highest index down so the remaining indexes do not
                // shift; with 3 pages and pages {1}, index 2 and then index 0 are removed.
                for (int i = newDoc.Images.Count - 1; i >= 0; i--)
                {
                    if (!pages.Contains(i))
                        newDoc.Images.Remove(newDoc.Images[i]);
                }

                newDoc.SaveAs(outFile, format, MODI.MiCOMP_LEVEL.miCOMP_LEVEL_MEDIUM);
            }
            catch
            {
                // After a failure the second block below still runs.
                wait.MessageSafe("Failed to save " + Path.GetFileName(outFile));
                if (closeForm) wait.CloseSafe();                
            }


            // The second document is then cut to one page, saved under a random name in tmpDir and
            // closed; any exception here is discarded.
            try
            {
                while (newDoc.Images.Count > 1)
                {
                    newDoc.Images.Remove(newDoc.Images[0]);
                }

                if (!Directory.Exists(tmpDir))
                    Directory.CreateDirectory(tmpDir);
                newDoc.SaveAs(Path.Combine(tmpDir, Path.GetRandomFileName()), MODI.MiFILE_FORMAT.miFILE_FORMAT_DEFAULTVALUE, MODI.MiCOMP_LEVEL.miCOMP_LEVEL_MEDIUM);
                newDoc.Close(false);
                if (closeForm) wait.CloseSafe();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves pending changes such as rotations to the open file first, because SaveToDoc reads
        /// the file from disk rather than the in-memory document.
        /// </summary>
        public void SaveToDocAsync(IList<int> pages, string outFile, MODI.MiFILE_FORMAT format, WaitForm wait)
        {
            if (!isOpen) return;

            doc.Save();

            var thread = new System.Threading.Thread(
                () =>
                {
                    SaveToDoc(pages, fileName, outFile, format, wait, tmpDir);
                });
            thread.Start();
        }

        public void SaveToDocAsync(IList<int> pages, string outFile, MODI.MiFILE_FORMAT format)
        {
            var wait = new WaitForm();
            SaveToDocAsync(pages, outFile, format, wait);
        }

        /// <summary>
        /// Sets the handler's OCR flag and closes the form; no recognition call is made here.
        /// </summary>
        private static void DoOCR(MODIHandler hand, WaitForm wait)
        {
            hand.isOCRDone = true;
            wait.CloseSafe();
        }


        public void DoOCRAsync(WaitForm wait)
        {
            if (!isOpen) return;

            var thread = new System.Threading.Thread(
                () =>
                {
                    DoOCR(this, wait);
                });
            thread.Start();
        }

        /// <summary>
        /// Returns the next match or null: with no open document, before OCR is marked done, or
        /// when the search throws. While the text and direction stay the same the finder continues
        /// from its last hit and page is not used.
        /// </summary>
        public MODI.IMiSelectableItem Search(string find, int page, bool back = false)
        {
            if (!isOpen) return null;
            if (!isOCRDone) return null;

            MODI.IMiSelectableItem si = null;

            int wordNo = -1;

            try
            {
                if (lastSearch == "" || lastSearch != find || lastBack != back)
                {
                    lastBack = back;
                    lastSearch = find;
                    // A backward search starts from word 0 and a forward one from -1.
                    if (back) wordNo = 0;
                    finder.Initialize(doc, find, page, wordNo, true, back, true, true, true, true);
                }

                finder.Search(null, ref si);
            }
            catch
            {
                return null;
            }
            return si;
        }

        /// <summary>
        /// Turns the dialog's range into zero-based start and end pages: all pages sends 0 to -1,
        /// the current page sends page to page, and a range from 2 to 5 becomes 1 to 4. Any other
        /// range keeps 0 and 0.
        /// </summary>
        public void Print(System.Drawing.Printing.PrinterSettings ps, int page)
        {
            int s = 0;
            int e = 0;
            int c = ps.Copies;

            switch (ps.PrintRange)
            {
                case System.Drawing.Printing.PrintRange.AllPages:
                    s = 0;
                    e = -1;
                    break;
                case System.Drawing.Printing.PrintRange.CurrentPage:
                    s = page;
                    e = page;
                    break;
                case System.Drawing.Printing.PrintRange.SomePages:
                    s = ps.FromPage - 1;
                    e = ps.ToPage - 1;
                    break;
                default:
                    break;
            }

            try
            {
                // Exceptions from PrintOut are caught and discarded, so the caller gets no failure
                // signal.
                doc.PrintOut(s, e, c, ps.PrinterName, "");
            }
            catch
            { }
        }

    }
}
