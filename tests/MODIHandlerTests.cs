/*
 * Exercises MODIHandler on a three-page sample TIFF: each test gets its own temporary folder
 * holding a copy of the sample and a handler opened on it, and Dispose deletes that folder. Long
 * jobs go through Run, which blocks in ShowDialog until the job closes its WaitForm, so the
 * assertions that follow see finished output. Tests run one at a time across the assembly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using AxMODI;
using mdiconv;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class MODIHandlerTests : IDisposable
    {
        private string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private AxMiDocView view = new AxMiDocView();
        private MODIHandler handler;

        public MODIHandlerTests()
        {
            Directory.CreateDirectory(dir);
            // SaveToDocAsync writes the open document back, so each test opens a copy.
            File.Copy("sample.tif", Path.Combine(dir, "sample.tif"));
            handler = new MODIHandler(view, Path.Combine(dir, "tmp"));
            Assert.True(handler.Open(Path.Combine(dir, "sample.tif")));
        }

        public void Dispose()
        {
            view.Dispose();
            Directory.Delete(dir, true);
        }

        private static void Run(Action<WaitForm> job)
        {
            var wait = new WaitForm();
            job(wait);
            wait.ShowDialog();
        }

        [Fact]
        public void OpenKeepsTheDocumentWhenTheFileIsNone()
        {
            // LastPage equals the page count, 3 here, not the index of the last page.
            Assert.Equal(3, handler.LastPage);
            var notes = Path.Combine(dir, "notes.txt");
            File.WriteAllText(notes, "not a document");

            // A readable file that is not a document makes Open return false, while the earlier
            // document, its name and its pages stay in place.
            Assert.False(handler.Open(notes));
            Assert.True(handler.IsOpen);
            Assert.Equal(Path.Combine(dir, "sample.tif"), handler.FileName);
            Assert.Equal(3, handler.Doc.Images.Count);
        }

        [Fact]
        public void MakeThumbsNamesEachPage()
        {
            // The keys count pages from 1, while page indexes count from 0.
            Assert.Equal(new[] { "Page 1", "Page 2", "Page 3" }, handler.MakeThumbs().Images.Keys.Cast<string>());
        }

        [Fact]
        public void RotatePageTurnsThePage()
        {
            Assert.True(handler.RotatePage(1, 90));
            // Index 3 is one past the last page, so the turn is refused.
            Assert.False(handler.RotatePage(3, 90));

            Run(wait => handler.SaveToImagesAsync(new[] { 0, 1 }, Path.Combine(dir, "page.png"), ImageFormat.Png, wait));
            // Exported names add a space and the 1-based page number in three digits to the chosen
            // name, so page 0 of page.png becomes page 001.png.
            using (var page = Image.FromFile(Path.Combine(dir, "page 001.png")))
            using (var turned = Image.FromFile(Path.Combine(dir, "page 002.png")))
            {
                // This relies on the first two sample pages having the same size, so a quarter
                // turn shows as swapped width and height.
                Assert.Equal(new Size(page.Height, page.Width), turned.Size);
            }
        }

        [Fact]
        public void SaveToImagesWritesTheChosenPages()
        {
            Run(wait => handler.SaveToImagesAsync(new[] { 0, 2 }, Path.Combine(dir, "page.png"), ImageFormat.Png, wait));

            Assert.True(File.Exists(Path.Combine(dir, "page 001.png")));
            Assert.True(File.Exists(Path.Combine(dir, "page 003.png")));
            Assert.False(File.Exists(Path.Combine(dir, "page 002.png")));
        }

        [Fact]
        public void SaveToPDFWritesAPageForEachChosenPage()
        {
            var pdf = Path.Combine(dir, "out.pdf");
            Run(wait => handler.SaveToPDFAsync(new[] { 0, 2 }, pdf, wait));

            Assert.Equal(2, PdfReader.Open(pdf, PdfDocumentOpenMode.InformationOnly).PageCount);
        }

        [Fact]
        public void SaveToTxtSkipsPagesWithoutText()
        {
            var txt = Path.Combine(dir, "out.txt");
            handler.SaveToTxt(new[] { 0, 1, 2 }, txt);

            // Page 2 has no recognized text, so the three chosen pages give only two lines.
            Assert.Equal(new[] { "Quarterly report of the mill", "Second page text" }, File.ReadAllLines(txt));
        }

        [Fact]
        public void SaveToDocKeepsTheChosenPagesWithTheirText()
        {
            var mdi = Path.Combine(dir, "out.mdi");
            Run(wait => handler.SaveToDocAsync(new[] { 1, 2 }, mdi, MODI.MiFILE_FORMAT.miFILE_FORMAT_MDI, wait));

            var saved = new MODI.DocumentClass();
            saved.Create(mdi);
            Assert.Equal(2, saved.Images.Count);
            // The saved file holds only pages 1 and 2, so its first page carries page 1's text.
            Assert.Equal("Second page text", saved.Images[0].Layout.Text);
        }

        [Fact]
        public void DoOCRClosesItsWaitForm()
        {
            Run(wait => handler.DoOCRAsync(wait));

            Assert.True(handler.IsOCRDone);
        }

        [Fact]
        public void SearchGoesOnFromTheLastMatch()
        {
            // Page 0 holds report only once, so a second search finds nothing further; the
            // backward search matches across two words and ignores case.
            Assert.NotNull(handler.Search("report", 0));
            Assert.Null(handler.Search("report", 0));
            Assert.Null(handler.Search("absent", 0));
            Assert.NotNull(handler.Search("REPORT of", 0, true));
        }

        [Fact]
        public void PrintPrintsTheChosenPages()
        {
            // This assumes a printer named PDF that writes each job as a file into the PDF folder
            // under HOME.
            var pdfDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pdfDir);
            var before = Directory.GetFiles(pdfDir);
            // FromPage and ToPage count from 1, so pages 2 to 3 should give a two-page file.
            var settings = new PrinterSettings { PrinterName = "PDF", PrintRange = PrintRange.SomePages, FromPage = 2, ToPage = 3 };

            handler.Print(settings, 0);

            // The printed file appears some time later, so the folder is polled once a second for
            // up to a minute for a file that was not there before, and one more second passes
            // before it is read so it can be finished.
            for (int i = 0; i < 60; i++)
            {
                Thread.Sleep(1000);
                var printed = Directory.GetFiles(pdfDir).Except(before).FirstOrDefault();
                if (printed != null)
                {
                    Thread.Sleep(1000);
                    Assert.Equal(2, PdfReader.Open(printed, PdfDocumentOpenMode.InformationOnly).PageCount);
                    return;
                }
            }
            Assert.Fail("Nothing was printed.");
        }

        [Fact]
        public void SettingPageNumRaisesCurPageNumChanged()
        {
            bool raised = false;
            view.CurPageNumChanged += (s, e) => raised = true;

            view.PageNum = 1;

            // The event must fire inside the setter, since it is checked right afterwards.
            Assert.True(raised);
        }
    }
}
