// Replacement for the PELDEBEX client framework's tree view panel and the helpers it and its
// subclasses use (PELDEBEX.Client.Framework, PELDEBEX.Client.Utilities, entity relations and
// category sharing; not to be had).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using DevExpress.Utils;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.Client.Framework.Entity.TreeViewPanel;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Main.BusinessPanel
{
    /// <summary>
    /// A business panel with a tree of entities. The host loads it for a parent entity and reads
    /// what it offers; the subclass loads, ticks and acts through the overrides.
    /// </summary>
    public abstract class CtrlTreeViewPanel : UserControl, ISinglePanel
    {
        private readonly IMultiPanel _parent;
        private EntityRelationType _parentRelation;

        protected CtrlTreeViewPanel(IMultiPanel parent)
        {
            _parent = parent;
            Appearance = new AppearanceObject(this);
            CtrlTreeView = new EntityTreeControl { Dock = DockStyle.Fill, HideSelection = false };
            CtrlTreeView.DragData = e => _DragItem(CtrlTreeView, e);
            CtrlTreeView.AfterSelect += (s, e) =>
            {
                _SetButtons(true);
                RaiseSelectedEntitiesChanged();
            };
            Controls.Add(CtrlTreeView);
        }

        public AppearanceObject Appearance { get; }
        public EntityTreeControl CtrlTreeView { get; }
        public PanelMenus PanelMenus { get; private set; } = new PanelMenus();
        public bool IfVisible => Visible;

        public abstract EntityType PanelEntityType { get; }
        public abstract EntityType ChildPanelDefaultEntityType { get; }
        public abstract EntityRelationType ChildPanelDefaultRelationType { get; }

        /// <summary>The host's load call: binds the tree, sets the menus and ticks the checked items.</summary>
        public void LoadItems(IEntityItem parentEntity, EntityRelationType parentRelation)
        {
            _parentRelation = parentRelation;
            var tree = _LoadItems(parentEntity, parentRelation);
            PanelMenus = _GetPanelMenus(parentEntity, parentRelation, new IEntityItem[0]);
            var items = _CheckItems(parentEntity, out var ifCheck, out var ifEnabled);
            CtrlTreeView.ParentEntity = parentEntity;
            CtrlTreeView.Bind(tree, ifCheck, ifEnabled, items);
            _SetButtons(true);
        }

        /// <summary>The host's click on a toolbar item.</summary>
        public void ClickItem(object itemTag) => _ClickItem(itemTag);

        public IList<ItemType> GetPanelContentItems() =>
            _GetPanelContentItems(CtrlTreeView.ParentEntity, _parentRelation, CtrlTreeView.SelectedEntities);

        /// <summary>Selects the first of the items that the tree shows.</summary>
        public void SelectItems(IEntityItem[] items)
        {
            var node = items.Select(i => ItemNodes.Find(CtrlTreeView.Nodes, i.Id)).FirstOrDefault(n => n != null);
            if (node != null)
                CtrlTreeView.SelectedNode = node;
        }

        protected void RaiseSelectedEntitiesChanged() => _parent?.SelectedEntitiesChanged(this, CtrlTreeView.SelectedEntities);

        protected void RaiseItemStateChanged(object sender, Dictionary<ItemButtonType, bool> itemStates) =>
            _parent?.ItemStateChanged(sender, itemStates);

        public abstract IItemTree _LoadItems(IEntityItem parentEntity, EntityRelationType parentRelation);
        public abstract IEntityItem[] _CheckItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled);
        public abstract void _SetButtons(bool ifRaiseEvent);
        public abstract DataObject _DragItem(object sender, StartDragEventArgs e);
        protected abstract PanelMenus _GetPanelMenus(IEntityItem parentEntity, EntityRelationType parentRelation, IEntityItem[] selectedItems);
        protected abstract IDictionary<EntityType, IList<EntityRelationType>> _GetChildPanelRelations();
        protected abstract IList<ItemType> _GetPanelContentItems(IEntityItem parentEntity, EntityRelationType parentRelation, IEntityItem[] selectedItems);
        protected abstract void _RaiseItemStateChanged();
        protected abstract void _ClickItem(object itemTag);
    }
}

namespace PELDEBEX.Client.Utilities
{
    public enum WM
    {
        WM_PAINT = 0x000F
    }

    public static class Common
    {
        /// <summary>The node at a screen point, selected when ifSelect.</summary>
        public static TreeNode FindTreeNode(TreeView tree, int screenX, int screenY, bool ifSelect)
        {
            var node = tree.GetNodeAt(tree.PointToClient(new Point(screenX, screenY)));
            if (node != null && ifSelect)
                tree.SelectedNode = node;
            return node;
        }

        public static void CenterFormStartPosition(Form form, Form owner)
        {
            if (owner == null)
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                return;
            }
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(owner.Left + (owner.Width - form.Width) / 2, owner.Top + (owner.Height - form.Height) / 2);
        }
    }
}

namespace PELDEBEX.Client.Framework.Common
{
    /// <summary>Relinks entities through the cache.</summary>
    public static class EntityRelation
    {
        public static void MoveEntity(object sender, IList<IEntityItem> entities, IEntityItem from, IEntityItem to, EntityRelationType type)
        {
            foreach (var entity in entities)
            {
                if (from != null)
                    EntityRelationDB.DeleteRemove(sender, new EntityRelationItem(from.EntityType, from.Id, entity.EntityType, entity.Id, type));
                EntityRelationDB.Insert(sender, new EntityRelationItem(to.EntityType, to.Id, entity.EntityType, entity.Id, type));
            }
        }

        /// <summary>Files are projects: moved like any entity.</summary>
        public static void MoveProjectToEntity(object sender, IList<IEntityItem> files, IEntityItem from, IEntityItem to, EntityRelationType type) =>
            MoveEntity(sender, files, from, to, type);

        /// <summary>Accounts and contacts taken out of a file (project).</summary>
        public static void MoveEntityFromProject(object sender, IList<IEntityItem> entities, IEntityItem project, IEntityItem to, EntityRelationType type) =>
            MoveEntity(sender, entities, project, to, type);

        public static void InsertEntityLinks(object sender, IList<IEntityItem> entities, IEntityItem to)
        {
            foreach (var entity in entities)
                EntityRelationDB.Insert(sender, new EntityRelationItem(to.EntityType, to.Id, entity.EntityType, entity.Id, EntityRelationType.PrimaryLink));
        }

        /// <summary>Tells the clients that both sides of a new relation changed.</summary>
        public static void UpdateRelatedEntities(object sender, EntityRelationItem relation)
        {
            foreach (var entity in new[] { new ServerCluster.Object.Entity(relation.LeftType, relation.LeftId), new ServerCluster.Object.Entity(relation.RightType, relation.RightId) })
            {
                var item = CommonDB.GetEntityItem(entity);
                if (item != null)
                    EntityItemEvents.RaiseUpdateEntityItem(sender, item);
            }
        }
    }
}

namespace PELDEBEX.ServerCluster.Entity
{
    public static class CategorySharing
    {
        public static bool IsCategoryShared(Guid id) => ServerProvider.Server.Categories[id].SharedToUsers.Count != 0;

        /// <summary>A shared category can't be moved into another shared category.</summary>
        public static bool IsMoveAllowed(Guid id, Guid toId) => !(IsCategoryShared(id) && IsCategoryShared(toId));
    }
}
