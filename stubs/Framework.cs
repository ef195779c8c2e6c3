// Replacement for the PELDEBEX client framework's panels, modules, logger and message box
// (PELDEBEX.Client.Framework, PELDEBEX.Library, PELDEBEX.Utils; not to be had).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Entity.TreeViewPanel
{
    /// <summary>
    /// The tree of a panel: binds an item tree, keeps which items were ticked when loaded or
    /// selected, and what the user ticked or unticked since.
    /// </summary>
    public class EntityTreeControl : TreeControl
    {
        private readonly List<IEntityItem> _checked = new List<IEntityItem>();
        private readonly List<IEntityItem> _added = new List<IEntityItem>();
        private readonly List<IEntityItem> _removed = new List<IEntityItem>();
        private bool _binding;
        private bool _checkEnabled = true;

        public IItemTree BindItemTree { get; private set; }
        public IEntityItem ParentEntity { get; internal set; }
        public bool IfChecking { get; set; }
        public Color SelectedNoFocusBackColor { get; set; }
        public Color CheckedBackColor { get; set; } = SystemColors.Highlight;
        public List<TreeNode> SelectedNodes => SelectedNode == null ? new List<TreeNode>() : new List<TreeNode> { SelectedNode };
        public IEntityItem[] SelectedEntities => SelectedNodes.Cast<IEntityItem>().ToArray();
        public event EntitiesEventHandler OpenEntities;
        public event EntitiesEventHandler DeleteEntities;
        public IEntityItem[] CheckedItems => _checked.ToArray();
        public IEntityItem[] AddedCheckedItems => _added.ToArray();
        public IEntityItem[] RemovedCheckedItems => _removed.ToArray();

        internal void Bind(IItemTree tree, bool ifCheck, bool ifEnabled, IEntityItem[] checkedItems)
        {
            SelectedNode = null;
            Nodes.Clear();
            _checked.Clear();
            _added.Clear();
            _removed.Clear();
            BindItemTree = tree;
            CheckBoxes = ifCheck;
            _checkEnabled = ifEnabled;
            Nodes.Add(tree.Root);
            ExpandAll();
            Tick(checkedItems);
        }

        /// <summary>The item's node, or null.</summary>
        public TreeNode UpdateItem(IEntityItem item) => ItemNodes.Find(Nodes, item.Id);

        /// <summary>Adds the item's node under the parent's, in the tree's order; null where the parent isn't shown or the item is.</summary>
        public TreeNode AddItem(IEntityItem item, IEntityItem parent)
        {
            var parentNode = parent == null ? null : ItemNodes.Find(Nodes, parent.Id);
            if (parentNode == null || ItemNodes.Find(Nodes, item.Id) != null)
                return null;
            parentNode.Nodes.Add((Node)item);
            return BindItemTree.MoveItem(item, parent);
        }

        public bool RemoveItem(IEntityItem item)
        {
            var node = ItemNodes.Find(Nodes, item.Id);
            node?.Remove();
            return node != null;
        }

        /// <summary>Ticks or unticks the item's node as a user would, raising the check events.</summary>
        public void CheckItem(IEntityItem item, bool ifCheck)
        {
            var node = item == null ? null : ItemNodes.Find(Nodes, item.Id);
            if (node != null)
                node.Checked = ifCheck;
        }

        internal Func<StartDragEventArgs, DataObject> DragData;

        protected override void OnNodeDrag(StartDragEventArgs e)
        {
            e.Object = DragData?.Invoke(e) ?? e.Object;
        }

        protected override void OnDoubleClick(System.EventArgs e)
        {
            base.OnDoubleClick(e);
            if (SelectedNode != null)
                OpenEntities?.Invoke(this, Parent as ISinglePanel, new[] { ParentEntity }, (IEntityItem)SelectedNode, default, null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete && SelectedNode != null)
                DeleteEntities?.Invoke(this, Parent as ISinglePanel, new[] { ParentEntity }, (IEntityItem)SelectedNode, default, null);
        }

        /// <summary>Ticks the items' nodes as loaded state, raising no check event.</summary>
        internal void Tick(IEntityItem[] items)
        {
            _binding = true;
            try
            {
                foreach (var item in items.Where(i => i != null))
                {
                    var node = ItemNodes.Find(Nodes, item.Id);
                    if (node == null || _checked.Contains((IEntityItem)node))
                        continue;
                    node.Checked = true;
                    _checked.Add((IEntityItem)node);
                }
            }
            finally
            {
                _binding = false;
            }
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            if (_binding)
                return;
            if (!_checkEnabled)
            {
                e.Cancel = true;
                return;
            }
            base.OnBeforeCheck(e);
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            if (_binding)
                return;
            var item = (IEntityItem)e.Node;
            if (e.Node.Checked)
            {
                if (!_removed.Remove(item))
                    _added.Add(item);
            }
            else if (!_added.Remove(item))
                _removed.Add(item);
            base.OnAfterCheck(e);
        }
    }

    public delegate void EntitiesEventHandler(object sender, ISinglePanel panel, IList<IEntityItem> parentEntities,
        IEntityItem selectedEntity, ItemType itemType, Item item);

    /// <summary>A panel with a checkable tree of items that its subclass loads and ticks.</summary>
    public abstract class CtrlTreeListPanel : UserControl
    {
        protected CtrlTreeListPanel()
        {
            CtrlTreeList = new EntityTreeControl { Dock = DockStyle.Fill };
            Controls.Add(CtrlTreeList);
        }

        public EntityTreeControl CtrlTreeList { get; }

        protected abstract IItemTree _loadItems(IEntityItem rootEntity);

        protected abstract IEntityItem[] _checkItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled);

        public void LoadItems(IEntityItem rootEntity, IEntityItem parentEntity)
        {
            var tree = _loadItems(rootEntity);
            var items = _checkItems(parentEntity, out var ifCheck, out var ifEnabled);
            CtrlTreeList.Bind(tree, ifCheck, ifEnabled, items);
        }

        /// <summary>Ticks the items; they must be loaded before.</summary>
        public void SelectItems(IEntityItem[] items)
        {
            CtrlTreeList.Tick(items);
        }
    }
}

