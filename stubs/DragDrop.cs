// Replacement for the PELDEBEX client's drag-and-drop framework and drag items (not to be had):
// a registry per control of (dragged type, action) -> (names, effect handler, drop handler); a
// drag over or drop on the control, and a paste from the clipboard, call the registered handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel.DragItems;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.DragDrop
{
    [Flags]
    public enum DragDropAction
    {
        Copy = 1,
        Cut = 2,
        Paste = 4
    }

    public interface IDragItem
    {
        DragDropAction DragDropAction { get; }
        int Count { get; }
    }

    /// <summary>Items of a type being dragged or on the clipboard, with the actions they allow.</summary>
    public class DragItem<T> : IDragItem
    {
        public DragItem(IList<T> items, DragDropAction dragDropAction)
        {
            Items = items;
            DragDropAction = dragDropAction;
        }

        public IList<T> Items { get; }
        public DragDropAction DragDropAction { get; set; }
        public int Count => Items.Count;
    }
}

namespace PELDEBEX.Client.Framework.DragDrop
{
    public interface IDragParam
    {
        int Count { get; }
    }

    /// <summary>The tree node a drag is over or a paste goes to.</summary>
    public class TreeViewParam : IDragParam
    {
        public TreeViewParam(TreeNode node)
        {
            DestItem = node as IEntityItem;
        }

        public IEntityItem DestItem { get; }
        public int Count => DestItem == null ? 0 : 1;
    }

    public delegate DragDropEffects DropEffectHandler(object dragItem, IDragParam param);
    public delegate void DropHandler(object dropItem, IDragParam param);

    public static class Facade
    {
        private class Registration
        {
            public Type Type;
            public DragDropAction? Action;
            public string Name, PluralName;
            public DropEffectHandler Effect;
            public DropHandler Drop;
        }

        private static readonly Dictionary<Control, List<Registration>> Registry = new Dictionary<Control, List<Registration>>();
        private static IDataObject _clipboard;

        /// <summary>
        /// The client's copy or cut of items: they go on the client's clipboard (Mono's system clipboard
        /// does not carry objects).
        /// </summary>
        public static void SetClipBoardObject(object item) => _clipboard = new DataObject(item);

        public static void AddSupportedDrop(Control control, Type type, int priority, string name, string pluralName,
            DropEffectHandler effect, DropHandler drop) => Add(control, type, null, name, pluralName, effect, drop);

        public static void AddSupportedDrop(Control control, Type type, DragDropAction action, int priority, string name,
            string pluralName, DropEffectHandler effect, DropHandler drop) => Add(control, type, action, name, pluralName, effect, drop);

        private static void Add(Control control, Type type, DragDropAction? action, string name, string pluralName,
            DropEffectHandler effect, DropHandler drop)
        {
            if (!Registry.TryGetValue(control, out var list))
            {
                Registry[control] = list = new List<Registration>();
                control.AllowDrop = true;
                control.DragOver += (s, e) => e.Effect = DragEffect(control, e);
                control.DragDrop += (s, e) => OnDrop(control, e);
                control.Disposed += (s, e) => Registry.Remove(control);
            }
            list.Add(new Registration { Type = type, Action = action, Name = name, PluralName = pluralName, Effect = effect, Drop = drop });
        }

        /// <summary>The registered object in the data, with its registrations.</summary>
        private static object Find(Control control, IDataObject data, out List<Registration> registrations)
        {
            registrations = new List<Registration>();
            if (data == null || !Registry.TryGetValue(control, out var list))
                return null;
            foreach (var registration in list)
            {
                var item = data.GetData(registration.Type);
                if (item == null)
                    continue;
                registrations = list.Where(r => r.Type == registration.Type).ToList();
                return item;
            }
            return null;
        }

        private static Registration For(List<Registration> registrations, DragDropAction? action) =>
            registrations.FirstOrDefault(r => r.Action == action) ?? (action == null ? null : registrations.FirstOrDefault(r => r.Action == null));

        private static TreeViewParam ParamAt(Control control, DragEventArgs e) =>
            new TreeViewParam(((TreeView)control).GetNodeAt(control.PointToClient(new System.Drawing.Point(e.X, e.Y))));

