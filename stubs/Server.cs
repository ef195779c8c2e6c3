// Stand-in for the PELDEBEX server (the host's server, not rebuilt): keeps in memory what the
// client reads and writes - categories (a root, a public one, owners, sharing to users), other
// entities, relations, the login user's rights and administration permissions.
// The example or a test fills it; ServerProvider.Server hands it to the client.
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Cache;
using Shared = PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Client
{
    public class ServerCategory
    {
        public Guid Id;
        public string Name;
        public Guid ParentId;
        public Guid OwnerId;
        public List<Guid> SharedToUsers = new List<Guid>();
    }

    public class Server
    {
        public readonly Dictionary<Guid, ServerCategory> Categories = new Dictionary<Guid, ServerCategory>();
        public readonly List<IEntityItem> Entities = new List<IEntityItem>();
        public readonly List<EntityRelationItem> Relations = new List<EntityRelationItem>();
        /// <summary>The login user's rights, by EntityType or ItemType.</summary>
        public readonly HashSet<(object, AccessRight)> Rights = new HashSet<(object, AccessRight)>();
        public readonly HashSet<Permission> Permissions = new HashSet<Permission>();
        public bool AllowSystemConfig;
        public Guid RootCategoryId;
        public Guid PublicCategoryId;

        public Server()
        {
            CategoryDB = new CategoryServer(this);
        }

        public CategoryServer CategoryDB { get; }

        /// <summary>Adds a category and tells the clients, as the server does for another user's change.</summary>
        public Guid AddCategory(string name, Guid parentId, Guid ownerId, params Guid[] sharedToUsers)
        {
            var category = new ServerCategory { Id = Guid.NewGuid(), Name = name, ParentId = parentId, OwnerId = ownerId };
            category.SharedToUsers.AddRange(sharedToUsers);
            Categories.Add(category.Id, category);
            EntityItemEvents.RaiseAddEntityItem(this, Shared.CategoryDB.CategoryFromCategoryId(category.Id), null);
            return category.Id;
        }

        public void RenameCategory(Guid id, string name)
        {
            Categories[id].Name = name;
            EntityItemEvents.RaiseUpdateEntityItem(this, Shared.CategoryDB.CategoryFromCategoryId(id));
        }

        internal void MoveCategory(Guid id, Guid toId)
        {
            if (!Categories.ContainsKey(toId))
                throw new KeyNotFoundException("No category " + toId);
            Categories[id].ParentId = toId;
        }

        internal void DeleteCategory(Guid id)
        {
            if (!Categories.ContainsKey(id))
                throw new KeyNotFoundException("No category " + id);
            var subtree = new List<Guid> { id };
            for (int i = 0; i < subtree.Count; i++)
                subtree.AddRange(Categories.Values.Where(c => c.ParentId == subtree[i]).Select(c => c.Id));
            // A category that is still linked can't be deleted.
            if (Relations.Any(r => r.LeftType == EntityType.Category && subtree.Contains(r.LeftId) ||
                                   r.RightType == EntityType.Category && subtree.Contains(r.RightId)))
                throw new EntityReferenceException("The category is still linked.");
            subtree.ForEach(c => Categories.Remove(c));
        }

        internal void InsertRelation(EntityRelationItem relation)
        {
            if (!Exists(relation.LeftType, relation.LeftId) || !Exists(relation.RightType, relation.RightId))
                throw new InvalidOperationException("A relation needs both its entities on the server.");
            Relations.Add(relation);
        }

        internal void DeleteRelation(EntityRelationItem relation)
        {
            Relations.RemoveAll(r => r.LeftType == relation.LeftType && r.LeftId == relation.LeftId &&
                                     r.RightType == relation.RightType && r.RightId == relation.RightId && r.Type == relation.Type);
        }

        private bool Exists(EntityType type, Guid id)
        {
            return type == EntityType.Category ? Categories.ContainsKey(id) : Entities.Any(e => e.EntityType == type && e.Id == id);
        }
    }

    public class CategoryServer
    {
        private readonly Server _server;

        internal CategoryServer(Server server)
        {
            _server = server;
        }

        public CategoryLong Read(Guid id)
        {
            var c = _server.Categories[id];
            return new CategoryLong { Category = new Category { Id = c.Id, Name = c.Name }, SharedToUsers = c.SharedToUsers.ToList() };
        }

        public Category GetPublicCategory()
        {
            return _server.Categories.TryGetValue(_server.PublicCategoryId, out var c) ? new Category { Id = c.Id, Name = c.Name } : null;
        }
    }
}

namespace PELDEBEX.ServerCluster.Entity
{
    public enum Permission
    {
        AllowShareCategory
    }
}

namespace PELDEBEX.ServerCluster.CustomException
{
    /// <summary>The server's refusal to delete what is still linked.</summary>
    public class EntityReferenceException : Exception
    {
        public EntityReferenceException(string message) : base(message)
        {
        }
    }
}
