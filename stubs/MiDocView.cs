// Stand-in for MODI's viewer control: it shows the current page scaled to fit, with no renderer of
// its own, and calls one attached event sink on what it does.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MODI
{
    public interface _IMiDocViewEvents
    {
        void FitmodeChanged();
        void ScaleChanged();
        void SelectionChanged();
        void PageChanged();
        void PageCountChanged();
        void CurPageNumChanged();
        void VisibleRectChanged();
    }

    public interface IMiSelectableImage
    {
        stdole.IPictureDisp ExportToPicture(int x, int y);
    }

    public class MiDocView : Control
    {
        private Document document;
        private int pageNum;
        private IMiSelectableImage selection;
        private _IMiDocViewEvents sink;

        public MiDocView()
        {
            ResizeRedraw = true;
        }

        public Document Document
        {
            get { return document; }
            set
            {
                document = value;
                Invalidate();
                sink?.PageCountChanged();
            }
        }

        public int PageNum
        {
            get { return pageNum; }
            set
            {
                pageNum = value;
                Invalidate();
                sink?.CurPageNumChanged();
            }
        }

        public IMiSelectableImage ImageSelection
        {
            get { return selection; }
        }

        public void SelectAll(int page)
        {
            selection = (ImageClass)document.Images[page];
            sink?.SelectionChanged();
        }

        /// <summary>
        /// In this stub a second Advise replaces the first sink, whereas a COM connection point
        /// keeps every advised sink.
        /// </summary>
        public void Advise(_IMiDocViewEvents sink)
        {
            this.sink = sink;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (document == null || pageNum >= document.Images.Count)
                return;
            var bitmap = ((ImageClass)document.Images[pageNum]).Bitmap;
            float scale = Math.Min((float)Width / bitmap.Width, (float)Height / bitmap.Height);
            e.Graphics.DrawImage(bitmap, (Width - bitmap.Width * scale) / 2, (Height - bitmap.Height * scale) / 2, bitmap.Width * scale, bitmap.Height * scale);
        }
    }
}