        private static DragDropEffects DragEffect(Control control, DragEventArgs e)
        {
            var item = Find(control, e.Data, out var registrations);
            var registration = For(registrations, null) ?? registrations.FirstOrDefault();
            return item == null ? DragDropEffects.None : registration.Effect(item, ParamAt(control, e)) & e.AllowedEffect;
        }

        private static void OnDrop(Control control, DragEventArgs e)
        {
            var item = Find(control, e.Data, out var registrations);
            if (item == null)
                return;
            // The drop's effect picks the action: Move a Cut, Link a Paste, Copy a Copy, else the default.
            var action = e.Effect == DragDropEffects.Move ? DragDropAction.Cut : e.Effect == DragDropEffects.Link ? DragDropAction.Paste :
                e.Effect == DragDropEffects.Copy ? DragDropAction.Copy : (DragDropAction?)null;
            var registration = For(registrations, action) ?? registrations.First();
            registration.Drop(item, ParamAt(control, e));
        }

        public static object GetClipBoardObject(Control control, IDragParam param) => Find(control, _clipboard, out _);

        /// <summary>Names what a paste would drop here, or null where nothing can be.</summary>
        public static string GetPasteText(Control control, IDragParam param)
        {
            var item = Find(control, _clipboard, out var registrations);
            var registration = For(registrations, null) ?? registrations.FirstOrDefault();
            if (item == null || param.Count != 1 || registration.Effect(item, param) == DragDropEffects.None)
                return null;
            var count = (item as IDragItem)?.Count ?? 1;
            var name = count == 1 ? registration.Name : registration.PluralName;
            // Entities are registered with no names: they are named by their type.
            if (name == null && item is EntityDragItem entities)
                name = Library.ClientLibrary.Entity.GetEntityName(entities.EntityType, true, count != 1);
            return count + " " + name;
        }

        /// <summary>A drop with no action is a paste: the Paste registration, else the default one.</summary>
        public static void DoDropAction(Control control, IDragParam param) => DoDropAction(control, param, DragDropAction.Paste);

        public static void DoDropAction(Control control, IDragParam param, DragDropAction action)
        {
            var item = Find(control, _clipboard, out var registrations);
            var registration = For(registrations, action);
            if (item != null && registration != null && param.Count == 1)
                registration.Drop(item, param);
        }
    }
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.DragItems
{
    /// <summary>Entities dragged from a panel, with the parent they were listed under.</summary>
    public class EntityDragItem : IDragItem
    {
        public EntityDragItem(EntityType entityType, params IEntityItem[] entities)
        {
            EntityType = entityType;
            Entities = entities.ToList();
        }

        public EntityType EntityType { get; }
        public IList<IEntityItem> Entities { get; }
        public DragDropAction DragDropAction { get; set; } = DragDropAction.Copy;
        public int Count => Entities.Count;
        public EntityRelationType ParentRelation { get; set; }
        public IEntityItem SrcEntity { get; set; }
        public IEntityItem ParentEntityItem { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Windows.DragItems
{
    /// <summary>Attachments dragged out of Outlook.</summary>
    public class OutlookAttachmentDragItem
    {
    }

    /// <summary>Files dragged from the Windows shell.</summary>
    public class OleFileDragItem
    {
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    public class IdEventArgs : System.EventArgs
    {
        public IdEventArgs(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    public class PasteEventArgs<T> : System.EventArgs
    {
        public PasteEventArgs(DragItem<T> dragItem, ServerCluster.Object.Entity target)
        {
            DragItem = dragItem;
            Target = target;
        }

        public DragItem<T> DragItem { get; }
        public ServerCluster.Object.Entity Target { get; }
    }
}

namespace PELDEBEX.Client.Framework.Documents.DocumentDepot.EventArgs
{
    /// <summary>What to associate with an entity: the dropped data and the target.</summary>
    public class AssociateEventArgs : System.EventArgs
    {
        public AssociateEventArgs(object data, IEntityItem target, string caption, string folder, string description)
        {
            Data = data;
            Target = target;
            Caption = caption;
        }

        public object Data { get; }
        public IEntityItem Target { get; }
        public string Caption { get; }
    }
}

namespace PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs
{
    /// <summary>A new scan from the scan log.</summary>
    public class NewScanEventArgs : System.EventArgs
    {
    }
}
