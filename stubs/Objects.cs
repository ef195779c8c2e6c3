// Replacement for the business objects of PELDEBEX.ServerCluster.Object (the PELDEBEX server
// framework can't be had): entities, relations, owners, rights and categories as the server sends them.
using System;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;

namespace PELDEBEX.ServerCluster.Object
{
    public enum EntityType
    {
        Unknown,
        Category,
        CategoryGroup,
        Account,
        Contact,
        File
    }

    public enum EntityRelationType
    {
        PrimaryLink,
        SecondaryLink,
        Normal,
        EE_KR__PARENT_CHILD,
        AssignToCategory
    }

    public enum AccessRight
    {
        Create,
        Update,
        Delete,
        Move
    }

    /// <summary>An entity's identity: two entities are equal when type and id are.</summary>
    public class Entity
    {
        public Entity(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; }
        public Guid Id { get; }

        public override bool Equals(object obj)
        {
            return obj is Entity other && other.EntityType == EntityType && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ (int)EntityType;
        }
    }

    public class EntityRelationItem
    {
        public EntityRelationItem(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
        {
            LeftType = leftType;
            LeftId = leftId;
            RightType = rightType;
            RightId = rightId;
            Type = type;
        }

        public EntityType LeftType { get; }
        public Guid LeftId { get; }
        public EntityType RightType { get; }
        public Guid RightId { get; }
        public EntityRelationType Type { get; }
    }

    /// <summary>Entities of a type owned by a user.</summary>
    public class OwnerEntity
    {
        public OwnerEntity(EntityType entityType, Guid ownerId)
        {
            EntityType = entityType;
            OwnerId = ownerId;
        }

        public EntityType EntityType { get; }
        public Guid OwnerId { get; }
    }

    /// <summary>Items of a type owned by a user.</summary>
    public class OwnerItem
    {
        public OwnerItem(ItemType itemType, Guid ownerId)
        {
            ItemType = itemType;
            OwnerId = ownerId;
        }

        public ItemType ItemType { get; }
        public Guid OwnerId { get; }
    }

    public class Category
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class CategoryLong
    {
        public Category Category { get; set; }
        public IList<Guid> SharedToUsers { get; set; }
    }
}
