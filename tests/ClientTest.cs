/*
 * Shared base for the test classes. Its constructor installs a new in-memory Server as the
 * provider, logs in a fresh user id, builds the category tree and contact, grants rights, clears
 * recorded actions and swaps the message box for a recorder. Tests add relations through Link and
 * read panels through Node, All, Shape and Ticked, which all walk a TreeView depth first in
 * display order. Parallel runs are turned off for the assembly because every test writes the same
 * process-wide settings: server provider, login id and message box hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Client.Entity.Tests
{
    /// <summary>
    /// A fresh server for each test: a root, a public category and a few nested ones, added out of
    /// name order; a contact; every right. Messages are recorded and answered with Answer.
    /// </summary>
    public abstract class ClientTest : IDisposable
    {
        protected readonly Guid Me = Guid.NewGuid();
        protected readonly Server Server = new Server();
        /// <summary>
        /// Ids of the fixture categories. Root and Public are also written to the server's
        /// RootCategoryId and PublicCategoryId, which tests may change.
        /// </summary>
        protected readonly Guid Root, Public, Suppliers, Customers, Vip, Prospects;
        protected readonly EntityItem Contact = new EntityItem(EntityType.Contact, Guid.NewGuid(), "Ann Lee");
        protected readonly List<string> Messages = new List<string>();
        /// <summary>
        /// The reply to every prompt other than an OK-only one; a test sets No to decline a
        /// confirmation.
        /// </summary>
        protected DialogResult Answer = DialogResult.Yes;

        protected ClientTest()
        {
            ServerProvider.Server = Server;
            Global.Global.LoginUserId = Me;
            // Categories are added in the order Suppliers, Public, Customers, then VIP before
            // Prospects, so a tree that shows alphabetical order proves sorting rather than
            // insertion order.
            Root = Server.RootCategoryId = Server.AddCategory("All Categories", Guid.Empty, Me);
            Suppliers = Server.AddCategory("Suppliers", Root, Me);
            Public = Server.PublicCategoryId = Server.AddCategory("Public", Root, Me);
            Customers = Server.AddCategory("Customers", Root, Me);
            Vip = Server.AddCategory("VIP", Customers, Me);
            Prospects = Server.AddCategory("Prospects", Customers, Me);
            Server.Entities.Add(Contact);
            // Every AccessRight value is granted for each listed type, so a test removes a single
            // right to provoke a refusal.
            foreach (var type in new object[] { EntityType.Category, EntityType.Contact, EntityType.Account, EntityType.File,
                         Framework.Entity.EntityPanel.Types.ItemType.Note, Framework.Entity.EntityPanel.Types.ItemType.BulkEmail,
                         Framework.Entity.EntityPanel.Types.ItemType.BulkSMS })
                foreach (AccessRight right in Enum.GetValues(typeof(AccessRight)))
                    Server.Rights.Add((type, right));
            ItemAction.Asked.Clear();
            HostModule.Performed.Clear();
            // Every text is recorded in order. OK-only boxes answer OK, and every other box
            // answers with the current Answer.
            PELDEBEXMessageBox.User = (text, caption, buttons) =>
            {
                Messages.Add(text);
                return buttons == MessageBoxButtons.OK ? DialogResult.OK : Answer;
            };
        }

        public virtual void Dispose()
        {
            PELDEBEXMessageBox.User = null;
        }

        protected void Link(Guid category, IEntityItem item, EntityRelationType type)
        {
            Server.Relations.Add(new EntityRelationItem(EntityType.Category, category, item.EntityType, item.Id, type));
        }

        protected static TreeNode Node(TreeView tree, string name)
        {
            // First throws if no node has the text; with duplicate names, the first in depth-first
            // order is returned.
            return All(tree.Nodes).First(n => n.Text == name);
        }

        protected static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Pre-order flattening: each node comes before its children, and they come before its
            // next sibling.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        /// <summary>The tree as text: each node's name with its children in brackets.</summary>
        protected static string Shape(TreeNodeCollection nodes)
        {
            return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Shape(n.Nodes) + ")" : "")));
        }

        /// <summary>
        /// Ticked names come out in the same pre-order as All.
        /// </summary>
        protected static string[] Ticked(TreeView tree)
        {
            return All(tree.Nodes).Where(n => n.Checked).Select(n => n.Text).ToArray();
        }
    }
}
