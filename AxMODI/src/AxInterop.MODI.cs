/*
 * Wraps a MODI document viewer in a Windows Forms control and re-raises its callbacks as .NET
 * events. The constructor creates the viewer, docks it inside the wrapper, and then passes a sink
 * object to the viewer's Advise. Each parameterless callback on the sink calls the wrapper's
 * internal Raise method of the same name, which invokes any subscribed handlers. The properties
 * and SelectAll pass straight through to the viewer, so it holds all document and page state.
 */
namespace AxMODI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    
    
    public class AxMiDocView : System.Windows.Forms.Control
    {
        /// <summary>
        /// The hosted viewer. It is assigned only in the constructor, and every property and method
        /// below reads or writes it directly.
        /// </summary>
        private MODI.MiDocView ocx;
        
        /// <summary>
        /// Held in a field so the wrapper keeps a reference to the sink it handed to the viewer.
        /// </summary>
        private AxMiDocViewEventMulticaster eventMulticaster;
        
        public AxMiDocView()
        {
            this.ocx = new MODI.MiDocView();
            // Fill docking makes the viewer take up, and resize with, the wrapper's whole client
            // area.
            this.ocx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(this.ocx);
            // The sink receives this wrapper as its parent before Advise hands it to the viewer,
            // so its forwarding calls always have a target.
            this.eventMulticaster = new AxMiDocViewEventMulticaster(this);
            this.ocx.Advise(this.eventMulticaster);
        }
        
        public virtual MODI.Document Document
        {
            get
            {
                return this.ocx.Document;
            }
            set
            {
                this.ocx.Document = value;
            }
        }
        
        /// <summary>
        /// The value is passed to the viewer unchanged, with no range check here.
        /// </summary>
        public virtual int PageNum
        {
            get
            {
                return this.ocx.PageNum;
            }
            set
            {
                this.ocx.PageNum = value;
            }
        }
        
        /// <summary>
        /// This property is read-only, so the selection can only be changed through SelectAll or
        /// the viewer itself.
        /// </summary>
        public virtual MODI.IMiSelectableImage ImageSelection
        {
            get
            {
                return this.ocx.ImageSelection;
            }
        }
        
        /// <summary>
        /// Each of these seven events is raised only by its matching Raise method, which the sink
        /// calls when the viewer fires the callback of the same name.
        /// </summary>
        public event System.EventHandler FitmodeChanged;
        
        public event System.EventHandler ScaleChanged;
        
        public event System.EventHandler SelectionChanged;
        
        public event System.EventHandler PageChanged;
        
        public event System.EventHandler PageCountChanged;
        
        public event System.EventHandler CurPageNumChanged;
        
        public event System.EventHandler VisibleRectChanged;
        
        /// <summary>
        /// The page index is passed to the viewer unchanged.
        /// </summary>
        public virtual void SelectAll(int page)
        {
            this.ocx.SelectAll(page);
        }
        
        /// <summary>
        /// The null check skips the call when nothing is subscribed, because invoking a null
        /// delegate would throw. The other six Raise methods repeat this pattern. They are internal
        /// so that code in this assembly, such as the sink, can fire events that outside callers
        /// can only subscribe to.
        /// </summary>
        internal void RaiseOnFitmodeChanged(object sender, System.EventArgs e)
        {
            if ((this.FitmodeChanged != null))
            {
                this.FitmodeChanged(sender, e);
            }
        }
        
        internal void RaiseOnScaleChanged(object sender, System.EventArgs e)
        {
            if ((this.ScaleChanged != null))
            {
                this.ScaleChanged(sender, e);
            }
        }
        
        internal void RaiseOnSelectionChanged(object sender, System.EventArgs e)
        {
            if ((this.SelectionChanged != null))
            {
                this.SelectionChanged(sender, e);
            }
        }
        
        internal void RaiseOnPageChanged(object sender, System.EventArgs e)
        {
            if ((this.PageChanged != null))
            {
                this.PageChanged(sender, e);
            }
        }
        
        internal void RaiseOnPageCountChanged(object sender, System.EventArgs e)
        {
            if ((this.PageCountChanged != null))
            {
                this.PageCountChanged(sender, e);
            }
        }
        
        internal void RaiseOnCurPageNumChanged(object sender, System.EventArgs e)
        {
            if ((this.CurPageNumChanged != null))
            {
                this.CurPageNumChanged(sender, e);
            }
        }
        
        internal void RaiseOnVisibleRectChanged(object sender, System.EventArgs e)
        {
            if ((this.VisibleRectChanged != null))
            {
                this.VisibleRectChanged(sender, e);
            }
        }
    }
    
    /// <summary>
    /// ClassInterfaceType.None exposes the sink to COM only through the interfaces it implements,
    /// here the viewer's event interface, and generates no class interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxMiDocViewEventMulticaster : MODI._IMiDocViewEvents
    {
        /// <summary>
        /// Set once by the constructor and dereferenced by all seven callbacks.
        /// </summary>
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
        
        /// <summary>
        /// Same pattern as FitmodeChanged: it builds empty args and forwards them to the matching
        /// Raise method, with the wrapper as sender.
        /// </summary>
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
        
        /// <summary>
        /// The last of the seven callbacks; each one maps one-to-one onto the wrapper event with
        /// the same name.
        /// </summary>
        public virtual void VisibleRectChanged()
        {
            System.EventArgs e = new System.EventArgs();
            parent.RaiseOnVisibleRectChanged(parent, e);
        }
    }
}
