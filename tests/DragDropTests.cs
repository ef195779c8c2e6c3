/*
 * Drives the PanelTest category tree through simulated drags, drops, context-menu pastes and one
 * drag-out. It then checks the server's categories and relations, the recorded prompts and the
 * last HostModule action. Drag finds a node's on-screen point, builds a DataObject and calls
 * Control's protected OnDragOver and OnDragDrop by reflection, so the tree's own overrides run
 * without a mouse. The effect set during drag-over is returned, while a drop is judged by its side
 * effects. Module reads the newest entry of HostModule.Performed, which the base constructor
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Documents.DocumentDepot.EventArgs;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.Client.Framework.Main.BusinessPanel.DragItems;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Framework.Windows.DragItems;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace PELDEBEX.Client.Entity.Tests
{
    public class DragDropTests : PanelTest
    {
        /// <summary>Drags the item over the named node, and drops it there with dropAs; gives the drop effect shown.</summary>
        private DragDropEffects Drag(object item, string target, DragDropEffects dropAs = DragDropEffects.None)
        {
            var tree = Panel.CtrlTreeView;
            var bounds = Node(tree, target).Bounds;
            // The point is 5 pixels inside the node's left edge at its vertical middle. For bounds
            // at Left 20, Top 32 and Height 16, that gives client point (25, 40), converted to
            // screen coordinates because DragEventArgs carries screen positions.
            var screen = tree.PointToScreen(new Point(bounds.Left + 5, bounds.Top + bounds.Height / 2));
            var data = new DataObject();
            data.SetData(item);
            // All lacks Link, so Link is added to the allowed effects. Effect starts at None, so
            // whatever the handler sets is what Drag returns.
            var over = new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All | DragDropEffects.Link, DragDropEffects.None);
            Raise(tree, "OnDragOver", over);
            // The drop is raised whenever dropAs is given, even if drag-over showed None, so the
            // drop handler's own checks and prompts are exercised too.
            if (dropAs != DragDropEffects.None)
                Raise(tree, "OnDragDrop", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All | DragDropEffects.Link, dropAs));
            return over.Effect;
        }

        private static void Raise(Control control, string method, EventArgs args) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });

        /// <summary>
        /// Tree nodes are CategoryItem instances, found here by the category's name. With a
        /// duplicate name, the depth-first first match is returned.
        /// </summary>
        private CategoryItem Item(Guid id) => (CategoryItem)Node(Panel.CtrlTreeView, CategoryDB.CategoryFromCategoryId(id).CategoryName);

        private HostModule Module => HostModule.Performed.Last();

        [Fact]
        public void MoveCategory_RefusesSelfDescendantRoot_SharingOwnerAndDuplicate_AsksThenMoves()
        {
            // Sets up a category owned by another user, a second VIP under Suppliers for a
            // duplicate name, and Public shared with someone.
            var theirs = Server.AddCategory("Their Leads", Root, Guid.NewGuid());
            Server.AddCategory("VIP", Suppliers, Me);
            Server.Categories[Public].SharedToUsers.Add(Guid.NewGuid());
            var tree = Load(Contact);
            EntityDragItem Dragged(Guid id) => new EntityDragItem(EntityType.Category, Item(id));

            // Drag-over shows None when Customers is dragged onto itself or onto its own child
            // Prospects.
            Assert.Equal(DragDropEffects.None, Drag(Dragged(Customers), "Customers"));
            Assert.Equal(DragDropEffects.None, Drag(Dragged(Customers), "Prospects"));
            // The root shows Link, yet the drop is refused with the first message, insufficient
            // privilege, and the final shape shows that Prospects never moved there.
            Assert.Equal(DragDropEffects.Link, Drag(Dragged(Prospects), "All Categories", DragDropEffects.Link));
            // Prospects is shared only for this drop, which is refused with the shared-used
            // message. The share is cleared so that the last drop can move it.
            Server.Categories[Prospects].SharedToUsers.Add(Guid.NewGuid());
            Drag(Dragged(Prospects), "Public", DragDropEffects.Link);
            Server.Categories[Prospects].SharedToUsers.Clear();
            // The category owned by another user and the duplicate VIP are both refused, each with
            // its own message.
            Drag(Dragged(theirs), "Suppliers", DragDropEffects.Link);
            Drag(Dragged(Vip), "Suppliers", DragDropEffects.Link);
            // Answering No to the plain move prompt keeps Prospects under Customers. The Yes to
            // the shared-category prompt makes the drop to Public the only move, and each of the
            // six drops leaves exactly one message.
            Answer = DialogResult.No;
            Drag(Dragged(Prospects), "Suppliers", DragDropEffects.Link);
            Answer = DialogResult.Yes;
            Drag(Dragged(Prospects), "Public", DragDropEffects.Link);

            Assert.Equal(Public, Server.Categories[Prospects].ParentId);
            Assert.Equal("All Categories(Customers(VIP),Public(Prospects),Suppliers(VIP),Their Leads)", Shape(tree.Nodes));
            Assert.Equal(new[]
            {
                Message(LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE),
                Message(LanguageConstant.MSG_MOVE_SHARED_USED_CATEGORY, "Prospects", "Public"),
                Message(LanguageConstant.MSG_SHARE_INSUFFICIENT_PRIVILEGE, "category", "Their Leads"),
                Message(LanguageConstant.MSG_MOVE_DUPLICATE_CATEGORY, "category", "VIP", "Suppliers"),
                Message(LanguageConstant.MSG_MOVE_CATEGORY, "category", "Prospects", "category", "Suppliers"),
                Message(LanguageConstant.MSG_MOVE_SHARED_CATEGORY, "category", "Prospects", "Public"),
            }, Messages);
        }

        [Fact]
        public void DroppedItems_CopyLinks_CutMoves_RestrictedTargetAndRootRefuse()
        {
            var account = new EntityItem(EntityType.Account, Guid.NewGuid(), "Acme");
            var file = new EntityItem(EntityType.File, Guid.NewGuid(), "Project X");
            Server.Entities.AddRange(new[] { account, file });
            // The contact starts with a PrimaryLink to Customers, the file has a PrimaryLink to
            // the account, and Suppliers is shared.
            Link(Customers, Contact, EntityRelationType.PrimaryLink);
            Server.Relations.Add(new EntityRelationItem(EntityType.File, file.Id, EntityType.Account, account.Id, EntityRelationType.PrimaryLink));
            Server.Categories[Suppliers].SharedToUsers.Add(Guid.NewGuid());
            Load(Contact);
            var checking = new List<bool>();
            // Records the tree's IfChecking flag each time a new link is announced, to show which
            // drops link while the tree is in its checking state.
            LinkEventHandler whileLinking = (s, e) => checking.Add(Panel.CtrlTreeView.IfChecking);
            EntityRelationEvents.NewLink += whileLinking;
            try
            {
                // A plain drop onto Public and a paste through Suppliers' popup each add an
                // account PrimaryLink, announced with IfChecking true. The account dropped on the
                // root adds nothing.
                Drag(new EntityDragItem(EntityType.Account, account), "Public", DragDropEffects.Link);
                Facade.SetClipBoardObject(new EntityDragItem(EntityType.Account, account));
                Popup("Suppliers").First(i => i.Text == "1 account").PerformClick();
                Drag(new EntityDragItem(EntityType.Account, account), "All Categories", DragDropEffects.Link);
                // With the contact's Move right removed, its drop onto shared Suppliers adds no
                // link. Together with the root drop, this accounts for the two privilege messages.
                Server.Rights.Remove((EntityType.Contact, AccessRight.Move));
                Drag(new EntityDragItem(EntityType.Contact, Contact), "Suppliers", DragDropEffects.Link);
                // Each cut drop removes the dragged item's link to its ParentEntityItem and links
                // it to the target, announced with IfChecking false. The contact thus ends up only
                // under Prospects, and the file's own links end up as just Public.
                Drag(new EntityDragItem(EntityType.Contact, Contact) { DragDropAction = DragDropAction.Cut, SrcEntity = Item(Customers),
                    ParentEntityItem = Item(Customers), ParentRelation = EntityRelationType.PrimaryLink }, "Prospects", DragDropEffects.Link);
                Drag(new EntityDragItem(EntityType.Account, account) { DragDropAction = DragDropAction.Cut, SrcEntity = file,
                    ParentEntityItem = file, ParentRelation = EntityRelationType.PrimaryLink }, "Prospects", DragDropEffects.Link);
                Drag(new EntityDragItem(EntityType.File, file) { DragDropAction = DragDropAction.Cut, SrcEntity = Contact,
                    ParentEntityItem = Contact, ParentRelation = EntityRelationType.PrimaryLink }, "Public", DragDropEffects.Link);
            }
            finally
            {
                EntityRelationEvents.NewLink -= whileLinking;
            }

            // Five links are announced, only the two non-cut ones while IfChecking is set, and the
            // flag is off again afterwards.
            Assert.Equal(new[] { true, true, false, false, false }, checking);
            Assert.False(Panel.CtrlTreeView.IfChecking);
            Assert.Equal(new[] { Public, Suppliers, Prospects }, EntityRelationDB.ListAllIds(EntityType.Account, account.Id, EntityType.Category, EntityRelationType.PrimaryLink));
            Assert.Equal(new[] { Prospects }, EntityRelationDB.ListAllIds(EntityType.Contact, Contact.Id, EntityType.Unknown, EntityRelationType.PrimaryLink));
            Assert.Equal(new[] { Public }, EntityRelationDB.ListAllIds(EntityType.File, file.Id, EntityType.Unknown, EntityRelationType.PrimaryLink));
            Assert.Equal(new[] { Message(LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE), Message(LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE) }, Messages);
        }

        [Fact]
        public void DocumentsNotesAndScans_DroppedOrPasted_ReachTheirModules_WithEffectsFromTheDrag()
        {
            Load(Contact);
            // Drag-over turns the allowed actions into effects: the document's Copy|Cut shows
            // Move|Copy, and the note's Paste|Cut shows Move|Link.
            var document = new DragItem<DepotItem>(new[] { new DepotItem() }, DragDropAction.Copy | DragDropAction.Cut);
            var note = new DragItem<NoteListView>(new[] { new NoteListView() }, DragDropAction.Paste | DragDropAction.Cut);

            // A Copy drop of a document sends NewDocument with the drag item, the VIP node, its
            // name as caption and Shown true. A Move drop sends MoveDocument instead.
            Assert.Equal(DragDropEffects.Move | DragDropEffects.Copy, Drag(document, "VIP", DragDropEffects.Copy));
            Assert.Equal(new object[] { FollowupAction.NewDocument, document, Item(Vip), "VIP", true },
                new[] { Module.Action, ((AssociateEventArgs)Module.Args).Data, ((AssociateEventArgs)Module.Args).Target, ((AssociateEventArgs)Module.Args).Caption, Module.Shown });
            Drag(document, "VIP", DragDropEffects.Move);
            Assert.Equal(FollowupAction.MoveDocument, Module.Action);
            // Outlook attachments and OLE files show only Copy, yet a Copy drop still sends
            // MoveDocument with the VIP node as target.
            foreach (var file in new object[] { new OutlookAttachmentDragItem(), new OleFileDragItem() })
            {
                Assert.Equal(DragDropEffects.Copy, Drag(file, "VIP", DragDropEffects.Copy));
                Assert.Equal(new object[] { FollowupAction.MoveDocument, file, Item(Vip) },
                    new[] { Module.Action, ((AssociateEventArgs)Module.Args).Data, ((AssociateEventArgs)Module.Args).Target });
            }
            // A scan dropped with Link also goes out as MoveDocument to VIP.
            Drag(new DragItem<NewScanEventArgs>(new[] { new NewScanEventArgs() }, DragDropAction.Copy), "VIP", DragDropEffects.Link);
            Assert.Equal(new object[] { FollowupAction.MoveDocument, Item(Vip) }, new object[] { Module.Action, ((AssociateEventArgs)Module.Args).Target });
            // A Link drop of a note sends NewNote with the item's full Paste|Cut action and the
            // VIP entity as target. After a Move drop, the action reads just Cut.
            Assert.Equal(DragDropEffects.Move | DragDropEffects.Link, Drag(note, "VIP", DragDropEffects.Link));
            Assert.Equal(new object[] { FollowupAction.NewNote, DragDropAction.Paste | DragDropAction.Cut, Item(Vip).Entity },
                new object[] { Module.Action, ((PasteEventArgs<NoteListView>)Module.Args).DragItem.DragDropAction, ((PasteEventArgs<NoteListView>)Module.Args).Target });
            Drag(note, "VIP", DragDropEffects.Move);
            Assert.Equal(DragDropAction.Cut, ((PasteEventArgs<NoteListView>)Module.Args).DragItem.DragDropAction);
            // A copy-only note shows None and no drop is raised, so the newest action still
            // belongs to the NoteModule.
            Assert.Equal(DragDropEffects.None, Drag(new DragItem<NoteListView>(new[] { new NoteListView() }, DragDropAction.Copy), "VIP"));
            Assert.Equal(typeof(NoteModule), Module.GetType());
            // A copy-only roster shows Link, and dropping it sends NewRoster to a RosterModule
            // with the VIP entity.
            var roster = new DragItem<RosterListView>(new[] { new RosterListView() }, DragDropAction.Copy);
            Assert.Equal(DragDropEffects.Link, Drag(roster, "VIP", DragDropEffects.Link));
            Assert.Equal(new object[] { typeof(RosterModule), FollowupAction.NewRoster, roster, Item(Vip).Entity },
                new object[] { Module.GetType(), Module.Action, ((PasteEventArgs<RosterListView>)Module.Args).DragItem, ((PasteEventArgs<RosterListView>)Module.Args).Target });

            // Pasting a Copy|Cut document offers Share To and Copy To, each with the item count.
            // Copy To sends NewDocument, and Share To sends PasteLocalDocument.
            Facade.SetClipBoardObject(document);
            var menu = Popup("Prospects");
            Assert.Equal(new[] { "Share To 1 document", "Copy To 1 document" }, menu.Select(i => i.Text).Where(t => t.Contains("To ")));
            menu.First(i => i.Text == "Copy To 1 document").PerformClick();
            Assert.Equal(new object[] { FollowupAction.NewDocument, Item(Prospects) }, new object[] { Module.Action, ((AssociateEventArgs)Module.Args).Target });
            Popup("Prospects").First(i => i.Text == "Share To 1 document").PerformClick();
            Assert.Equal(new object[] { FollowupAction.PasteLocalDocument, Item(Prospects) }, new object[] { Module.Action, ((AssociateEventArgs)Module.Args).Target });
            // With Cut alone, the popup offers Move To but no Copy To, and Move To sends
            // MoveDocument.
            document.DragDropAction = DragDropAction.Cut;
            Facade.SetClipBoardObject(document);
            menu = Popup("Prospects");
            menu.First(i => i.Text == "Move To 1 document").PerformClick();
            Assert.Equal(FollowupAction.MoveDocument, Module.Action);
            Assert.DoesNotContain(menu, i => i.Text.StartsWith("Copy To"));
        }

        [Fact]
        public void NewMailingList_OpensContactCentersWithThePanelsCategory()
        {
            Server.AllowSystemConfig = true;
            // Clicking NewContact records no module action. The mailing-list flag is turned off
            // only after the popup is built, and its item still works.
            Global.Global.ShowPortfolioMailingList = true;
            Load(Contact);
            Panel.ClickItem(ItemButtonType.NewContact);
            Assert.Empty(HostModule.Performed);
            var menu = Popup("VIP");
            Global.Global.ShowPortfolioMailingList = false;

            menu.First(i => i.Text == "New Mailing List").PerformClick();

            // The click opens ContactCentersModule with action New, VIP's id and Shown true.
            Assert.Equal(new object[] { typeof(ContactCentersModule), "New", Vip, true },
                new object[] { Module.GetType(), Module.Action, ((IdEventArgs)Module.Args).Id, Module.Shown });
        }

        [Fact]
        public void DragACategoryOut_HoldsItsNameAndTheCategory()
        {
            var tree = Load(Contact);

            // Dragging the VIP node out gives data with the name as string text and an
            // EntityDragItem of type Category holding only VIP.
            var data = Panel._DragItem(tree, new StartDragEventArgs((Node)Node(tree, "VIP")));

            Assert.Equal("VIP", data.GetData(DataFormats.StringFormat));
            var dragged = (EntityDragItem)data.GetData(typeof(EntityDragItem));
            Assert.Equal(new object[] { EntityType.Category, Vip }, new object[] { dragged.EntityType, dragged.Entities.Single().Id });
        }
    }
}
