/*
 * Tests the set-category dialog, which is created from the module registry. ActionSelectIf gives
 * it a list of two category entities plus the contact, and ActionSetIf reads the result back. The
 * dialog's tree is the single CtrlCategoryCheckedPanel among the module's controls. Shown handlers
 * stand in for the user because ShowUI returns only after a button has closed the dialog. Dispose
 * closes the module and resets the language to English with no entries, so a language change
 * cannot carry into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Actions;
using PELDEBEX.Client.Framework.Entity.EntityPanel.EventArgs;
using PELDEBEX.Client.Framework.ModuleMetaData;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Object;
using Xunit;
using ObjectEntity = PELDEBEX.ServerCluster.Object.Entity;

namespace PELDEBEX.Client.Entity.Tests
{
    public class SetCategoryDialogTests : ClientTest
    {
        /// <summary>
        /// Set by Open and used by Button and Dispose; it stays null if a test never opens the
        /// dialog.
        /// </summary>
        private BaseForm _module;

        /// <summary>Opens the dialog as the client does, with the contact's categories and the contact itself.</summary>
        private TreeView Open()
        {
            _module = ModuleInfoCollection.InstanceOf()["Entity.CategoryPanel.Modules.SetCategoryPanel"].CreateModule();
            // VIP and Suppliers are the categories ticked at open; the contact travels in the same
            // list.
            var entities = new List<ObjectEntity>
            {
                new ObjectEntity(EntityType.Category, Vip), new ObjectEntity(EntityType.Category, Suppliers), Contact.Entity
            };
            _module.PerformAction(ActionClientType.ActionSelectIf, this, new EntityPanelArgs(entities, Contact));
            return _module.Controls.OfType<CtrlCategoryCheckedPanel>().Single().CtrlTreeList;
        }

        private Button Button(string name) => (Button)_module.Controls[name];

        public override void Dispose()
        {
            _module?.Dispose();
            LanguageService.SetLanguage("en", new Dictionary<string, string>());
            base.Dispose();
        }

        [Fact]
        public void Dialog_ShowsGivenCategories_AndOkReturnsOriginalPlusAddedMinusRemoved()
        {
            var tree = Open();
            Assert.Equal("All Categories(Customers(Prospects,VIP),Public,Suppliers)", Shape(tree.Nodes));
            Assert.Equal(new[] { "VIP", "Suppliers" }, Ticked(tree));
            _module.Shown += (s, e) =>
            {
                Node(tree, "Public").Checked = true;
                Node(tree, "Suppliers").Checked = false;
                Button("btnOk").PerformClick();
            };

            // The handler must be attached before ShowUI, because ShowUI returns the result of the
            // button the handler clicks.
            Assert.Equal(DialogResult.OK, _module.ShowUI(true, null, true));

            var result = (EntityPanelArgs)_module.PerformAction(ActionClientType.ActionSetIf, this, EventArgs.Empty);
            // The result keeps the original VIP, drops the unticked Suppliers and appends Public,
            // and the contact is no longer in the list.
            Assert.Equal(new[] { new ObjectEntity(EntityType.Category, Vip), new ObjectEntity(EntityType.Category, Public) }, result.Entities);
        }

        [Fact]
        public void Dialog_CancelCloses_AndTextsFollowTheLanguage()
        {
            Open();
            Assert.Equal(new[] { "Set Categories", "OK", "Cancel" }, new[] { _module.Text, Button("btnOk").Text, Button("btnCancel").Text });
            // The open dialog is retitled at once. The title fills the plural name into the format
            // key, so "{0} festlegen" with "Kategorien" gives "Kategorien festlegen".
            LanguageService.SetLanguage("de", new Dictionary<string, string>
            {
                { "FrmSetLibraryPanel", "{0} festlegen" }, { "Entity.CategoryPlural", "Kategorien" },
                { "FrmSetLibraryPanel.BUTTON.btnOk", "Übernehmen" }, { "FrmSetLibraryPanel.BUTTON.btnCancel", "Abbrechen" }
            });
            Assert.Equal(new[] { "Kategorien festlegen", "Übernehmen", "Abbrechen" }, new[] { _module.Text, Button("btnOk").Text, Button("btnCancel").Text });
            // Cancel closes the dialog and ShowUI returns DialogResult.Cancel.
            _module.Shown += (s, e) => Button("btnCancel").PerformClick();

            Assert.Equal(DialogResult.Cancel, _module.ShowUI(true, null, true));
        }
    }
}
