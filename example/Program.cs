/*
 * Main builds the whole world in memory before any window exists: it sets the login user and a
 * Server on ServerProvider, then adds categories, rights and relations to that server. It hands
 * the contact to MainForm. The CategoryDB, CommonDB, EntityRelationDB and PermissionDB calls read
 * both of those globals on every call, so they must be set before the form and its panel are
 * built. MainForm's toolbar is rebuilt from the panel's item states. A tagged button is sent back
 * to the panel, and the untagged one opens the set-categories module through a select, show, set
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Entity;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Actions;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.EventArgs;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.Client.Framework.ModuleMetaData;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;

namespace Example
{
    /// <summary>
    /// The client's part: fills the server with a few categories and a contact, then shows the
    /// contact's category panel, from which the set-categories dialog opens as the client opens a
    /// module; it prints the categories the dialog returns.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var me = Guid.NewGuid();
            PELDEBEX.Client.Global.Global.LoginUserId = me;
            var server = new Server();
            // CategoryDB and the other cache classes fetch ServerProvider.Server on each call
            // rather than keeping it, so this must be set before anything reads categories.
            ServerProvider.Server = server;
            // The root has Guid.Empty as parent, so CategoryFromCategoryId's path loop stops at
            // it. The path of vip then comes out as "All Categories\Customers\VIP".
            var root = server.RootCategoryId = server.AddCategory("All Categories", Guid.Empty, me);
            server.PublicCategoryId = server.AddCategory("Public", root, me);
            var customers = server.AddCategory("Customers", root, me);
            var vip = server.AddCategory("VIP", customers, me);
            server.AddCategory("Prospects", customers, me);
            server.AddCategory("Suppliers", root, me, Guid.NewGuid());
            // The owner is a fresh Guid rather than the login user, so it never equals
            // Global.LoginUserId, which PermissionDB's owner-based checks compare against.
            server.AddCategory("Their Leads", customers, Guid.NewGuid());
            var contact = new EntityItem(EntityType.Contact, Guid.NewGuid(), "Ann Lee");
            server.Entities.Add(contact);
            // PermissionDB.IsAuthorized looks up (type, right) pairs in Server.Rights, so every
            // right is granted here for these entity and item types.
            foreach (var type in new object[] { EntityType.Category, EntityType.Contact, ItemType.Note, ItemType.BulkEmail, ItemType.BulkSMS })
                foreach (AccessRight right in Enum.GetValues(typeof(AccessRight)))
                    server.Rights.Add((type, right));
            // Category on the left, contact on the right. ListAllIds in SetCategories matches the
            // right side and returns the left ids, giving [customers, vip].
            foreach (var category in new[] { customers, vip })
                server.Relations.Add(new EntityRelationItem(EntityType.Category, category, EntityType.Contact, contact.Id, EntityRelationType.PrimaryLink));

            Application.EnableVisualStyles();
            Application.Run(new MainForm(contact));
        }
    }

    /// <summary>The client's main window: the category panel of the contact, and its toolbar.</summary>
    internal class MainForm : Form, IMultiPanel
    {
        private readonly EntityItem _contact;
        private readonly ToolStrip _toolStrip = new ToolStrip();

        public MainForm(EntityItem contact)
        {
            _contact = contact;
            PELDEBEX.Client.Global.Global.FrmMain = this;
            Text = "PELDEBEX: " + contact.Name;
            Size = new System.Drawing.Size(420, 480);
            var panel = new CtrlCategoryPanel(this) { Dock = DockStyle.Fill };
            Controls.Add(panel);
            // WinForms docks the last-added control first, so the toolbar claims the top edge
            // before the Fill panel takes the remaining space.
            Controls.Add(_toolStrip);
            _toolStrip.ItemClicked += (s, e) =>
            {
                // Only the "Set Categories..." entry is added without a Tag. Every other button
                // carries its ItemButtonType, which goes back to the panel.
                if (e.ClickedItem.Tag == null)
                    SetCategories();
                else
                    panel.ClickItem(e.ClickedItem.Tag);
            };
            panel.LoadItems(contact, EntityRelationType.PrimaryLink);
        }

        public void SelectedEntitiesChanged(ISinglePanel panel, IEntityItem[] selectedEntities)
        {
            // An empty selection still leaves the trailing separator, as in "PELDEBEX: Ann Lee -
            // ".
            Text = "PELDEBEX: " + _contact.Name + " - " + string.Join(", ", selectedEntities.Select(e => e.Name));
        }

        public void ItemStateChanged(object sender, Dictionary<ItemButtonType, bool> itemStates)
        {
            // The toolbar is rebuilt on each state change, and only states whose value is true get
            // a button.
            _toolStrip.Items.Clear();
            _toolStrip.Items.Add("Set Categories...");
            foreach (var state in itemStates.Where(s => s.Value))
                _toolStrip.Items.Add(new ToolStripButton(state.Key.ToString()) { Tag = state.Key });
        }

        /// <summary>Opens the set-categories dialog as the client opens a module, and prints what it returns.</summary>
        private void SetCategories()
        {
            var contact = _contact;
            var categories = EntityRelationDB.ListAllIds(EntityType.Contact, contact.Id, EntityType.Category, EntityRelationType.PrimaryLink)
                .Select(id => new Entity(EntityType.Category, id)).ToList();
            var module = ModuleInfoCollection.InstanceOf()["Entity.CategoryPanel.Modules.SetCategoryPanel"].CreateModule();
            // The current categories go to the module through ActionSelectIf before ShowUI, so the
            // dialog opens with them selected.
            module.PerformAction(ActionClientType.ActionSelectIf, null, new EntityPanelArgs(categories, contact));
            // Anything but OK returns before ActionSetIf, so nothing is read back or printed.
            if (module.ShowUI(true, this, true) != DialogResult.OK)
                return;
            var result = (EntityPanelArgs)module.PerformAction(ActionClientType.ActionSetIf, null, EventArgs.Empty);
            foreach (var entity in result.Entities)
                Console.WriteLine(CommonDB.GetEntityItem(entity).Name);
        }
    }
}