namespace PELDEBEX.Client.Framework
{
    /// <summary>The host of the panels: it hears their selection and item states.</summary>
    public interface IMultiPanel
    {
        void SelectedEntitiesChanged(ISinglePanel panel, IEntityItem[] selectedEntities);
        void ItemStateChanged(object sender, Dictionary<ItemButtonType, bool> itemStates);
    }

    public interface ISinglePanel
    {
    }

    public interface IMultiSelect
    {
    }

    /// <summary>An item of a list (a document, a note...) that an entity event may carry.</summary>
    public class Item
    {
    }

    public delegate EventArgs ActionHandler(string key, object sender, EventArgs args);

    /// <summary>A module's form: actions registered by key and performed by the client.</summary>
    public class BaseForm : Form
    {
        private readonly Dictionary<string, ActionHandler> _actions = new Dictionary<string, ActionHandler>();

        public virtual void RegisterHandlers()
        {
        }

        public void AddSupportedAction(string key, ActionHandler handler, bool ifDefault)
        {
            _actions[key] = handler;
        }

        public EventArgs PerformAction(string key, object sender, EventArgs args)
        {
            return _actions[key](key, sender, args);
        }

        public virtual DialogResult ShowUI(bool modal, IWin32Window owner, bool ifActivate)
        {
            if (modal)
                return ShowDialog(owner);
            Show(owner);
            if (ifActivate)
                Activate();
            return DialogResult.None;
        }
    }
}

namespace PELDEBEX.Client.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool AllowMultipleInstances { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Actions
{
    public static class ActionClientType
    {
        public const string ActionSelectIf = "SelectIf";
        public const string ActionSetIf = "SetIf";
    }
}

namespace PELDEBEX.Client.Framework.ModuleMetaData
{
    /// <summary>The modules of the client: each class with a [Module] attribute in the program's folder.</summary>
    public class ModuleInfoCollection
    {
        private static readonly ModuleInfoCollection Instance = new ModuleInfoCollection();
        private Dictionary<string, Type> _modules;

        public static ModuleInfoCollection InstanceOf() => Instance;

        public ModuleInfo this[string name]
        {
            get
            {
                if (_modules == null)
                {
                    _modules = new Dictionary<string, Type>();
                    foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    {
                        Type[] types;
                        try
                        {
                            types = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes();
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        foreach (var type in types)
                        {
                            var attribute = type.GetCustomAttribute<ModuleAttribute>();
                            if (attribute != null)
                                _modules[attribute.Name] = type;
                        }
                    }
                }
                _modules.TryGetValue(name, out var module);
                return new ModuleInfo(name, module);
            }
        }
    }

