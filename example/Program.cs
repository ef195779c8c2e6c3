using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Actions;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.EventArgs;
using PELDEBEX.Client.Framework.ModuleMetaData;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;

namespace Example
{
    /// <summary>
    /// The client's part: fills the server with a few categories and a contact, then opens the
    /// set-categories dialog as the client opens a module, and prints the categories it returns.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var me = Guid.NewGuid();
            PELDEBEX.Client.Global.Global.LoginUserId = me;
            var server = new Server();
            ServerProvider.Server = server;
            var root = server.RootCategoryId = server.AddCategory("All Categories", Guid.Empty, me);
            server.PublicCategoryId = server.AddCategory("Public", root, me);
            var customers = server.AddCategory("Customers", root, me);
            var vip = server.AddCategory("VIP", customers, me);
            server.AddCategory("Prospects", customers, me);
            server.AddCategory("Suppliers", root, me);
            var contact = new EntityItem(EntityType.Contact, Guid.NewGuid(), "Ann Lee");
            server.Entities.Add(contact);
            foreach (var category in new[] { customers, vip })
                server.Relations.Add(new EntityRelationItem(EntityType.Category, category, EntityType.Contact, contact.Id, EntityRelationType.PrimaryLink));

            Application.EnableVisualStyles();
            var categories = EntityRelationDB.ListAllIds(EntityType.Contact, contact.Id, EntityType.Category, EntityRelationType.PrimaryLink)
                .Select(id => new Entity(EntityType.Category, id)).ToList();
            var module = ModuleInfoCollection.InstanceOf()["Entity.CategoryPanel.Modules.SetCategoryPanel"].CreateModule();
            module.PerformAction(ActionClientType.ActionSelectIf, null, new EntityPanelArgs(categories, contact));
            if (module.ShowUI(true, null, true) != DialogResult.OK)
                return;
            var result = (EntityPanelArgs)module.PerformAction(ActionClientType.ActionSetIf, null, EventArgs.Empty);
            foreach (var entity in result.Entities)
                Console.WriteLine(CommonDB.GetEntityItem(entity).Name);
        }
    }
}
