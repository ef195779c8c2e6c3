/*
 * Drives CtrlCategoryPanel on a real, shown form and checks both what a user sees and what reaches
 * the in-memory server: tree shape and ticks, prompts and messages, menus and button states, the
 * category form and deletion. PanelTest acts as the panel's parent (IMultiPanel), so the panel's
 * state reports land in States. Each test calls Load before touching the tree, because Load adds
 * the panel to the form, shows the form and binds the tree. Pump lets queued window messages,
 * paints among them, run between steps. Dispose resets the language so that one test's language
 * switch does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.Client.Framework.Entity.TreeViewPanel;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace PELDEBEX.Client.Entity.Tests
{
    /// <summary>CtrlCategoryPanel as the client joins it: on a shown main form that is its parent panel.</summary>
    public abstract class PanelTest : ClientTest, IMultiPanel
    {
        /// <summary>
        /// Registered as Global.Global.FrmMain and hosting the panel; disposing it in Dispose also
        /// disposes the panel, since a disposed form disposes its child controls.
        /// </summary>
        private readonly Form _main = new Form();
        protected CtrlCategoryPanel Panel;
        /// <summary>
        /// Holds the last item states the panel reported; it is null until the first report.
        /// </summary>
        protected Dictionary<ItemButtonType, bool> States;

        protected PanelTest()
        {
            Global.Global.FrmMain = _main;
            // Passing this makes the test the panel's parent, so SelectedEntitiesChanged and
            // ItemStateChanged calls from the panel arrive here.
            Panel = new CtrlCategoryPanel(this) { Dock = DockStyle.Fill };
            Framework.DragDrop.Facade.SetClipBoardObject("plain text");
        }

        public void SelectedEntitiesChanged(ISinglePanel panel, IEntityItem[] selectedEntities)
        {
        }

        /// <summary>
        /// Only the latest dictionary is kept, so assertions see the states from the most recent
        /// selection or load.
        /// </summary>
        public void ItemStateChanged(object sender, Dictionary<ItemButtonType, bool> itemStates) => States = itemStates;

        protected EntityTreeControl Load(IEntityItem parent)
        {
            // The form is shown before LoadItems so the panel has a window to paint into, and Pump
            // then delivers the paints and other messages the load queued.
            _main.Controls.Add(Panel);
            _main.Show();
            Panel.LoadItems(parent, EntityRelationType.PrimaryLink);
            Pump();
            return Panel.CtrlTreeView;
        }

        /// <summary>Lets the window system deliver what is queued, paints among it.</summary>
        protected static void Pump()
        {
            // Ten rounds, each a DoEvents followed by a 10 ms sleep, take at least about 100 ms.
            // Messages posted while one round runs are handled in a later round.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        protected void Select(string name) => Panel.CtrlTreeView.SelectedNode = Node(Panel.CtrlTreeView, name);

        /// <summary>
        /// Reads a non-public instance field of the panel by name. A wrong name makes GetField
        /// return null, and the GetValue call then throws NullReferenceException.
        /// </summary>
        protected BarButtonItem MenuItem(string field) =>
            (BarButtonItem)typeof(CtrlCategoryPanel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Panel);

        public override void Dispose()
        {
            _main.Dispose();
            // Resets to English with no overrides, undoing a switch such as the German one in the
            // menu test.
            LanguageService.SetLanguage("en", new Dictionary<string, string>());
            base.Dispose();
        }

        /// <summary>
        /// Builds expected texts through LanguageService, the same way as the panel, so comparisons
        /// hold in whatever language is set.
        /// </summary>
        protected string Message(string key, params object[] args) => LanguageService.GetString(key, args);

        /// <summary>Right-clicks the node as a user would: the mouse over it, the context menu opened.</summary>
        protected ToolStripMenuItem[] Popup(string name)
        {
            var tree = Panel.CtrlTreeView;
            var bounds = Node(tree, name).Bounds;
            // The point is 5 pixels in from the node's left edge and halfway down it, in tree
            // client coordinates; PointToScreen converts it for the real cursor.
            var point = new System.Drawing.Point(bounds.Left + 5, bounds.Top + bounds.Height / 2);
            Cursor.Position = tree.PointToScreen(point);
            Pump();
            tree.ContextMenuStrip.Show(tree, point);
            Pump();
            // OfType keeps only ToolStripMenuItem entries, dropping separators. The items are read
            // before the menu is closed.
            var items = tree.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().ToArray();
            tree.ContextMenuStrip.Close();
            return items;
        }

    }

    public class CategoryPanelTests : PanelTest
    {
        [Fact]
        public void Show_SortedTree_PrimaryLinksTicked_NoParentDisabled_GroupParentSelection_PaintedOnce()
        {
            // The PrimaryLink to VIP should show as a tick, while the Normal link to Suppliers
            // should not, because Load binds with PrimaryLink.
            Link(Vip, Contact, EntityRelationType.PrimaryLink);
            Link(Suppliers, Contact, EntityRelationType.Normal);
            // The count spans the load, an invalidation and a later Refresh; the test expects
            // FullyPainted once in all.
            var painted = 0;
            Panel.FullyPainted += (s, e) => painted++;
            var tree = Load(Contact);
            Panel.Invalidate();
            Pump();
            Assert.Equal(1, painted);

            // Children are expected in name order at every level, with the root "All Categories"
            // on top.
            Assert.Equal("All Categories(Customers(Prospects,VIP),Public,Suppliers)", Shape(tree.Nodes));
            Assert.Equal(new[] { "VIP" }, Ticked(tree));
            Assert.Equal(tree.BindItemTree.IndexRoot, MenuItem("MenuItemAdd").ImageIndex);

            Select("VIP");
            // A null parent clears the selection, reports no enabled state, and ticking Public
            // afterwards must not stick.
            Panel.LoadItems(null, EntityRelationType.PrimaryLink);
            Assert.Null(tree.SelectedNode);
            Assert.DoesNotContain(true, States.Values);
            Node(tree, "Public").Checked = true;
            Assert.Empty(Ticked(tree));

            // For a category group parent, InitialSelectList decides what is ticked, and check
            // boxes are shown only when IsAllowMultiSelect is set.
            Panel.InitialSelectList = new IEntityItem[] { CategoryDB.CategoryFromCategoryId(Suppliers) };
            Panel.LoadItems(new EntityItem(EntityType.CategoryGroup, Guid.NewGuid(), "Group"), EntityRelationType.PrimaryLink);
            Assert.Equal(new[] { "Suppliers" }, Ticked(tree));
            Assert.False(tree.CheckBoxes);
            Panel.IsAllowMultiSelect = true;
            Panel.LoadItems(new EntityItem(EntityType.CategoryGroup, Guid.NewGuid(), "Group"), EntityRelationType.PrimaryLink);
            Assert.True(tree.CheckBoxes);

            Panel.Refresh();
            Pump();
            Assert.Equal(1, painted);
        }
        [Fact]
        public void Tick_AsksFirst_ThenLinksOrUnlinksTheParent()
        {
            Link(Vip, Contact, EntityRelationType.PrimaryLink);
            var tree = Load(Contact);

            // With the answer No, the new tick on Public and the untick on VIP both revert. Both
            // prompts are still recorded, which is why Messages holds four entries.
            Answer = DialogResult.No;
            Node(tree, "Public").Checked = true;
            Node(tree, "VIP").Checked = false;
            Assert.Equal(new[] { "VIP" }, Ticked(tree));
            Answer = DialogResult.Yes;
            Node(tree, "Suppliers").Checked = true;
            Node(tree, "VIP").Checked = false;

            Assert.Equal(new[] { "Suppliers" }, Ticked(tree));
            // The server keeps just the Suppliers link: VIP was unlinked on Yes, and Public was
            // never linked.
            Assert.Equal(new[] { Suppliers }, EntityRelationDB.ListAllIds(EntityType.Contact, Contact.Id, EntityType.Category, EntityRelationType.PrimaryLink));
            Assert.Equal(new[]
            {
                Message(LanguageConstant.MSG_APPEND_ITEM_TO, "contact", "Ann Lee", "category", "Public"),
                Message(LanguageConstant.MSG_REMOVE_ITEM_FROM, "contact", "Ann Lee", "category", "VIP"),
                Message(LanguageConstant.MSG_APPEND_ITEM_TO, "contact", "Ann Lee", "category", "Suppliers"),
                Message(LanguageConstant.MSG_REMOVE_ITEM_FROM, "contact", "Ann Lee", "category", "VIP"),
            }, Messages);
        }

        [Fact]
        public void Tick_RefusesTopLevel_SharedWithoutMove_SystemParent_ReportsStoreFailure_GroupOnlySelects()
        {
            // Customers is made shared to another user, and the contact loses its Move right.
            Server.Categories[Customers].SharedToUsers.Add(Guid.NewGuid());
            Server.Rights.Remove((EntityType.Contact, AccessRight.Move));
            var tree = Load(Contact);

            // Ticking the root is refused with no message, and Customers and Public are refused
            // with MSG_RESTRICT_CLIENT_ADD, so nothing ends up ticked.
            Node(tree, "All Categories").Checked = true;
            Node(tree, "Customers").Checked = true;
            Node(tree, "Public").Checked = true;
            Assert.Empty(Ticked(tree));
            Assert.Equal(new[] { Message(LanguageConstant.MSG_RESTRICT_CLIENT_ADD, "category", "Customers"),
                Message(LanguageConstant.MSG_RESTRICT_CLIENT_ADD, "category", "Public") }, Messages);

            // The fourth argument marks this account as built in, and the tick is refused with
            // MSG_SYS_BUILTIN.
            var headOffice = new EntityItem(EntityType.Account, Guid.NewGuid(), "Head Office", true);
            Server.Entities.Add(headOffice);
            Panel.LoadItems(headOffice, EntityRelationType.PrimaryLink);
            Node(tree, "Suppliers").Checked = true;
            Assert.Empty(Ticked(tree));
            Assert.Equal(Message(LanguageConstant.MSG_SYS_BUILTIN, "Head Office"), Messages.Last());

            // This contact is not among Server.Entities, so Server.InsertRelation throws
            // InvalidOperationException, and the panel reports MSG_OPERATION_FAIL.
            Panel.LoadItems(new EntityItem(EntityType.Contact, Guid.NewGuid(), "Not On The Server"), EntityRelationType.PrimaryLink);
            Node(tree, "Suppliers").Checked = true;
            Assert.Equal(Message(LanguageConstant.MSG_OPERATION_FAIL), Messages.Last());

            Messages.Clear();
            // For a group parent, a tick only selects: no prompt, no message and no relation
            // written.
            Panel.LoadItems(new EntityItem(EntityType.CategoryGroup, Guid.NewGuid(), "Group"), EntityRelationType.PrimaryLink);
            Node(tree, "Customers").Checked = true;
            Assert.Equal(new[] { "Customers" }, Ticked(tree));
            Assert.Empty(Messages);
            Assert.Empty(Server.Relations);
        }

        [Fact]
        public void FollowsTheServer_AddUpdateMoveRemove_AndLinksWithNoPromptNorWriteBack()
        {
            var tree = Load(Contact);
            var otherClient = new object();

            // AddCategory raises the add event, and the tree is expected to add the node and
            // select it.
            var partners = Server.AddCategory("Partners", Root, Guid.NewGuid());
            Assert.Equal("Partners", tree.SelectedNode.Text);
            Select("VIP");
            Server.RenameCategory(Vip, "VIPs");
            Assert.Equal("VIPs", tree.SelectedNode.Text);
            // The move comes from another sender; the selected node keeps its new name and stays
            // selected under its new parent.
            CategoryDB.Move(otherClient, Vip, Suppliers);
            Assert.Equal("VIPs", tree.SelectedNode.Text);
            CategoryDB.Delete(otherClient, partners);
            Assert.Equal("All Categories(Customers(Prospects),Public,Suppliers(VIPs))", Shape(tree.Nodes));

            var link = new EntityRelationItem(EntityType.Category, Prospects, EntityType.Contact, Contact.Id, EntityRelationType.PrimaryLink);
            // The link from another sender is ticked in the tree. A single relation on the server
            // shows that the panel did not write it a second time, and the empty Messages show it
            // did not prompt.
            EntityRelationDB.Insert(otherClient, link);
            Assert.Equal(new[] { "Prospects" }, Ticked(tree));
            Assert.Single(Server.Relations);
            EntityRelationDB.DeleteRemove(otherClient, link);
            Assert.Empty(Ticked(tree));
            Assert.Empty(Server.Relations);
            Assert.Empty(Messages);
        }

        [Fact]
        public void Menus_FollowPanelMenusRightsLicenceAndSelection_CaptionsFollowLanguage_ClicksRunTheShownAction()
        {
            var tree = Load(Contact);

            // The licence check refuses every feature: bulk email, SMS, note and analytics stay hidden.
            Assert.Equal(new[] { "Edit Category", "New Category", "Remove" }, Popup("VIP").Select(i => i.Text));
            // The right-click also selects the node under the pointer, and the states follow that
            // selection.
            Assert.Equal("VIP", tree.SelectedNode.Text);
            Assert.Equal(new[] { ItemButtonType.Category, ItemButtonType.EditCategory, ItemButtonType.Remove },
                States.Where(s => s.Value).Select(s => s.Key).ToArray());
            Assert.Equal(new[] { ItemType.Document }, Panel.GetPanelContentItems());

            // With system configuration and the mailing list flag on, selecting the root enables
            // only Category and NewContact.
            Server.AllowSystemConfig = true;
            Global.Global.ShowPortfolioMailingList = true;
            Select("All Categories");
            Assert.Equal(new[] { ItemButtonType.Category, ItemButtonType.NewContact },
                States.Where(s => s.Value).Select(s => s.Key).ToArray());
            Global.Global.ShowPortfolioMailingList = false;

            // The caption changes as soon as the language is set, without a reload.
            LanguageService.SetLanguage("de", new Dictionary<string, string> { { LanguageConstant.MENU_REMOVE_ITEM, "Entfernen" } });
            Assert.Equal("Entfernen", MenuItem("mniRemove").Caption);

            Select("VIP");
            // Of these twelve clicks, only the first eight appear in ItemAction.Asked. The bulk
            // email, bulk SMS, note and analytics clicks record nothing, and no analysis view
            // opens.
            foreach (var type in new[] { ItemButtonType.Account, ItemButtonType.Contact, ItemButtonType.File, ItemButtonType.NewEmail,
                         ItemButtonType.NewSMS, ItemButtonType.NewAppointment, ItemButtonType.NewTask, ItemButtonType.NewPhoneCall,
                         ItemButtonType.NewBulkEmail, ItemButtonType.NewBulkSMS, ItemButtonType.NewNote, ItemButtonType.BulkEmailAnalytics })
                Panel.ClickItem(type);
            Answer = DialogResult.No;
            // OnKeyDown is protected, so it is called through reflection. Delete asks
            // MSG_REMOVE_ITEM for VIP, and the answer No keeps it; Messages.Single shows that no
            // other click produced a message.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new KeyEventArgs(Keys.Delete) });

            Assert.Equal(new[] { "AddItem Account", "AddItem Contact", "AddItem File", "NewEmail", "NewSMS", "NewAppointment", "NewTask",
                "NewPhoneCall" }, ItemAction.Asked.Select(a => a.Action));
            Assert.Empty(Views.BulkEmailAnalyses);
            Assert.Equal(Message(LanguageConstant.MSG_REMOVE_ITEM, "category", "VIP"), Messages.Single());
        }

        /// <summary>Answers the category form when it opens, as a user would: notes its title and name, types the name, clicks the button.</summary>
        private void AnswerForm(List<string> seen, string name, string button)
        {
            // A WinForms Timer ticks on the UI message loop, so it can answer the form while the
            // call that opened it is still running. It is therefore started before that call.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<FrmCategory>().FirstOrDefault();
                if (form == null)
                    return;
                // The timer is disposed on the first tick that finds the form, so each AnswerForm
                // call answers exactly one form.
                timer.Dispose();
                // The form's active control is expected to be the name box; its text before typing
                // records whether the form opened empty (new) or prefilled (edit).
                var box = (TextBox)form.ActiveControl;
                seen.Add(form.Text + ": " + box.Text);
                box.Text = name;
                form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void NewAndEditCategory_OpenTheCategoryForm_OkCreatesUnderOrRenamesTheSelected_CancelChangesNothing()
        {
            var tree = Load(Contact);
            var seen = new List<string>();

            // Choosing New Category from the context menu on Customers creates Partners under it,
            // owned by Me, and selects the new node.
            AnswerForm(seen, "Partners", "OK");
            Popup("Customers").First(i => i.Text == "New Category").PerformClick();
            Assert.Equal("Partners", tree.SelectedNode.Text);
            // Cancel on a new category creates nothing, so no Leads appears.
            AnswerForm(seen, "Leads", "Cancel");
            Panel.ClickItem(ItemButtonType.Category);
            Select("VIP");
            AnswerForm(seen, "Wholesale", "OK");
            Panel.ClickItem(ItemButtonType.EditCategory);
            AnswerForm(seen, "Lost", "Cancel");
            // Double-clicking opens the edit form on the selected category, now Wholesale; Cancel
            // keeps the name, so Lost never appears.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { EventArgs.Empty });

            Assert.Equal(new[] { "New Category: ", "New Category: ", "Edit Category: VIP", "Edit Category: Wholesale" }, seen);
            Assert.Equal("All Categories(Customers(Partners,Prospects,Wholesale),Public,Suppliers)", Shape(tree.Nodes));
            var partners = Server.Categories.Values.Single(c => c.Name == "Partners");
            Assert.Equal(new object[] { Customers, Me }, new object[] { partners.ParentId, partners.OwnerId });
            Assert.Equal("Wholesale", Server.Categories[Vip].Name);
            // The starting six categories plus Partners make 7, which confirms that neither Leads
            // nor a second category was created.
            Assert.Equal(7, Server.Categories.Count);
        }

        [Fact]
        public void Delete_RefusesAnotherOwnersSubtree_Asks_DeletesAndFollows_ReportsLinkedAndFailed()
        {
            // A child owned by another user makes the Customers subtree undeletable. The refusal
            // is MSG_CANNOT_DELETE_CATEGORY naming both categories, with no prompt first.
            Server.AddCategory("Their Leads", Customers, Guid.NewGuid());
            Link(Vip, Contact, EntityRelationType.PrimaryLink);
            var tree = Load(Contact);

            Select("Customers");
            Panel.ClickItem(ItemButtonType.Remove);
            Select("Suppliers");
            // No keeps Suppliers on the server; the Yes that follows deletes it, and each attempt
            // records its own prompt.
            Answer = DialogResult.No;
            Panel.ClickItem(ItemButtonType.Remove);
            Assert.True(Server.Categories.ContainsKey(Suppliers));
            Answer = DialogResult.Yes;
            Panel.ClickItem(ItemButtonType.Remove);
            Assert.False(Server.Categories.ContainsKey(Suppliers));
            Select("VIP");
            // VIP is still linked to the contact, so the server throws EntityReferenceException
            // after the prompt, and MSG_INVAILD_DELETE is shown.
            Panel.ClickItem(ItemButtonType.Remove);
            // Prospects is removed straight from the dictionary, which raises no event, so the
            // tree still shows it. Deleting it then makes the server throw KeyNotFoundException,
            // reported as MSG_NO_DELETE_CATEGORY.
            Server.Categories.Remove(Prospects);
            Select("Prospects");
            Panel.ClickItem(ItemButtonType.Remove);

            Assert.Equal("All Categories(Customers(Prospects,Their Leads,VIP),Public)", Shape(tree.Nodes));
            Assert.Equal(new[]
            {
                Message(LanguageConstant.MSG_CANNOT_DELETE_CATEGORY, "Their Leads", "Customers"),
                Message(LanguageConstant.MSG_REMOVE_ITEM, "category", "Suppliers"),
                Message(LanguageConstant.MSG_REMOVE_ITEM, "category", "Suppliers"),
                Message(LanguageConstant.MSG_REMOVE_ITEM, "category", "VIP"),
                Message(LanguageConstant.MSG_INVAILD_DELETE, "category"),
                Message(LanguageConstant.MSG_REMOVE_ITEM, "category", "Prospects"),
                Message(LanguageConstant.MSG_NO_DELETE_CATEGORY, "category"),
            }, Messages);
        }
    }
}