    public class ModuleInfo
    {
        private readonly string _name;
        private readonly Type _type;

        internal ModuleInfo(string name, Type type)
        {
            _name = name;
            _type = type;
        }

        public BaseForm CreateModule() => CreateModule(false);


        /// <summary>A new instance of the module; quiet gives null where it can't be created.</summary>
        public BaseForm CreateModule(bool quiet)
        {
            if (_type == null)
                return quiet ? null : throw new InvalidOperationException("No module " + _name);
            return (BaseForm)Activator.CreateInstance(_type);
        }
    }

    public static class Actions
    {
        /// <summary>Creates the module and performs the action on it.</summary>
        public static System.EventArgs PerformAction(string module, string action, object sender, System.EventArgs args)
        {
            return ModuleInfoCollection.InstanceOf()[module].CreateModule().PerformAction(action, sender, args);
        }
    }
}

namespace PELDEBEX.Client.Framework.Entity.EntityPanel.EventArgs
{
    public class EntityPanelArgs : System.EventArgs
    {
        public EntityPanelArgs(IList<ServerCluster.Object.Entity> entities, IEntityItem parentEntity)
        {
            Entities = entities;
        }

        public IList<ServerCluster.Object.Entity> Entities { get; }
    }
}

namespace PELDEBEX.Client.Framework.Entity.EntityPanel.Types
{
    public enum ItemType
    {
        Document,
        Email,
        Note,
        BulkEmail,
        BulkSMS
    }

    public enum ItemButtonType
    {
        Category,
        EditCategory,
        Remove,
        NewBulkEmail,
        NewBulkSMS,
        NewNote,
        NewContact,
        BulkEmailAnalytics,
        Account,
        Contact,
        File,
        NewEmail,
        NewSMS,
        NewAppointment,
        NewTask,
        NewPhoneCall
    }

    /// <summary>The menus a panel offers for its parent and selection.</summary>
    public class PanelMenus
    {
        public bool Add { get; set; }
        public bool NewNote { get; set; }
        public bool NewBulkEmail { get; set; }
        public bool NewBulkSMS { get; set; }
        public bool Edit { get; set; }
        public bool Delete { get; set; }
        public bool BulkEmailAnalytics { get; set; }
        public bool Paste { get; set; }
        public bool PasteSpecial { get; set; }
    }
}

namespace PELDEBEX.Utils.Common
{
    public static class AppLogger
    {
        private static readonly ILoggerFactory Factory = LoggerFactory.Create(builder => builder.AddConsole());

        public static ILogger CreateLogger(Type type) => Factory.CreateLogger(type);
    }
}

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>The client's message box. A test answers it as the user would through User.</summary>
    public static class PELDEBEXMessageBox
    {
        public static Func<string, string, MessageBoxButtons, DialogResult> User;

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return User != null ? User(text, caption, buttons) : MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }
    }
}

namespace PELDEBEX.Client.Icon
{
    /// <summary>The client's icons: blank placeholder images at the indexes the panels use.</summary>
    public static class ControlIconList
    {
        public const int Category = 0, Edit = 1, Remove = 2, BulkEmail = 3, SMS = 4, Note = 5, Contact = 6, Paste = 7, CopyLocal = 8;
        private static ImageList _imageList;

        public static ImageList ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new ImageList();
                    for (int i = 0; i <= CopyLocal; i++)
                        _imageList.Images.Add(new Bitmap(16, 16));
                }
                return _imageList;
            }
        }
    }
}

namespace PELDEBEX.ServerCluster.License
{
    public enum ClientFeatureType
    {
        Email,
        Note,
        BulkEmail,
        BulkEmailAnalytics
    }
}

namespace PELDEBEX.Client.Global
{
    using PELDEBEX.ServerCluster.License;

    public static class Global
    {
        public static Guid LoginUserId { get; set; }
        public static Form FrmMain { get; set; }
        public static bool ShowPortfolioMailingList { get; set; }

        /// <summary>The client's licence check: this stand-in licenses no feature.</summary>
        public static bool IsEnabled(ClientFeatureType feature) => false;
    }
}
