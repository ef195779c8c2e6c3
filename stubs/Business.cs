// Replacement for the business items of PELDEBEX.Client.Framework.Business (the PELDEBEX client
// framework can't be had): what the trees show and the panels pass around.
using System;
using System.Collections;
using Crownwood.DotNetMagic.Controls;
using PELDEBEX.ServerCluster.Object;
using ObjectEntity = PELDEBEX.ServerCluster.Object.Entity;

namespace PELDEBEX.Client.Framework.Business
{
    public interface IEntityItem
    {
        EntityType EntityType { get; }
        Guid Id { get; }
        ObjectEntity Entity { get; }
        string Name { get; }
        bool IfSystem { get; }
    }

    /// <summary>A tree of items as a panel binds it.</summary>
    public interface IItemTree
    {
        Node Root { get; }
        int IndexRoot { get; }
        bool IfIncludes(IEntityItem ancestor, IEntityItem item);
        Node MoveItem(IEntityItem item, IEntityItem to);
    }

    /// <summary>Any entity that is not a category: an account, a contact, a file.</summary>
    public class EntityItem : IEntityItem
    {
        public EntityItem(EntityType entityType, Guid id, string name, bool ifSystem = false)
        {
            EntityType = entityType;
            Id = id;
            Name = name;
            IfSystem = ifSystem;
        }

        public EntityType EntityType { get; }
        public Guid Id { get; }
        public ObjectEntity Entity => new ObjectEntity(EntityType, Id);
        public string Name { get; }
        public bool IfSystem { get; }

        public override string ToString() => Name;
    }

    public class CategoryItem : Node, IEntityItem
    {
        public CategoryItem(Guid id)
        {
            CategoryId = id;
        }

        public Guid CategoryId { get; }

        public string CategoryName
        {
            get => Text;
            set => Text = value;
        }

        public string Path { get; set; }
        public Guid OwnerId { get; set; }
        public Guid ParentId { get; set; }

        public EntityType EntityType => EntityType.Category;
        public Guid Id => CategoryId;
        public ObjectEntity Entity => new ObjectEntity(EntityType.Category, CategoryId);
        public new string Name => CategoryName;
        public bool IfSystem => false;

        public override string ToString() => CategoryName;
    }

    /// <summary>Finds the node of an item by its id in a set of nodes and their subtrees.</summary>
    internal static class ItemNodes
    {
        public static Node Find(IEnumerable nodes, Guid id)
        {
            foreach (Node node in nodes)
            {
                if (node is IEntityItem item && item.Id == id)
                    return node;
                var found = Find(node.Nodes, id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
