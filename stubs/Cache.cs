// Replacement for the PELDEBEX client's cache (PELDEBEX.Client.Access, not to be had): reads the
// server behind ServerProvider, sends each change to it and raises the matching event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Icon;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using ObjectEntity = PELDEBEX.ServerCluster.Object.Entity;

namespace PELDEBEX.Client.Access.Proxy
{
    public static class ServerProvider
    {
        public static Server Server { get; set; }
    }
}

namespace PELDEBEX.Client.Access.Cache
{
    public delegate void UpdateEntityItemEventHandler(object sender, IEntityItem entity);
    public delegate void MoveEntityItemEventHandler(object sender, IEntityItem entity, IEntityItem newParentEntity);
    public delegate void AddEntityItemEventHandler(object sender, IEntityItem entity, IEntityItem parentEntity);
    public delegate void RemoveEntityItemEventHandler(object sender, IEntityItem entity, IEntityItem parentEntity);
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);

    public static class EntityItemEvents
    {
        public static event UpdateEntityItemEventHandler UpdateEntityItem;
        public static event MoveEntityItemEventHandler MoveEntityItem;
        public static event AddEntityItemEventHandler AddEntityItem;
        public static event RemoveEntityItemEventHandler RemoveEntityItem;

        internal static void RaiseUpdateEntityItem(object sender, IEntityItem entity) => UpdateEntityItem?.Invoke(sender, entity);
        internal static void RaiseMoveEntityItem(object sender, IEntityItem entity, IEntityItem newParent) => MoveEntityItem?.Invoke(sender, entity, newParent);
        internal static void RaiseAddEntityItem(object sender, IEntityItem entity, IEntityItem parent) => AddEntityItem?.Invoke(sender, entity, parent);
        internal static void RaiseRemoveEntityItem(object sender, IEntityItem entity, IEntityItem parent) => RemoveEntityItem?.Invoke(sender, entity, parent);
    }

    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(EntityRelationItem entityRelation)
        {
            EntityRelation = entityRelation;
        }

        public EntityRelationItem EntityRelation { get; }
    }

    public static class EntityRelationEvents
    {
        public static event LinkEventHandler NewLink;
        public static event LinkEventHandler RemoveLink;

        internal static void RaiseNewLink(object sender, EntityRelationItem relation) => NewLink?.Invoke(sender, new LinkEventArgs(relation));
        internal static void RaiseRemoveLink(object sender, EntityRelationItem relation) => RemoveLink?.Invoke(sender, new LinkEventArgs(relation));
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    public static class CategoryDB
    {
        private static Server Server => PELDEBEX.Client.Access.Proxy.ServerProvider.Server;

        public static CategoryItem GetCategoryRoot()
        {
            return CategoryFromCategoryId(Server.RootCategoryId);
        }

        public static CategoryItem CategoryFromCategoryId(Guid id)
        {
            if (!Server.Categories.TryGetValue(id, out var c))
                return null;
            var path = c.Name;
            for (var p = c.ParentId; Server.Categories.TryGetValue(p, out var parent); p = parent.ParentId)
                path = parent.Name + @"\" + path;
            return new CategoryItem(id)
            {
                CategoryName = c.Name, OwnerId = c.OwnerId, ParentId = c.ParentId, Path = path,
                ImageIndex = ControlIconList.Category
            };
        }

        /// <summary>A new tree of new CategoryItem nodes, each level sorted with the comparer.</summary>
        public static IItemTree Clone(IComparer comparer)
        {
            return new CategoryTree(CloneNode(Server.RootCategoryId, comparer), comparer);
        }

        private static CategoryItem CloneNode(Guid id, IComparer comparer)
        {
            var item = CategoryFromCategoryId(id);
            var children = Server.Categories.Values.Where(c => c.ParentId == id)
                .Select(c => CloneNode(c.Id, comparer)).ToArray();
            Array.Sort(children, comparer);
            item.Nodes.AddRange(children);
            return item;
        }

        /// <summary>The id of the parent's child of that name, or Guid.Empty.</summary>
        public static Guid GetCategoryId(string name, Guid parentId)
        {
            return Server.Categories.Values.FirstOrDefault(c => c.ParentId == parentId && c.Name == name)?.Id ?? Guid.Empty;
        }

        /// <summary>A new category of the login user's; the server tells the clients.</summary>
        public static void Add(string name, Guid parentId) => Server.AddCategory(name, parentId, Global.Global.LoginUserId);

        public static void Rename(Guid id, string name) => Server.RenameCategory(id, name);

        public static void Move(object sender, Guid id, Guid toId)
        {
            Server.MoveCategory(id, toId);
            Cache.EntityItemEvents.RaiseMoveEntityItem(sender, CategoryFromCategoryId(id), CategoryFromCategoryId(toId));
        }

        public static void Delete(object sender, Guid id)
        {
            var item = CategoryFromCategoryId(id);
            Server.DeleteCategory(id);
            Cache.EntityItemEvents.RaiseRemoveEntityItem(sender, item, CategoryFromCategoryId(item.ParentId));
        }
    }

    public static class CommonDB
    {
        /// <summary>The cached item, or null; with EntityType.Unknown it is found by its id alone.</summary>
        public static IEntityItem GetEntityItem(ObjectEntity entity)
        {
            if (entity.EntityType == EntityType.Category || entity.EntityType == EntityType.Unknown)
            {
                var category = CategoryDB.CategoryFromCategoryId(entity.Id);
                if (category != null)
                    return category;
            }
            return Proxy.ServerProvider.Server.Entities.FirstOrDefault(e => e.Id == entity.Id &&
                (entity.EntityType == EntityType.Unknown || e.EntityType == entity.EntityType));
        }
    }

    public static class EntityRelationDB
    {
        private static Server Server => Proxy.ServerProvider.Server;

        /// <summary>The ids on the other side of the relations; EntityType.Unknown means any type.</summary>
        public static Guid[] ListAllIds(EntityType type, Guid id, EntityType otherType, EntityRelationType relationType)
        {
            var ids = new List<Guid>();
            foreach (var r in Server.Relations.Where(r => r.Type == relationType))
            {
                if (r.LeftType == type && r.LeftId == id && (otherType == EntityType.Unknown || r.RightType == otherType))
                    ids.Add(r.RightId);
                else if (r.RightType == type && r.RightId == id && (otherType == EntityType.Unknown || r.LeftType == otherType))
                    ids.Add(r.LeftId);
            }
            return ids.ToArray();
        }

        public static void Insert(object sender, EntityRelationItem relation)
        {
            Server.InsertRelation(relation);
            Cache.EntityRelationEvents.RaiseNewLink(sender, relation);
        }

        public static void DeleteRemove(object sender, EntityRelationItem relation)
        {
            Server.DeleteRelation(relation);
            Cache.EntityRelationEvents.RaiseRemoveLink(sender, relation);
        }
    }

    public static class PermissionDB
    {
        private static Server Server => Proxy.ServerProvider.Server;

        /// <summary>The login user's right on the entities, or items, of a type that the owner owns: the user's own only.</summary>
        public static bool IsAuthorized(OwnerEntity owner, AccessRight right) =>
            owner.OwnerId == Global.Global.LoginUserId && Server.Rights.Contains((owner.EntityType, right));

        public static bool IsAuthorized(OwnerItem owner, AccessRight right) =>
            owner.OwnerId == Global.Global.LoginUserId && Server.Rights.Contains((owner.ItemType, right));

        public static bool IsAuthorized(IEntityItem item, AccessRight right) => Server.Rights.Contains((item.EntityType, right));

        public static bool IsAuthorized(IList<IEntityItem> items, AccessRight right) => items.All(i => IsAuthorized(i, right));

        public static bool AllowSystemConfig() => Server.AllowSystemConfig;
    }

    /// <summary>A cloned category tree, kept sorted with the comparer it was cloned with.</summary>
    internal class CategoryTree : IItemTree
    {
        private readonly IComparer _comparer;

        public CategoryTree(CategoryItem root, IComparer comparer)
        {
            Root = root;
            _comparer = comparer;
        }

        public Crownwood.DotNetMagic.Controls.Node Root { get; }

        public int IndexRoot => Root.ImageIndex;

        public bool IfIncludes(IEntityItem ancestor, IEntityItem item)
        {
            var node = ItemNodes.Find(new[] { Root }, ancestor.Id);
            return node != null && ItemNodes.Find(new[] { node }, item.Id) != null;
        }

        public Crownwood.DotNetMagic.Controls.Node MoveItem(IEntityItem item, IEntityItem to)
        {
            var node = ItemNodes.Find(new[] { Root }, item.Id);
            var target = ItemNodes.Find(new[] { Root }, to.Id);
            node.Remove();
            var index = 0;
            while (index < target.Nodes.Count && _comparer.Compare(target.Nodes[index], node) <= 0)
                index++;
            target.Nodes.Insert(index, node);
            return node;
        }
    }
}
