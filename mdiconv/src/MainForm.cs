/*
 * A Windows Forms window that connects an ActiveX document viewer, a thumbnail list and a menu to
 * a MODIHandler, which holds the open document. Each menu command reads the viewer's current page
 * or the selected thumbnails, calls the handler, and then refreshes the view or the thumbnails.
 * Long jobs go through Run, which gives a WaitForm to the job and then shows it modally until the
 * job closes it. Thumbnail item indexes and the viewer's PageNum both count pages from zero, so a
 * selected item maps straight to a page.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AxMODI;

namespace mdiconv
{
    public class MainForm : Form
    {
        private AxMiDocView view = new AxMiDocView();
        private ListView thumbs = new ListView();
        private ToolStripTextBox findBox = new ToolStripTextBox();
        private MODIHandler handler;

        public MainForm()
        {
            this.Text = "mdiconv";
            this.ClientSize = new System.Drawing.Size(900, 700);
            handler = new MODIHandler(view, Path.Combine(Path.GetTempPath(), "mdiconv"));

            view.Dock = DockStyle.Fill;
            thumbs.Dock = DockStyle.Left;
            thumbs.Width = 140;
            // This keeps the selection visible while the viewer has focus, which matters because
            // Save as exports only the selected pages when any are selected.
            thumbs.HideSelection = false;
            // Only a newly selected item moves the viewer, so deselecting leaves the page where it
            // was.
            thumbs.ItemSelectionChanged += (s, e) => { if (e.IsSelected) view.PageNum = e.ItemIndex; };

            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, OpenClick);
            file.DropDownItems.Add("&Save as...", null, SaveClick);
            file.DropDownItems.Add("&Print...", null, PrintClick);
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            var page = new ToolStripMenuItem("&Page");
            // Left is passed as 270, three of the quarter turns that 90 makes.
            page.DropDownItems.Add("Rotate &left", null, (s, e) => Rotate(270));
            page.DropDownItems.Add("Rotate &right", null, (s, e) => Rotate(90));
            page.DropDownItems.Add("Recognize &text", null, (s, e) => Run(wait => handler.DoOCRAsync(wait)));
            var menu = new MenuStrip();
            findBox.TextBox.MinimumSize = new System.Drawing.Size(150, 0);
            menu.Items.AddRange(new ToolStripItem[] { file, page, findBox });
            menu.Items.Add("Find &next", null, (s, e) => Find(false));
            menu.Items.Add("Find pre&vious", null, (s, e) => Find(true));

            // Docking runs in reverse order of adding, so the menu docks first along the top, the
            // list then takes the left, and the viewer, added first, fills what remains.
            this.Controls.Add(view);
            this.Controls.Add(thumbs);
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;
        }

        private void OpenClick(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "MODI documents (*.mdi, *.tif, *.tiff)|*.mdi;*.tif;*.tiff" };
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            // A failed open leaves the previous document loaded, as the tests check, so the viewer
            // is not touched.
            if (!handler.Open(dialog.FileName))
            {
                MessageBox.Show(this, "Can't open " + dialog.FileName + ".");
                return;
            }

            view.Document = handler.Doc;
            view.PageNum = 0;
            ShowThumbs();
        }

        private void ShowThumbs()
        {
            // The items are rebuilt from the image list keys in page order, with each key serving
            // as name, text and image key, so item i stands for page i; clearing also drops any
            // selection.
            thumbs.Items.Clear();
            thumbs.LargeImageList = handler.MakeThumbs();
            foreach (string key in thumbs.LargeImageList.Images.Keys)
                thumbs.Items.Add(key, key, key);
        }

        private void SaveClick(object sender, EventArgs e)
        {
            if (!handler.IsOpen)
                return;

            var dialog = new SaveFileDialog
            {
                Filter = "PDF (*.pdf)|*.pdf|Text (*.txt)|*.txt|MODI document (*.mdi)|*.mdi|TIFF (*.tif)|*.tif|"
                    + "PNG images (*.png)|*.png|JPEG images (*.jpg)|*.jpg|BMP images (*.bmp)|*.bmp"
            };
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            // With no thumbnail selected, every page is exported, and LastPage is used as the page
            // count, so a 3-page document gives pages 0, 1 and 2.
            var pages = thumbs.SelectedIndices.Count > 0
                ? thumbs.SelectedIndices.Cast<int>().ToList()
                : Enumerable.Range(0, handler.LastPage).ToList();
            var imageFormats = new[] { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Bmp };

            // FilterIndex is 1-based and follows the order of the Filter pairs above; JPEG, for
            // example, is 6 and picks imageFormats[1].
            switch (dialog.FilterIndex)
            {
                case 1:
                    Run(wait => handler.SaveToPDFAsync(pages, dialog.FileName, wait));
                    break;
                case 2:
                    handler.SaveToTxt(pages, dialog.FileName);
                    break;
                case 3:
                    Run(wait => handler.SaveToDocAsync(pages, dialog.FileName, MODI.MiFILE_FORMAT.miFILE_FORMAT_MDI, wait));
                    break;
                case 4:
                    Run(wait => handler.SaveToDocAsync(pages, dialog.FileName, MODI.MiFILE_FORMAT.miFILE_FORMAT_TIFF, wait));
                    break;
                default:
                    Run(wait => handler.SaveToImagesAsync(pages, dialog.FileName, imageFormats[dialog.FilterIndex - 5], wait));
                    break;
            }
        }

        private void PrintClick(object sender, EventArgs e)
        {
            if (!handler.IsOpen)
                return;

            var dialog = new PrintDialog { AllowSomePages = true, AllowCurrentPage = true };
            // The dialog counts pages from 1, unlike PageNum, so a 3-page document offers 1 to 3
            // and preselects all of them.
            dialog.PrinterSettings.MinimumPage = 1;
            dialog.PrinterSettings.MaximumPage = handler.LastPage;
            dialog.PrinterSettings.FromPage = 1;
            dialog.PrinterSettings.ToPage = handler.LastPage;
            if (dialog.ShowDialog(this) == DialogResult.OK)
                handler.Print(dialog.PrinterSettings, view.PageNum);
        }

        private void Rotate(int deg)
        {
            // Nothing is redrawn when the handler refuses the turn, as it does for a page index
            // past the last page.
            if (handler.RotatePage(view.PageNum, deg))
            {
                ShowThumbs();
                view.Invalidate(true);
            }
        }

        private void Find(bool back)
        {
            if (!handler.IsOpen)
                return;

            // A null result means no match, and per the tests each repeated search goes on from
            // the previous match.
            bool found = handler.Search(findBox.Text, view.PageNum, back) != null;
            MessageBox.Show(this, found ? "Found \"" + findBox.Text + "\"." : "\"" + findBox.Text + "\" was not found.");
        }

        private void Run(Action<WaitForm> job)
        {
            if (!handler.IsOpen)
                return;

            // ShowDialog returns only when the form closes, and the form has no control box, so
            // each job must start its work and close the form itself, for instance through
            // CloseSafe.
            var wait = new WaitForm();
            job(wait);
            wait.ShowDialog(this);
        }
    }
}
