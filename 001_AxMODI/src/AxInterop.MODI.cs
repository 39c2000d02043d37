namespace AxMODI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    
    
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxMiDocViewEventMulticaster : MODI._IMiDocViewEvents
    {
        private AxMiDocView parent;
        
        /// <summary>
        /// Every callback forwards to this parent, so it must be non-null before the sink is
        /// connected to the viewer.
        /// </summary>
        public AxMiDocViewEventMulticaster(AxMiDocView parent)
        {
            this.parent = parent;
        }
        
        public virtual void FitmodeChanged()
        {
            // A fresh EventArgs is built per callback because the COM event carries no data;
            // handlers receive the wrapper control as sender.
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnFitmodeChanged(parent, e);
        }
        
        public virtual void ScaleChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnScaleChanged(parent, e);
        }
        
        public virtual void SelectionChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnSelectionChanged(parent, e);
        }
        
        public virtual void PageChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnPageChanged(parent, e);
        }
        
        public virtual void PageCountChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnPageCountChanged(parent, e);
        }
        
        public virtual void CurPageNumChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnCurPageNumChanged(parent, e);
        }
        
        public virtual void VisibleRectChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnVisibleRectChanged(parent, e);
        }
    }
}
