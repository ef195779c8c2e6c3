// Stand-in for the DevExpress controls the panels use (DevExpress is not served by any registry):
// plain WinForms underneath. A bar manager's popup menu is a ContextMenuStrip on the control it
// is set for: opening it raises BeforePopup and, unless cancelled, shows the items whose
// Visibility is Always, in link order; a click raises the item's ItemClick.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button
    {
    }
}

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        private readonly Control _owner;

        public AppearanceObject(Control owner)
        {
            _owner = owner;
        }

        public Font Font
        {
            set => _owner.Font = value;
        }

        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }
}

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility
    {
        Always,
        Never
    }

    public enum BarLinkUserDefines
    {
        PaintStyle
    }

    public enum BarItemPaintStyle
    {
        CaptionGlyph
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        /// <summary>
        /// The real DevExpress ItemClickEventArgs also exposes the link that was clicked; this stub
        /// drops the link and button arguments and keeps only Item.
        /// </summary>
        public ItemClickEventArgs(BarItem item, object link, MouseButtons button)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }
        public BarItemVisibility Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public int ImageIndex { get; set; } = -1;
        public object Tag { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public Guid CategoryGuid { get; set; }
        public event ItemClickEventHandler ItemClick;

        public void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, MouseButtons.Left));
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarDockControl : Control
    {
    }

    public class BarManagerCategory
    {
        /// <summary>
        /// Name and guid are ignored here, whereas DevExpress's BarManagerCategory keeps them as
        /// its Name and Guid.
        /// </summary>
        public BarManagerCategory(string name, Guid guid)
        {
        }
    }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container)
        {
            container.Add(this);
        }

        public ImageList Images { get; set; }
        public List<BarManagerCategory> Categories { get; } = new List<BarManagerCategory>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public Control Form { get; set; }
        public List<BarItem> Items { get; } = new List<BarItem>();
        public int MaxItemId { get; set; }

        /// <summary>
        /// Does nothing in this stub, while DevExpress's BarManager.BeginUpdate holds back visual
        /// updates until EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            control.ContextMenuStrip = menu.Strip;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false)
        {
        }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, string keyTip, bool beginGroup, bool mostRecentlyUsed,
            bool visible, int width, Image glyph, BarItemPaintStyle paintStyle) : this(item, beginGroup)
        {
        }

        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu(IContainer container)
        {
            container.Add(this);
            Strip.Opening += Strip_Opening;
        }

        internal ContextMenuStrip Strip { get; } = new ContextMenuStrip();
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public event CancelEventHandler BeforePopup;

        private void Strip_Opening(object sender, CancelEventArgs e)
        {
            BeforePopup?.Invoke(this, e);
            Strip.Items.Clear();
            foreach (var link in LinksPersistInfo.Where(l => l.Item.Visibility == BarItemVisibility.Always))
            {
                if (link.BeginGroup && Strip.Items.Count > 0)
                    Strip.Items.Add(new ToolStripSeparator());
                var item = link.Item;
                var menuItem = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled };
                if (Manager?.Images != null && item.ImageIndex >= 0)
                    menuItem.Image = Manager.Images.Images[item.ImageIndex];
                menuItem.Click += (s, a) => item.PerformClick();
                Strip.Items.Add(menuItem);
            }
            e.Cancel |= Strip.Items.Count == 0;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
