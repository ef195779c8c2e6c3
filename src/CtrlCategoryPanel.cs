/*
 * Shows the category hierarchy as a tree panel. A context menu lets the user create, edit, move
 * and delete categories, and single category nodes accept dropped entities, documents, notes,
 * rosters and scans. When the panel is bound to a parent entity, each node's check box mirrors a
 * primary link between that entity and the category, and checking or unchecking a node writes or
 * deletes that link after the user confirms. Global entity and relation events, marshalled to the
 * UI thread, keep the tree in step with changes made elsewhere; they are subscribed in the
 * constructor and removed in Dispose. The _raiseNodeCheckEvent flag separates check changes made
 * by code from changes made by the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using DevExpress.XtraBars;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Common;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Documents.DocumentDepot.EventArgs;
using PELDEBEX.Client.Framework.Entity.EntityPanel.Types;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.Client.Framework.Main.BusinessPanel.DragItems;
using PELDEBEX.Client.Framework.ModuleMetaData;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Framework.Windows.DragItems;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Utilities;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using ObjectEntity = PELDEBEX.ServerCluster.Object.Entity;
using ClientEntity = PELDEBEX.Library.ClientLibrary.Entity;
using Shared = PELDEBEX.Client.Access.Cache.Shared;

namespace PELDEBEX.Client.Entity
{
    /// <summary>
    /// Category tree panel. CtrlTreeViewPanel supplies CtrlTreeView, Facade and PanelMenus, and
    /// calls the protected and public overrides below (_LoadItems, _SetButtons, _CheckItems and the
    /// rest). IMultiSelect adds the two multi-selection properties that _CheckItems reads.
    /// </summary>
    public class CtrlCategoryPanel : CtrlTreeViewPanel, IMultiSelect
    {
        /// <summary>
        /// One static logger is shared by every instance; it is named after the declaring type,
        /// found through reflection.
        /// </summary>
        private static readonly ILogger Logger = PELDEBEX.Utils.Common.AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// The eight menu buttons whose ItemClick goes to barButtonItem_Click. _ClickItem and
        /// _RaiseItemStateChanged look buttons up by the ItemButtonType stored in their Tag. The
        /// list is built in InitializeCtrls, so that method must run before InitializeEvents
        /// iterates over it.
        /// </summary>
        private List<BarButtonItem> _editItemList;
        /// <summary>
        /// Backing delegate for FullyPainted, kept explicit so that WndProc can invoke it directly.
        /// </summary>
        private EventHandler _fullyPainted;
        /// <summary>
        /// Set on the first WM_PAINT, so FullyPainted is raised at most once in the lifetime of the
        /// control.
        /// </summary>
        private bool _isPainted;
        /// <summary>
        /// True while this class checks or unchecks a node in reaction to a relation event. Both
        /// check handlers then return at once, so the change is neither confirmed with the user nor
        /// written back as a relation.
        /// </summary>
        private bool _raiseNodeCheckEvent;

        /// <summary>
        /// Raised once, after the control has handled its first paint message.
        /// </summary>
        public event EventHandler FullyPainted
        {
            add { _fullyPainted += value; }
            remove { _fullyPainted -= value; }
        }

        /// <summary>
        /// The base WndProc runs first, so the first paint has been processed before subscribers
        /// are notified. Later WM_PAINT messages skip the event because _isPainted is already true.
        /// Subscribers receive null event args.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == (int)WM.WM_PAINT && !_isPainted)
            {
                _isPainted = true;
                _fullyPainted?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Backing field for Comparer, which is set once in InitializeCtrls.
        /// </summary>
        private CategoryComparer _comparer;

        /// <summary>
        /// The order matters. InitializeComponent creates the bar items. InitializeCtrls tags them
        /// and fills _editItemList. InitializeEvents iterates that list to hook the click handlers.
        /// The drag registrations come last.
        /// </summary>
        public CtrlCategoryPanel(IMultiPanel parent) : base(parent)
        {
            InitializeComponent();

            InitializeCtrls();
            InitializeEvents();
            InitializeDragEvents();
        }

        /// <summary>
        /// Layout is suspended while icons, tags, the comparer and the context menu are set up. The
        /// finally block resumes layout even if a step throws.
        /// </summary>
        private void InitializeCtrls()
        {
            SuspendLayout();
            try
            {
                BarManager1.Images = ControlIconList.ImageList;
                MenuItemEdit.ImageIndex = ControlIconList.Edit;
                mniRemove.ImageIndex = ControlIconList.Remove;
                mniNewBulkEmail.ImageIndex = ControlIconList.BulkEmail;
                mniNewBulkSMS.ImageIndex = ControlIconList.SMS;
                mniNewNote.ImageIndex = ControlIconList.Note;
                bbmNewContact.ImageIndex = ControlIconList.Contact;

                mniPaste.ImageIndex = ControlIconList.Paste;
                mniPasteLocal.ImageIndex = ControlIconList.CopyLocal;
                mniBulkEmailAnalytics.ImageIndex = ControlIconList.BulkEmail;

                // This comparer orders the cloned category tree that _LoadItems builds, in
                // ascending order.
                Comparer = new CategoryComparer();
                Comparer.SortOrder = SortOrder.Ascending;

                // Each Tag is an ItemButtonType, and every button in _editItemList gets a
                // different one, so tag lookups in _ClickItem and _RaiseItemStateChanged find a
                // single button.
                MenuItemAdd.Tag = ItemButtonType.Category;
                MenuItemEdit.Tag = ItemButtonType.EditCategory;
                mniRemove.Tag = ItemButtonType.Remove;
                mniNewBulkEmail.Tag = ItemButtonType.NewBulkEmail;
                mniNewBulkSMS.Tag = ItemButtonType.NewBulkSMS;
                mniNewNote.Tag = ItemButtonType.NewNote;
                bbmNewContact.Tag = ItemButtonType.NewContact;
                mniBulkEmailAnalytics.Tag = ItemButtonType.BulkEmailAnalytics;

                // mniPaste and mniPasteLocal are not in this list; barItem_ItemClick handles them.
                // mniBulkEmailAnalytics is in the list and is also wired to barItem_ItemClick.
                // barButtonItem_Click has no branch for it, so only barItem_ItemClick acts on its
                // clicks.
                _editItemList = new List<BarButtonItem>
                {
                    MenuItemAdd,
                    MenuItemEdit,
                    mniRemove,
                    mniNewBulkEmail,
                    mniNewBulkSMS,
                    mniNewNote,
                    bbmNewContact,
                    mniBulkEmailAnalytics,
                };

                BarManager1.SetPopupContextMenu(CtrlTreeView, PopMenu);
                // A selected node in an unfocused tree is drawn in the same color as a checked
                // node.
                CtrlTreeView.SelectedNoFocusBackColor = CtrlTreeView.CheckedBackColor;

                // Replaces the English captions set in InitializeComponent with localized ones.
                SetLocalization();
            }
            finally
            {
                ResumeLayout(false);
            }
        }

        private void InitializeEvents()
        {
            CtrlTreeView.NodeDrag += DragItem;
            CtrlTreeView.BeforeCheck += CtrlTreeView_BeforeCheck;
            CtrlTreeView.AfterCheck += CtrlTreeView_AfterCheck;
            CtrlTreeView.OpenEntities += CtrlTreeView_OpenEntities;
            CtrlTreeView.DeleteEntities += CtrlTreeView_DeleteEntities;

            // The buttons hooked here are exactly those in _editItemList, so adding a button to
            // that list also routes its clicks to barButtonItem_Click.
            foreach (BarButtonItem btn in _editItemList)
            {
                btn.ItemClick += barButtonItem_Click;
            }

            mniPaste.ItemClick += barItem_ItemClick;
            mniPasteLocal.ItemClick += barItem_ItemClick;
            mniBulkEmailAnalytics.ItemClick += barItem_ItemClick;

            PopMenu.BeforePopup += PopMenu_BeforePopup;

            // These are static events. They keep the panel reachable until Dispose unsubscribes
            // them, and they can arrive on worker threads, which is why each handler checks
            // InvokeRequired.
            EntityItemEvents.UpdateEntityItem += EntityItemEvents_UpdateEntityItem;
            EntityItemEvents.MoveEntityItem += EntityItemEvents_MoveEntityItem;
            EntityItemEvents.AddEntityItem += EntityItemEvents_AddEntityItem;
            EntityItemEvents.RemoveEntityItem += EntityItemEvents_RemoveEntityItem;
            EntityRelationEvents.NewLink += EntityRelationEvents_NewLink;
            EntityRelationEvents.RemoveLink += EntityRelationEvents_RemoveLink;

            LanguageService.LanguageChanged += LanguageService_LanguageChanged;
            Logger.LogDebug("CtrlCategoryPanel InitializeEvents Complete");
        }

        /// <summary>
        /// Registers one pair of callbacks per drag-item type and action: an effect callback that
        /// decides the cursor, and a drop callback that acts. Calls without a DragDropAction
        /// argument register that type's default action. Entity drags, both default and Cut, go to
        /// OnDropTargetDrop, which picks its behaviour from the item's action flags. Outlook
        /// attachments and OLE files share one handler. Depot items map Copy to a new document,
        /// Paste to a local copy, and Cut to a move.
        /// </summary>
        private void InitializeDragEvents()
        {
            Facade.AddSupportedDrop(CtrlTreeView, typeof(EntityDragItem), 10, null, null, OnDroptargetDropEffect, OnDropTargetDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(EntityDragItem), DragDropAction.Cut, 10, null, null, OnDroptargetDropEffect,
                OnDropTargetDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(OutlookAttachmentDragItem), DragDropAction.Copy, 10, ItemName.Document, ItemName.DocumentPlural,
                FileDroptargetDropEffect, OutlookAttachmentDroptargetDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(OleFileDragItem), DragDropAction.Copy, 10, ItemName.Document, ItemName.DocumentPlural,
                FileDroptargetDropEffect, OutlookAttachmentDroptargetDrop);

            // The item names are lower-cased with ?. so that a missing localized name passes null
            // instead of throwing.
            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<DepotItem>), DragDropAction.Copy, 10, ItemName.Document?.ToLower(),
                ItemName.DocumentPlural?.ToLower(), OnDocumentDepotDropEffect,
                OnDocumentDepotDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<DepotItem>), DragDropAction.Paste, 10, ItemName.Document?.ToLower(),
                ItemName.DocumentPlural?.ToLower(), OnDocumentDepotDropEffect,
                OnPasteLocalDocumentDepotDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<DepotItem>), DragDropAction.Cut, 10, ItemName.Document?.ToLower(),
                ItemName.DocumentPlural?.ToLower(), OnDocumentDepotDropEffect,
                OnMoveDocumentDepotDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<NoteListView>), 10, ItemName.Note?.ToLower(), ItemName.NotePlural?.ToLower(),
                OnDropTargetNoteDropEffect, OnNoteDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<NoteListView>), DragDropAction.Cut, 10, ItemName.Note?.ToLower(),
                ItemName.NotePlural?.ToLower(), OnDropTargetNoteDropEffect, OnMoveNoteDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<RosterListView>), 10, ItemName.Roster?.ToLower(),
                ItemName.RosterPlural?.ToLower(), RosterDropTargetDropEffect,
                OnDropTargetRosterDrop);

            Facade.AddSupportedDrop(CtrlTreeView, typeof(DragItem<NewScanEventArgs>), 10, ItemName.Scan?.ToLower(),
                ItemName.ScanPlural?.ToLower(), OnDropTargetScanDropEffect,
                OnDropTargetScanDrop);
        }

        /// <summary>
        /// Runs just before the context menu opens and refines the visibility that
        /// SetButtonProperties already set, using the node under the mouse and the clipboard. If no
        /// node is under the mouse it returns at once and the earlier visibility stands. Any
        /// exception is logged and the menu still opens.
        /// </summary>
        private void PopMenu_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // MousePosition is in screen coordinates; FindTreeNode resolves it to the node under
            // the cursor.
            var selected = Common.FindTreeNode(CtrlTreeView, MousePosition.X, MousePosition.Y, true);
            if (selected == null)
                return;

            try
            {
                var param = new TreeViewParam(selected);
                var strCaption = Facade.GetPasteText(CtrlTreeView, param);
                // Only a DragItem<DepotItem> counts here. Any other clipboard content gives null
                // and falls into the plain paste caption below.
                var objDragItem = GetClipBoardObject();

                // Paste needs three things: the panel allows paste, the facade can supply a paste
                // caption for this node (non-null), and the user may create categories.
                mniPaste.Visibility = PanelMenus.Paste && strCaption != null &&
                    Shared.PermissionDB.IsAuthorized(new OwnerEntity(EntityType.Category, Global.Global.LoginUserId),
                        AccessRight.Create)
                        ? BarItemVisibility.Always
                        : BarItemVisibility.Never;

                // With no depot item, the facade text is used, or the generic Paste text if that
                // is null. With a depot item, the Cut action gives "Move to <caption>" and any
                // other action gives "Share to <caption>".
                if (objDragItem == null)
                    mniPaste.Caption = strCaption ?? LanguageService.GetString(LanguageConstant.MENU_PASTE);
                else
                {
                    if (objDragItem.DragDropAction == DragDropAction.Cut)
                        mniPaste.Caption = LanguageService.GetString(LanguageConstant.MENU_MOVE_TO) + @" " + strCaption;
                    else
                        mniPaste.Caption = LanguageService.GetString(LanguageConstant.MENU_SHARE_TO) + @" " + strCaption;
                }

                // The Copy bit is tested with a bitwise AND, so an item whose actions are Copy|Cut
                // also shows the "Copy To" entry. The entry is only ever shown together with
                // Paste.
                mniPasteLocal.Visibility = mniPaste.Visibility == BarItemVisibility.Always &&
                    objDragItem != null &&
                    (objDragItem.DragDropAction & DragDropAction.Copy) > 0
                        ? BarItemVisibility.Always
                        : BarItemVisibility.Never;

                mniPasteLocal.Caption = LanguageService.GetString(LanguageConstant.MENU_COPY_TO) + @" " + strCaption;

                // Permissions are checked on the node under the mouse, while the selection counts
                // come from CtrlTreeView.SelectedNodes.
                var selectedItem = (CategoryItem)selected;

                // Edit requires exactly one selected node and update rights, and the selected node
                // must not be Nodes[0]. Comparing against Nodes[0] keeps the first top-level node
                // from being edited.
                MenuItemEdit.Visibility = PanelMenus.Edit && CtrlTreeView.SelectedNodes.Count == 1 &&
                    Shared.PermissionDB.IsAuthorized(selectedItem, AccessRight.Update) &&
                    CtrlTreeView.SelectedNode != CtrlTreeView.Nodes[0]
                        ? BarItemVisibility.Always
                        : BarItemVisibility.Never;

                // Remove accepts any non-empty selection but checks delete rights only on the node
                // under the mouse; the first top-level node is excluded in the same way as for
                // Edit.
                mniRemove.Visibility = PanelMenus.Delete && CtrlTreeView.SelectedNodes.Count != 0 &&
                    Shared.PermissionDB.IsAuthorized(selectedItem, AccessRight.Delete) &&
                    CtrlTreeView.SelectedNode != CtrlTreeView.Nodes[0]
                        ? BarItemVisibility.Always
                        : BarItemVisibility.Never;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "PELDEBEX.Client.Entity [CtrlCategoryPanel.PopMenu_BeforePopup]");
            }
        }

        /// <summary>
        /// Depth-first walk with an explicit stack over the item and all its descendants. It
        /// returns the name of the first category owned by someone other than the logged-in user.
        /// Example: with A (own) having children B (own) and C (foreign, "Sales"), C is pushed last
        /// and so popped first, and "Sales" is returned. Delete refuses to proceed whenever the
        /// result is non-empty.
        /// </summary>
        private string GetSharedCaption(CategoryItem item)
        {
            // check all sub categories: 
            // if a sub category or a item belongs to another user and is not empty, return it
            // return empty string

            Stack<CategoryItem> stack = new Stack<CategoryItem>();
            stack.Push(item);

            while (stack.Count != 0)
            {
                var c = stack.Pop();

                if (c.OwnerId != Global.Global.LoginUserId &&
                    !string.IsNullOrEmpty(c.Name))
                    return c.Name;

                foreach (CategoryItem child in c.Nodes)
                {
                    stack.Push(child);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the drag payload with two formats: the category's text for targets outside the
        /// application, and an EntityDragItem for the drop handlers registered in
        /// InitializeDragEvents.
        /// </summary>
        public override DataObject _DragItem(object sender, StartDragEventArgs e)
        {
            var objCategoryItem = (CategoryItem)e.Node;
            var dataObj = new DataObject();

            dataObj.SetData(DataFormats.StringFormat, objCategoryItem.ToString());

            var dragItem = new EntityDragItem(EntityType.Category, objCategoryItem);
            dataObj.SetData(dragItem);

            return dataObj;
        }

        /// <summary>
        /// Attachments and OLE files dropped on a category are passed to the Documents module as a
        /// MoveDocument action.
        /// </summary>
        private void OutlookAttachmentDroptargetDrop(object dropItem, IDragParam param)
        {
            OutlookFolderFileDrop(FollowupAction.MoveDocument, dropItem, param);
        }

        #region [ Drag Drop ]

        /// <summary>
        /// DestItem is the category node under the drop point. The &amp;&amp; binds tighter than
        /// ||, so the first branch runs when the action is exactly Cut, or when Shift is held and
        /// the Cut bit is set. Otherwise a set Copy bit takes the second branch. Example: Copy|Cut
        /// without Shift goes to PopMoveItemMenu. An item with neither bit set does nothing.
        /// </summary>
        private void OnDropTargetDrop(object dropItem, IDragParam param)
        {
            var dragItem = (EntityDragItem)dropItem;
            var nodeItem = (CategoryItem)((TreeViewParam)param).DestItem;

            if (dragItem.DragDropAction == DragDropAction.Cut ||
                ModifierKeys == Keys.Shift && (dragItem.DragDropAction & DragDropAction.Cut) > 0)
            {
                PopCopyItemMenu(dragItem, nodeItem);
            }
            else if ((dragItem.DragDropAction & DragDropAction.Copy) > 0)
            {
                PopMoveItemMenu(dragItem, nodeItem);
            }
        }

        /// <summary>
        /// Moves the dragged entities from their ParentEntityItem to toItem. File entities dropped
        /// on an Account or Contact target get a SecondaryLink relation; every other case keeps the
        /// relation the drag carried.
        /// </summary>
        private void PopCopyItemMenu(EntityDragItem draggedItem, CategoryItem toItem)
        {
            var entities = draggedItem.Entities;
            var parentRelation = draggedItem.EntityType == EntityType.File &&
                (toItem.EntityType == EntityType.Account || toItem.EntityType == EntityType.Contact)
                    ? EntityRelationType.SecondaryLink
                    : draggedItem.ParentRelation;

            // Accounts or contacts dragged out of a File source go through MoveEntityFromProject
            // and return. Dragged Files use MoveProjectToEntity, and everything else uses the
            // generic MoveEntity.
            if (draggedItem.SrcEntity.EntityType == EntityType.File)
            {
                if (draggedItem.EntityType == EntityType.Account || draggedItem.EntityType == EntityType.Contact)
                {
                    EntityRelation.MoveEntityFromProject(this, entities, draggedItem.ParentEntityItem, toItem,
                        parentRelation);
                    return;
                }
            }

            if (draggedItem.EntityType == EntityType.File)
            {
                EntityRelation.MoveProjectToEntity(this, entities, draggedItem.ParentEntityItem, toItem, parentRelation);
            }
            else
            {
                EntityRelation.MoveEntity(this, entities, draggedItem.ParentEntityItem, toItem, parentRelation);
            }
        }

        /// <summary>
        /// Both branches first apply the same guard. The target category is read from the server,
        /// and it counts as restricted when it is shared to any user or is the public category. The
        /// category root is always refused. A restricted target is refused unless the user has Move
        /// rights on the dragged entities. Categories are then re-parented, and other entities are
        /// linked to the target.
        /// </summary>
        private void PopMoveItemMenu(EntityDragItem draggedItem, CategoryItem toItem)
        {
            if (draggedItem.EntityType == EntityType.Category)
            {
                var itemRead = ServerProvider.Server.CategoryDB.Read(toItem.CategoryId);
                var publicCategory = ServerProvider.Server.CategoryDB.GetPublicCategory();
                // Evaluates as shared || (publicCategory != null && target is the public
                // category), so a missing public category only removes the second condition.
                var bRestrictMove = itemRead.SharedToUsers.Count != 0 || publicCategory != null &&
                    toItem.CategoryId == publicCategory.Id;

                if (toItem.CategoryId == Shared.CategoryDB.GetCategoryRoot().CategoryId ||
                    (bRestrictMove && !Shared.PermissionDB.IsAuthorized(draggedItem.Entities, AccessRight.Move)))
                {
                    PELDEBEXMessageBox.Show(this, LanguageService.GetString(LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE),
                        LanguageService.GetString(LanguageConstant.TITLE_ERROR), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Only the first dragged entity is moved as a category; any further dragged
                // entities are ignored here.
                var draggedItemCat = (CategoryItem)draggedItem.Entities[0];
                MoveCategory(draggedItemCat, toItem);
            }
            else
            {
                var itemRead = ServerProvider.Server.CategoryDB.Read(toItem.CategoryId);
                var publicCategory = ServerProvider.Server.CategoryDB.GetPublicCategory();
                var bRestrictMove = itemRead.SharedToUsers.Count != 0 || publicCategory != null &&
                    toItem.CategoryId == publicCategory.Id;

                if (toItem.CategoryId == Shared.CategoryDB.GetCategoryRoot().CategoryId ||
                    (bRestrictMove && !Shared.PermissionDB.IsAuthorized(draggedItem.Entities, AccessRight.Move)))
                {
                    PELDEBEXMessageBox.Show(this, LanguageService.GetString(LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE),
                        LanguageService.GetString(LanguageConstant.TITLE_ERROR), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Non-category entities are linked to the target category, not moved, through
                // InsertEntitiesAsChild.
                InsertEntitiesAsChild(toItem, draggedItem.Entities);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order, and each refusal returns with nothing changed. First
        /// the sharing rules must allow the move, then the user must own the dragged category, then
        /// no category with the same name may already sit under the target (GetCategoryId returns a
        /// non-empty Guid when one does). Last, the user must confirm, with a separate warning text
        /// when the target is shared. Failures from the server move are logged and reported.
        /// </summary>
        private void MoveCategory(CategoryItem categoryItemCaller, CategoryItem nodeItem)
        {
            if (!CategorySharing.IsMoveAllowed(categoryItemCaller.CategoryId, nodeItem.CategoryId))
            {
                PELDEBEXMessageBox.Show(this,
                    LanguageService.GetString(LanguageConstant.MSG_MOVE_SHARED_USED_CATEGORY,
                        categoryItemCaller.CategoryName, nodeItem.CategoryName), LanguageService.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (Global.Global.LoginUserId != categoryItemCaller.OwnerId)
            {
                PELDEBEXMessageBox.Show(this,
                    LanguageService.GetString(LanguageConstant.MSG_SHARE_INSUFFICIENT_PRIVILEGE, Config.EntityName.Category.ToLower(),
                        categoryItemCaller.CategoryName), LanguageService.GetString(LanguageConstant.TITLE_SHARE_ITEM),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (Shared.CategoryDB.GetCategoryId(categoryItemCaller.CategoryName, nodeItem.CategoryId) != Guid.Empty)
            {
                PELDEBEXMessageBox.Show(this,
                    LanguageService.GetString(LanguageConstant.MSG_MOVE_DUPLICATE_CATEGORY, Config.EntityName.Category.ToLower(),
                        categoryItemCaller.CategoryName, nodeItem.CategoryName), LanguageService.GetString(LanguageConstant.TITLE_MOVE_ITEM),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (CategorySharing.IsCategoryShared(nodeItem.CategoryId))
            {
                if (PELDEBEXMessageBox.Show(this,
                        LanguageService.GetString(LanguageConstant.MSG_MOVE_SHARED_CATEGORY, Config.EntityName.Category.ToLower(),
                            categoryItemCaller.CategoryName, nodeItem.CategoryName),
                        LanguageService.GetString(LanguageConstant.TITLE_MOVE_CATEGORY), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
            }
            else if (PELDEBEXMessageBox.Show(this,
                         LanguageService.GetString(LanguageConstant.MSG_MOVE_CATEGORY, Config.EntityName.Category.ToLower(),
                             categoryItemCaller.CategoryName, Config.EntityName.Category.ToLower(), nodeItem.CategoryName),
                         LanguageService.GetString(LanguageConstant.TITLE_MOVE_CATEGORY), MessageBoxButtons.YesNo,
                         MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                // The tree is not edited here; the category cache call does the move.
                Shared.CategoryDB.Move(this, categoryItemCaller.CategoryId, nodeItem.CategoryId);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "PELDEBEX.Client.Entity CtrlCategoryPanel.MoveCategory Exception");
                PELDEBEXMessageBox.Show(this, LanguageService.GetString(LanguageConstant.MSG_NO_MOVE_CATEGORY, Config.EntityName.Category.ToLower()),
                    LanguageService.GetString(LanguageConstant.TITLE_MOVE_CATEGORY), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// IfChecking is raised for the duration of the link insert and lowered in finally, so it
        /// is reset even when InsertEntityLinks throws.
        /// </summary>
        private void InsertEntitiesAsChild(CategoryItem toItem, IList<IEntityItem> items)
        {
            CtrlTreeView.IfChecking = true;
            try
            {
                EntityRelation.InsertEntityLinks(this, items, toItem);
            }
            finally
            {
                CtrlTreeView.IfChecking = false;
            }
        }

        #endregion

        #region [ DocumentDepot Drop ]

        /// <summary>
        /// Creates a fresh Documents module for each drop and asks it to perform func.
        /// AssociateEventArgs carries the dropped object, the target category and its name. The
        /// module's UI is then shown over the main form.
        /// </summary>
        private void OutlookFolderFileDrop(string func, object e, IDragParam m)
        {
            var nodeItem = (CategoryItem)((TreeViewParam)m).DestItem;
            var vwPanel = ModuleInfoCollection.InstanceOf()[ModuleNames.Documents].CreateModule();

            vwPanel
                .PerformAction(func, this,
                    new AssociateEventArgs(e, nodeItem, nodeItem.CategoryName, null, null));

            vwPanel.ShowUI(true, Global.Global.FrmMain, true);
        }

        /// <summary>
        /// Depot items dropped with Copy become new documents filed under the category.
        /// </summary>
        private void OnDocumentDepotDrop(object e, IDragParam m)
        {
            OutlookFolderFileDrop(FollowupAction.NewDocument, e, m);
        }

        /// <summary>
        /// The Paste action on depot items is forwarded as PasteLocalDocument.
        /// </summary>
        private void OnPasteLocalDocumentDepotDrop(object e, IDragParam m)
        {
            OutlookFolderFileDrop(FollowupAction.PasteLocalDocument, e, m);
        }

        /// <summary>
        /// Cut depot items are forwarded as MoveDocument.
        /// </summary>
        private void OnMoveDocumentDepotDrop(object e, IDragParam m)
        {
            OutlookFolderFileDrop(FollowupAction.MoveDocument, e, m);
        }

        #endregion

        #region [ Note Drop ]

        /// <summary>
        /// The destination entity is null when the parameter is not a TreeViewParam or has no
        /// DestItem; the note module gets that null as is. Objects that are not note drag items are
        /// ignored.
        /// </summary>
        private void OnNoteDrop(object e, IDragParam m)
        {
            var entity = (m as TreeViewParam)?.DestItem?.Entity;

            if (e is not DragItem<NoteListView> dragItem)
                return;

            Actions.PerformAction(ModuleNames.Note, FollowupAction.NewNote, this, new PasteEventArgs<NoteListView>(dragItem, entity));
        }

        /// <summary>
        /// Forces the Cut action onto the shared drag item before forwarding it, so the note module
        /// receives the same NewNote request but with a move action.
        /// </summary>
        private void OnMoveNoteDrop(object e, IDragParam m)
        {
            var entity = (m as TreeViewParam)?.DestItem?.Entity;

            if (e is not DragItem<NoteListView> dragItem)
                return;

            dragItem.DragDropAction = DragDropAction.Cut;
            Actions.PerformAction(ModuleNames.Note, FollowupAction.NewNote, this, new PasteEventArgs<NoteListView>(dragItem, entity));
        }

        #endregion

        #region [ Roster Drop ]

        /// <summary>
        /// Roster drops become a NewRoster action in the Roster module, with the category entity as
        /// the destination.
        /// </summary>
        private void OnDropTargetRosterDrop(object e, IDragParam m)
        {
            var entity = (m as TreeViewParam)?.DestItem?.Entity;

            if (e is not DragItem<RosterListView> dragItem)
                return;

            Actions.PerformAction(ModuleNames.Roster, FollowupAction.NewRoster, this, new PasteEventArgs<RosterListView>(dragItem, entity));
        }

        #endregion

        #region [ Scan Drop ]

        /// <summary>
        /// Scans follow the same path as OutlookFolderFileDrop with MoveDocument: a new Documents
        /// module receives the scan args with the target category.
        /// </summary>
        private void OnDropTargetScanDrop(object e, IDragParam m)
        {
            var nodeItem = (CategoryItem)((TreeViewParam)m).DestItem;
            var vwPanel = ModuleInfoCollection.InstanceOf()[ModuleNames.Documents].CreateModule();

            vwPanel
                .PerformAction(FollowupAction.MoveDocument, this,
                    new AssociateEventArgs(e, nodeItem, nodeItem.CategoryName, null, null));

            vwPanel.ShowUI(true, Global.Global.FrmMain, true);
        }

        #endregion

        #region [ Droptarget Drop Effect ]

        /// <summary>
        /// Returns None when the drop covers anything but exactly one node, when the target is the
        /// dragged entity itself, or when a dragged category contains the target (IfIncludes).
        /// Otherwise Shift with the Cut bit gives Move, and any other case gives Link. Only the
        /// first dragged entity is compared. Example: dragging category A onto A's grandchild
        /// yields None.
        /// </summary>
        private DragDropEffects OnDroptargetDropEffect(object dragItem, IDragParam param)
        {
            var dragObject = (EntityDragItem)dragItem;
            var treeParam = (TreeViewParam)param;
            var singleEntity = dragObject.Entities[0];
            var nodeItem = (CategoryItem)treeParam.DestItem;

            if (treeParam.Count != 1)
                return DragDropEffects.None;

            if (nodeItem.Entity.Equals(dragObject.Entities[0].Entity))
                return DragDropEffects.None;

            // Restricting dragging of a parent category to its descendants
            if (singleEntity.EntityType == EntityType.Category)
            {
                var draggedCategoryItem = (CategoryItem)singleEntity;

                if (CtrlTreeView.BindItemTree.IfIncludes(draggedCategoryItem, nodeItem))
                    return DragDropEffects.None;
            }

            if (ModifierKeys == Keys.Shift && (dragObject.DragDropAction & DragDropAction.Cut) > 0)
                return DragDropEffects.Move;

            return DragDropEffects.Link;
        }

        /// <summary>
        /// Files and attachments may be dropped as a copy on a single node only.
        /// </summary>
        private DragDropEffects FileDroptargetDropEffect(object dragItem, IDragParam param)
        {
            var treeParam = (TreeViewParam)param;

            if (treeParam.Count == 1)
                return DragDropEffects.Copy;

            return DragDropEffects.None;
        }

        /// <summary>
        /// Combines one effect per action bit, so the drag system can choose among them. Example:
        /// Cut|Copy yields Move|Copy, and Paste alone yields Link. Targeting more or fewer than one
        /// node yields None.
        /// </summary>
        private DragDropEffects OnDocumentDepotDropEffect(object dragItem, IDragParam param)
        {
            var treeParam = (TreeViewParam)param;
            var effect = DragDropEffects.None;

            if (treeParam.Count == 1)
            {
                var dropItem = (IDragItem)dragItem;

                if ((dropItem.DragDropAction & DragDropAction.Cut) > 0)
                    effect |= DragDropEffects.Move;

                if ((dropItem.DragDropAction & DragDropAction.Paste) > 0)
                    effect |= DragDropEffects.Link;

                if ((dropItem.DragDropAction & DragDropAction.Copy) > 0)
                    effect |= DragDropEffects.Copy;
            }

            return effect;
        }

        /// <summary>
        /// Same mapping as for depot items but without a Copy bit, so a note drag that carries only
        /// Copy gets None.
        /// </summary>
        private DragDropEffects OnDropTargetNoteDropEffect(object dragItem, IDragParam param)
        {
            var treeParam = (TreeViewParam)param;
            var effect = DragDropEffects.None;

            if (treeParam.Count == 1)
            {
                var dropItem = (IDragItem)dragItem;

                if ((dropItem.DragDropAction & DragDropAction.Cut) > 0)
                    effect |= DragDropEffects.Move;

                if ((dropItem.DragDropAction & DragDropAction.Paste) > 0)
                    effect |= DragDropEffects.Link;
            }

            return effect;
        }

        /// <summary>
        /// Rosters can be linked to exactly one node.
        /// </summary>
        private DragDropEffects RosterDropTargetDropEffect(object dragItem, IDragParam param)
        {
            var treeParam = (TreeViewParam)param;

            if (treeParam.Count == 1)
                return DragDropEffects.Link;

            return DragDropEffects.None;
        }

        /// <summary>
        /// Scans can be linked to exactly one node.
        /// </summary>
        private DragDropEffects OnDropTargetScanDropEffect(object dragItem, IDragParam param)
        {
            var treeParam = (TreeViewParam)param;

            if (treeParam.Count == 1)
                return DragDropEffects.Link;

            return DragDropEffects.None;
        }

        #endregion

        #region [ PopUp Menu Click Event Handler ]

        /// <summary>
        /// Replays the clipboard content as a drop on the selected node, so the handlers registered
        /// in InitializeDragEvents do the work. IDragItem content with the Cut action uses the Cut
        /// registration, and other IDragItem actions use the default one. File and attachment
        /// content uses the Copy registration. Anything else falls back to the default action.
        /// </summary>
        private void PasteFromClipboard()
        {
            var param = new TreeViewParam(CtrlTreeView.SelectedNode);
            var dragObj = Facade.GetClipBoardObject(CtrlTreeView, param);

            if (dragObj is IDragItem dragItem)
            {
                if (dragItem.DragDropAction == DragDropAction.Cut)
                    Facade.DoDropAction(CtrlTreeView, param, DragDropAction.Cut);
                else
                    Facade.DoDropAction(CtrlTreeView, param);
            }
            else if (dragObj is OleFileDragItem || dragObj is OutlookAttachmentDragItem)
            {
                Facade.DoDropAction(CtrlTreeView, param, DragDropAction.Copy);
            }
            else
                Facade.DoDropAction(CtrlTreeView, param);
        }

        /// <summary>
        /// Always forces the Copy action. For depot items this selects the Copy registration, which
        /// is OnDocumentDepotDrop and creates a new document.
        /// </summary>
        private void PasteLocalFromClipboard()
        {
            var param = new TreeViewParam(CtrlTreeView.SelectedNode);

            Facade.DoDropAction(CtrlTreeView, param, DragDropAction.Copy);
        }

        #endregion

        #region [ Tree View Event Handler ]

        /// <summary>
        /// NodeDrag handler: gives the drag an empty DataObject and a Link effect.
        /// </summary>
        private static void DragItem(TreeControl sender, StartDragEventArgs e)
        {
            var dataObj = new DataObject();
            e.Object = dataObj;
            e.Effect = DragDropEffects.Link;
        }

        /// <summary>
        /// The tree's open request reuses the Edit button path, so it obeys the same visibility and
        /// enabled rules as the menu entry.
        /// </summary>
        private void CtrlTreeView_OpenEntities(object sender, ISinglePanel panel, IList<IEntityItem> oParentEntities,
            IEntityItem oSelectItem, ItemType itemType, Item oItem)
        {
            if (MenuItemEdit.Visibility == BarItemVisibility.Always && MenuItemEdit.Enabled)
            {
                barButtonItem_Click(this, new ItemClickEventArgs(MenuItemEdit, null, MouseButtons.None));
            }
        }

        /// <summary>
        /// The tree's delete request goes through mniRemove only when that entry is visible and
        /// enabled, which ends in Delete.
        /// </summary>
        private void CtrlTreeView_DeleteEntities(object sender, ISinglePanel panel, IList<IEntityItem> oParentEntities,
            IEntityItem oSelectedEntity, ItemType itemType, Item oItem)
        {
            if (mniRemove.Visibility == BarItemVisibility.Always && mniRemove.Enabled)
            {
                barButtonItem_Click(this, new ItemClickEventArgs(mniRemove, null, MouseButtons.None));
            }
        }

        /// <summary>
        /// Only category updates are handled. Invoke is synchronous, so the raising thread waits
        /// until the UI thread has applied the update.
        /// </summary>
        private void EntityItemEvents_UpdateEntityItem(object sender, IEntityItem entity)
        {
            if (entity.EntityType != EntityType.Category)
                return;

            if (InvokeRequired)
            {
                Invoke(new UpdateEntityItemEventHandler(UpdateCategoryItem), sender, entity);
                return;
            }

            UpdateCategoryItem(sender, entity);
        }

        /// <summary>
        /// Records whether the updated category was the first selected entity before UpdateItem
        /// replaces the node. The node's name and path are refreshed from the event item. If the
        /// category was selected and the panel is visible, the returned node is selected again.
        /// </summary>
        private void UpdateCategoryItem(object sender, IEntityItem entity)
        {
            var item = (CategoryItem)entity;
            var selectedNodes = CtrlTreeView.SelectedEntities;
            var selected = (selectedNodes.Length == 0 ? Guid.Empty : selectedNodes[0].Id) == item.Id;

            var node = (CategoryItem)CtrlTreeView.UpdateItem(item);
            node.CategoryName = item.Name;
            node.Path = item.Path;

            var visible = IfVisible;

            if (selected && visible)
            {
                SelectItems(new []{node});
            }
        }

        /// <summary>
        /// Category moves are marshalled to the UI thread in the same way as updates.
        /// </summary>
        private void EntityItemEvents_MoveEntityItem(object sender, IEntityItem Entity, IEntityItem NewParentEntity)
        {
            if (Entity.EntityType != EntityType.Category)
                return;

            if (InvokeRequired)
            {
                Invoke(new MoveEntityItemEventHandler(MoveCategoryItem), sender, Entity, NewParentEntity);
                return;
            }

            MoveCategoryItem(sender, Entity, NewParentEntity);
        }

        /// <summary>
        /// Only added categories are handled, again marshalled to the UI thread.
        /// </summary>
        private void EntityItemEvents_AddEntityItem(object sender, IEntityItem entity, IEntityItem parentEntity)
        {
            if (entity.EntityType != EntityType.Category)
                return;

            if (InvokeRequired)
            {
                Invoke(new AddEntityItemEventHandler(AddCategoryItem), sender, entity, parentEntity);
                return;
            }

            AddCategoryItem(sender, entity, parentEntity);
        }

        /// <summary>
        /// Reads the added category from the cache by id instead of using the event object. When
        /// the event carries no parent, the parent comes from the cached item's ParentId. AddItem
        /// returns null when nothing was added; only a real addition in a visible panel selects the
        /// new item and raises a selection change.
        /// </summary>
        private void AddCategoryItem(object sender, IEntityItem entity, IEntityItem parentEntity)
        {
            var identity = new ObjectEntity(EntityType.Category, entity.Id);
            var add = (CategoryItem)Shared.CommonDB.GetEntityItem(identity);
            CategoryItem parent;

            if (parentEntity == null)
            {
                parent = Shared.CategoryDB.CategoryFromCategoryId(add.ParentId);
            }
            else
            {
                parent = (CategoryItem)parentEntity;
            }

            var added = CtrlTreeView.AddItem(add, parent) != null;
            var visible = IfVisible;

            if (added && visible)
            {
                SelectItems(new []{add});
                RaiseSelectedEntitiesChanged();
            }
        }

        /// <summary>
        /// Removed categories are handled on the UI thread.
        /// </summary>
        private void EntityItemEvents_RemoveEntityItem(object sender, IEntityItem entity, IEntityItem parentEntity)
        {
            if (entity.EntityType != EntityType.Category)
                return;

            if (InvokeRequired)
            {
                Invoke(new RemoveEntityItemEventHandler(RemoveCategoryItem), sender, entity,
                    parentEntity);
                return;
            }

            RemoveCategoryItem(sender, entity, parentEntity);
        }

        /// <summary>
        /// A selection change is raised only when all three hold: the removed category was the
        /// first selected entity, RemoveItem reported success, and the panel is visible.
        /// </summary>
        private void RemoveCategoryItem(object sender, IEntityItem entity, IEntityItem parentEntity)
        {
            var c = (CategoryItem)entity;
            var selectedNodes = CtrlTreeView.SelectedEntities;
            var selected = (selectedNodes.Length == 0 ? Guid.Empty : selectedNodes[0].Id) == c.CategoryId;

            var removed = CtrlTreeView.RemoveItem(c);
            var visible = IfVisible;

            if (selected && removed && visible)
            {
                RaiseSelectedEntitiesChanged();
            }
        }

        /// <summary>
        /// Builds id-only CategoryItem keys to locate the moved node and its new parent in the
        /// bound tree. The node that MoveItem returns gets its ParentId updated. parentEntity must
        /// be a non-null CategoryItem, or the casts and Id reads below throw.
        /// </summary>
        private void MoveCategoryItem(object sender, IEntityItem entity, IEntityItem parentEntity)
        {
            var movedCat = (CategoryItem)entity;
            var newParent = (CategoryItem)parentEntity;

            var selectedNodes = CtrlTreeView.SelectedEntities;
            var selected = (selectedNodes.Length == 0 ? Guid.Empty : selectedNodes[0].Id) == movedCat.Id;

            var move = new CategoryItem(movedCat.Id);
            var to = new CategoryItem(newParent.Id);

            var moved = (CategoryItem)CtrlTreeView.BindItemTree.MoveItem(move, to);

            moved.ParentId = newParent.Id;

            var visible = IfVisible;

            if (selected && visible)
            {
                SelectItems(new []{moved});
            }
        }

        #endregion

        #region [ Entity Relation Event Handler ]

        /// <summary>
        /// Relation-created events are applied on the UI thread.
        /// </summary>
        private void EntityRelationEvents_NewLink(object sender, LinkEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new LinkEventHandler(AddCategoryLink), sender, e);
                return;
            }

            AddCategoryLink(sender, e);
        }

        /// <summary>
        /// Finds which side of the relation is the category; relations without a category side are
        /// ignored. Only a PrimaryLink ticks a node, and only when the panel is bound to a parent
        /// entity that is not a CategoryGroup and that is the other side of the link. The flag
        /// stops the check handlers from writing the link back.
        /// </summary>
        private void AddCategoryLink(object sender, LinkEventArgs e)
        {
            ObjectEntity catIdentity;
            ObjectEntity itemIdentity;

            if (e.EntityRelation.LeftType == EntityType.Category)
            {
                catIdentity = new ObjectEntity(EntityType.Category, e.EntityRelation.LeftId);
                itemIdentity = new ObjectEntity(e.EntityRelation.RightType, e.EntityRelation.RightId);
            }
            else if (e.EntityRelation.RightType == EntityType.Category)
            {
                catIdentity = new ObjectEntity(EntityType.Category, e.EntityRelation.RightId);
                itemIdentity = new ObjectEntity(e.EntityRelation.LeftType, e.EntityRelation.LeftId);
            }
            else
                return;

            if (e.EntityRelation.Type == EntityRelationType.PrimaryLink)
            {
                var categoryItem = (CategoryItem)Shared.CommonDB.GetEntityItem(catIdentity);

                if (CtrlTreeView.ParentEntity != null &&
                    CtrlTreeView.ParentEntity.EntityType == EntityType.CategoryGroup)
                    return;

                if (CtrlTreeView.ParentEntity != null && !CtrlTreeView.ParentEntity.Entity.Equals(itemIdentity))
                    return;

                // The two checks above already return for a CategoryGroup parent and for a
                // different parent; this line covers an unbound panel.
                if (CtrlTreeView.ParentEntity == null)
                    return;

                _raiseNodeCheckEvent = true;
                try
                {
                    CtrlTreeView.CheckItem(categoryItem, true);
                }
                finally
                {
                    _raiseNodeCheckEvent = false;
                }
            }
        }

        private void EntityRelationEvents_RemoveLink(object sender, LinkEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new LinkEventHandler(RemoveCategoryLink), sender, e);
                return;
            }

            RemoveCategoryLink(sender, e);
        }

        /// <summary>
        /// Mirrors AddCategoryLink for deleted relations and unticks the node. It also returns when
        /// the category can no longer be found in the cache.
        /// </summary>
        private void RemoveCategoryLink(object sender, LinkEventArgs e)
        {
            ObjectEntity itemIdentity;
            ObjectEntity parentIdentity;

            if (e.EntityRelation.LeftType == EntityType.Category)
            {
                itemIdentity = new ObjectEntity(EntityType.Category, e.EntityRelation.LeftId);
                parentIdentity = new ObjectEntity(e.EntityRelation.RightType, e.EntityRelation.RightId);
            }
            else if (e.EntityRelation.RightType == EntityType.Category)
            {
                itemIdentity = new ObjectEntity(EntityType.Category, e.EntityRelation.RightId);
                parentIdentity = new ObjectEntity(e.EntityRelation.LeftType, e.EntityRelation.LeftId);
            }
            else
                return;

            if (e.EntityRelation.Type == EntityRelationType.PrimaryLink)
            {
                if (CtrlTreeView.ParentEntity == null)
                    return;

                var categoryItem = (CategoryItem)Shared.CommonDB.GetEntityItem(itemIdentity);

                if (categoryItem == null)
                    return;

                if (CtrlTreeView.ParentEntity != null &&
                    CtrlTreeView.ParentEntity.EntityType == EntityType.CategoryGroup)
                    return;

                if (!CtrlTreeView.ParentEntity.Entity.Equals(parentIdentity))
                    return;

                _raiseNodeCheckEvent = true;
                try
                {
                    CtrlTreeView.CheckItem(categoryItem, false);
                }
                finally
                {
                    _raiseNodeCheckEvent = false;
                }
            }
        }

        #endregion

        #region [ Tree View Check Events ]

        /// <summary>
        /// Occurs when an item's check state is about to change, allowing user code to abort the operation.
        /// </summary>
        private void CtrlTreeView_BeforeCheck(TreeControl sender, CancelNodeEventArgs e)
        {
            // Check changes made by code skip every prompt.
            if (_raiseNodeCheckEvent)
                return;

            if (e.Node == null)
                return;

            // Nodes without a parent, the top-level nodes, can never change their check state.
            if (e.Node.Parent == null)
            {
                e.Cancel = true;
                return;
            }

            // ParentEntity is read without a null check; _CheckItems reports the check boxes as
            // disabled when there is no parent entity. Under a CategoryGroup parent, checks only
            // mark a selection, so no prompt is shown.
            if (CtrlTreeView.ParentEntity.EntityType == EntityType.CategoryGroup)
                return;

            var item = (CategoryItem)e.Node;

            // Checked still holds the state before the change, so true here means the user is
            // unchecking and is asked to confirm removing the link.
            if (e.Node.Checked)
            {
                if (PELDEBEXMessageBox.Show(this,
                        LanguageService.GetString(LanguageConstant.MSG_REMOVE_ITEM_FROM,
                            ClientEntity.GetEntityName(CtrlTreeView.ParentEntity.EntityType, true, false),
                            CtrlTreeView.ParentEntity,
                            ClientEntity.GetEntityName(EntityType.Category, true, false), item.CategoryName),
                        LanguageService.GetString(LanguageConstant.TITLE_REMOVE_ITEM), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                // Checking applies the same restriction as PopMoveItemMenu, except that Move
                // rights are tested on the parent entity. The user then confirms the append, and
                // only after that is a system parent refused.
                var itemRead = ServerProvider.Server.CategoryDB.Read(item.CategoryId);
                var publicCategory = ServerProvider.Server.CategoryDB.GetPublicCategory();
                var bRestrictMove = itemRead.SharedToUsers.Count != 0 || publicCategory != null &&
                    item.CategoryId == publicCategory.Id;

                if (item.CategoryId == Shared.CategoryDB.GetCategoryRoot().CategoryId ||
                    (bRestrictMove &&
                     !Shared.PermissionDB.IsAuthorized(CtrlTreeView.ParentEntity, AccessRight.Move)))
                {
                    PELDEBEXMessageBox.Show(this,
                        LanguageService.GetString(LanguageConstant.MSG_RESTRICT_CLIENT_ADD, Config.EntityName.Category.ToLower(),
                            itemRead.Category.Name),
                        LanguageService.GetString(LanguageConstant.TITLE_SHARE_ITEM), MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                if (PELDEBEXMessageBox.Show(this,
                        LanguageService.GetString(LanguageConstant.MSG_APPEND_ITEM_TO,
                            ClientEntity.GetEntityName(CtrlTreeView.ParentEntity.EntityType, true, false),
                            CtrlTreeView.ParentEntity,
                            ClientEntity.GetEntityName(EntityType.Category, true, false), item.CategoryName),
                        LanguageService.GetString(LanguageConstant.TITLE_APPEND_ITEM), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }

                if (CtrlTreeView.ParentEntity.IfSystem)
                {
                    PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageConstant.MSG_SYS_BUILTIN, CtrlTreeView.ParentEntity.Name),
                        LanguageService.GetString(LanguageConstant.TITLE_ADD_ITEM), MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Occurs when the value of a node's check state has changed, relate node event arguments.
        /// </summary>
        private void CtrlTreeView_AfterCheck(TreeControl sender, NodeEventArgs e)
        {
            // Writes the check change made by the user as a PrimaryLink relation from the category
            // to the parent entity. A check inserts the link and updates related entities; an
            // uncheck deletes it. Code-driven changes and CategoryGroup parents write nothing. A
            // failure is logged and reported, but the node's check state is not reverted.
            if (_raiseNodeCheckEvent)
                return;

            if (CtrlTreeView.ParentEntity.EntityType == EntityType.CategoryGroup)
                return;

            var item = (CategoryItem)e.Node;

            if (e.Node == null)
                return;

            try
            {
                var entityRelation = new EntityRelationItem(EntityType.Category, item.Id,
                    CtrlTreeView.ParentEntity.EntityType, CtrlTreeView.ParentEntity.Id, EntityRelationType.PrimaryLink);

                if (e.Node.Checked)
                {
                    Shared.EntityRelationDB.Insert(this, entityRelation);
                    EntityRelation.UpdateRelatedEntities(this, entityRelation);
                }
                else
                {
                    Shared.EntityRelationDB.DeleteRemove(this, entityRelation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "PELDEBEX.Client.Entity CtrlCategoryPanel.CtrlTreeView_AfterCheck Exception");

                PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageConstant.MSG_OPERATION_FAIL),
                    LanguageService.GetString(LanguageConstant.TITLE_OPERATION_ITEM), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region [ Buttons Events ]

        /// <summary>
        /// Acts only on the first selected entity. Deletion is blocked when the category or any
        /// descendant has a named category owned by another user, and that name appears in the
        /// warning. A reference conflict reported by the server gets its own message; it is caught
        /// before the general handler, so the order of the catch blocks matters.
        /// </summary>
        private void Delete()
        {
            var categoryItem = (CategoryItem)CtrlTreeView.SelectedEntities[0];
            var sharedCaption = GetSharedCaption(categoryItem);

            if (!sharedCaption.Equals(string.Empty))
            {
                PELDEBEXMessageBox.Show(this,
                    LanguageService.GetString(LanguageConstant.MSG_CANNOT_DELETE_CATEGORY,
                        sharedCaption, categoryItem.Name),
                    LanguageService.GetString(LanguageConstant.TITLE_DELETE_CATEGORY), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (PELDEBEXMessageBox.Show(this,
                    LanguageService.GetString(LanguageConstant.MSG_REMOVE_ITEM, Config.EntityName.Category.ToLower(),
                    categoryItem.CategoryName),
                    LanguageService.GetString(LanguageConstant.TITLE_REMOVE_ITEM), MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                Shared.CategoryDB.Delete(this, categoryItem.CategoryId);
            }
            catch (EntityReferenceException exc)
            {
                Logger.LogError(exc, "PELDEBEX.Client.Entity CtrlCategoryPanel exception");

                var msg = LanguageService.GetString(LanguageConstant.MSG_INVAILD_DELETE, Config.EntityName.Category.ToLower());
                var title = LanguageService.GetString(LanguageConstant.TITLE_DELETE_CATEGORY);

                PELDEBEXMessageBox.Show(this, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                Logger.LogError(exc, "PELDEBEX.Client.Entity CtrlCategoryPanel exception");

                var msg = LanguageService.GetString(LanguageConstant.MSG_NO_DELETE_CATEGORY, Config.EntityName.Category.ToLower());
                var title = LanguageService.GetString(LanguageConstant.TITLE_DELETE_CATEGORY);

                PELDEBEXMessageBox.Show(this, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Reads the clipboard as the facade resolves it for the selected node, and returns null
        /// unless the content is a DragItem&lt;DepotItem&gt;.
        /// </summary>
        private DragItem<DepotItem> GetClipBoardObject()
        {
            var param = new TreeViewParam(CtrlTreeView.SelectedNode);

            return Facade.GetClipBoardObject(CtrlTreeView, param) as DragItem<DepotItem>;
        }
        #endregion

        #region [ Localization ]

        /// <summary>
        /// Captions are rebuilt on the UI thread when the language changes.
        /// </summary>
        private void LanguageService_LanguageChanged(object sender, string language)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(SetLocalization));
                return;
            }

            SetLocalization();
        }

        /// <summary>
        /// mniPaste and mniPasteLocal get generic captions here, and PopMenu_BeforePopup replaces
        /// them for the node under the mouse. SetButtonProperties overwrites mniNewNote with a
        /// different text and sets the caption of bbmNewContact.
        /// </summary>
        private void SetLocalization()
        {
            MenuItemAdd.Caption = LanguageService.GetString(LanguageConstant.MENU_CREATE_ITEM, EntityName.Category);
            MenuItemEdit.Caption = LanguageService.GetString(LanguageConstant.MENU_EDIT_ITEM, EntityName.Category);
            mniRemove.Caption = LanguageService.GetString(LanguageConstant.MENU_REMOVE_ITEM);
            mniNewBulkEmail.Caption = LanguageService.GetString(LanguageConstant.MENU_NEW_PORTFOLIO, LanguageService.GetString(LanguageConstant.ITEM_BULK_EMAIL), EntityName.Category);
            mniNewBulkSMS.Caption = LanguageService.GetString(LanguageConstant.MENU_NEW_PORTFOLIO, LanguageService.GetString(LanguageConstant.ITEM_BULK_SMS), EntityName.Category);
            mniNewNote.Caption = LanguageService.GetString(LanguageConstant.MENU_NEW_NOTE, LanguageService.GetString(LanguageConstant.ITEM_NOTE), EntityName.Category);
            mniPaste.Caption = LanguageService.GetString(LanguageConstant.MENU_PASTE);
            mniPasteLocal.Caption = LanguageService.GetString(LanguageConstant.MENU_COPY_TO);
            mniBulkEmailAnalytics.Caption = LanguageService.GetString(LanguageConstant.MENU_BULK_EMAIL_ANALYTICS);
        }

        #endregion

        /// <summary>
        /// The panel shows Category entities; SetButtonProperties also uses this value for
        /// permission and caption lookups.
        /// </summary>
        public override EntityType PanelEntityType
        {
            get { return EntityType.Category; }
        }

        /// <summary>
        /// Every menu is allowed no matter what the parent or selection is; SetButtonProperties and
        /// PopMenu_BeforePopup narrow this per selection and permission.
        /// </summary>
        protected override PanelMenus _GetPanelMenus(IEntityItem parentEntity, EntityRelationType parentRelation,
            IEntityItem[] selectedItems)
        {
            return new PanelMenus
            {
                Add = true,
                NewNote = true,
                NewBulkEmail = true,
                NewBulkSMS = true,
                Edit = true,
                Delete = true,
                BulkEmailAnalytics = true,
                Paste = true,
                PasteSpecial = true
            };
        }

        /// <summary>
        /// Child panels may show accounts, contacts and files, each reached through a PrimaryLink
        /// relation.
        /// </summary>
        protected override IDictionary<EntityType, IList<EntityRelationType>> _GetChildPanelRelations()
        {
            return new Dictionary<EntityType, IList<EntityRelationType>>
            {
                { EntityType.Account, new List<EntityRelationType> { EntityRelationType.PrimaryLink } },
                { EntityType.Contact, new List<EntityRelationType> { EntityRelationType.PrimaryLink } },
                { EntityType.File, new List<EntityRelationType> { EntityRelationType.PrimaryLink } },
            };
        }

        public override EntityType ChildPanelDefaultEntityType
        {
            get { return EntityType.Account; }
        }

        public override EntityRelationType ChildPanelDefaultRelationType
        {
            get { return EntityRelationType.PrimaryLink; }
        }

        /// <summary>
        /// Returns an empty list unless exactly one category is selected. Documents are always
        /// offered, while emails and notes depend on their client feature flags.
        /// </summary>
        protected override IList<ItemType> _GetPanelContentItems(IEntityItem parentEntity,
            EntityRelationType parentRelation, IEntityItem[] selectedItems)
        {
            IList<ItemType> itemTypes = new List<ItemType>();

            if (selectedItems.Length != 1)
                return itemTypes;

            itemTypes.Add(ItemType.Document);

            if (Global.Global.IsEnabled(ClientFeatureType.Email))
                itemTypes.Add(ItemType.Email);

            if (Global.Global.IsEnabled(ClientFeatureType.Note))
                itemTypes.Add(ItemType.Note);

            return itemTypes;
        }

        /// <summary>
        /// Clones the cached category tree, ordered by Comparer, and takes the Add button's image
        /// from the clone's IndexRoot.
        /// </summary>
        public override IItemTree _LoadItems(IEntityItem parentEntity, EntityRelationType parentRelation)
        {
            var root = Shared.CategoryDB.Clone(Comparer);

            MenuItemAdd.ImageIndex = root.IndexRoot;
            return root;
        }

        /// <summary>
        /// Maps each edit button's ItemButtonType to whether it is currently visible. If two
        /// buttons shared a tag, the first one in _editItemList would win.
        /// </summary>
        protected override void _RaiseItemStateChanged()
        {
            Dictionary<ItemButtonType, bool> itemStatus = new Dictionary<ItemButtonType, bool>();

            foreach (var editItem in _editItemList)
            {
                var itemType = (ItemButtonType)editItem.Tag;

                if (!itemStatus.ContainsKey(itemType))
                    itemStatus.Add(itemType, editItem.Visibility == BarItemVisibility.Always);
            }

            RaiseItemStateChanged(this, itemStatus);
        }

        /// <summary>
        /// Comparer used by _LoadItems; only InitializeCtrls sets it.
        /// </summary>
        public CategoryComparer Comparer
        {
            get => _comparer;
            private set => _comparer = value;
        }

        /// <summary>
        /// Chooses the check mode from the parent entity. With no parent, the boxes are disabled
        /// and nothing is checked. A CategoryGroup parent follows IsAllowMultiSelect and starts
        /// from InitialSelectList, or from an empty array when that list is null. Any other parent
        /// checks every category it has a PrimaryLink to; ids that no longer resolve in the cache
        /// are skipped.
        /// </summary>
        public override IEntityItem[] _CheckItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled)
        {
            if (parentEntity == null)
            {
                ifCheck = true; //no mater it's true of false, it's in disabled state
                ifEnabled = false;
                return new IEntityItem[] { };
            }

            if (parentEntity.EntityType == EntityType.CategoryGroup)
            {
                ifCheck = IsAllowMultiSelect;
                ifEnabled = true;
                return InitialSelectList?.ToArray() ?? new IEntityItem[] { };
            }
            else
            {
                ifCheck = true;
                ifEnabled = true;

                var categoryIds = Shared.EntityRelationDB.ListAllIds(parentEntity.EntityType, parentEntity.Id,
                    EntityType.Category, EntityRelationType.PrimaryLink);

                var checkList = new List<IEntityItem>();

                foreach (var categoryId in categoryIds)
                {
                    var entityItem = Shared.CommonDB.GetEntityItem(
                        new ObjectEntity(EntityType.Category, categoryId));

                    if (entityItem != null)
                        checkList.Add(entityItem);
                }

                return checkList.ToArray();
            }
        }

        /// <summary>
        /// The fixed item types (account, contact, file, email, SMS, appointment, task, phone call)
        /// go straight to ItemAction without any visibility check. Other tags are matched against
        /// _editItemList and forwarded only when the matching button is visible. A hidden match
        /// stops the search, and an unknown tag does nothing.
        /// </summary>
        protected override void _ClickItem(object itemTag)
        {
            var itemButtonType = (ItemButtonType)itemTag;

            if (itemButtonType == ItemButtonType.Account)
            {
                ItemAction.AddItem(this, EntityType.Account);
                return;
            }

            if (itemButtonType == ItemButtonType.Contact)
            {
                ItemAction.AddItem(this, EntityType.Contact);
                return;
            }

            if (itemButtonType == ItemButtonType.File)
            {
                ItemAction.AddItem(this, EntityType.File);
                return;
            }

            if (itemButtonType == ItemButtonType.NewEmail)
            {
                ItemAction.NewEmail(this);
                return;
            }

            if (itemButtonType == ItemButtonType.NewSMS)
            {
                ItemAction.NewSMS(this);
                return;
            }

            if (itemButtonType == ItemButtonType.NewAppointment)
            {
                ItemAction.NewAppointment(this);
                return;
            }

            if (itemButtonType == ItemButtonType.NewTask)
            {
                ItemAction.NewTask(this);
                return;
            }

            if (itemButtonType == ItemButtonType.NewPhoneCall)
            {
                ItemAction.NewPhoneCall(this);
                return;
            }

            foreach (var barItem in _editItemList)
            {
                if ((ItemButtonType)barItem.Tag != itemButtonType)
                    continue;

                if (barItem.Visibility != BarItemVisibility.Always) break;
                barButtonItem_Click(this, new ItemClickEventArgs(barItem, null, MouseButtons.None));
                return;
            }
        }
        /// <summary>
        /// Recomputes the visibility of every menu entry for the current selection inside
        /// BeginUpdate and EndUpdate, so the bar manager applies the changes together. Each entry
        /// combines its PanelMenus flag, feature flags, a selection count and a permission check.
        /// Paste is shown here for zero or one selected node without a permission check, and
        /// PasteLocal is always hidden; PopMenu_BeforePopup refines both when the menu opens.
        /// </summary>
        private void SetButtonProperties()
        {
            BarManager1.BeginUpdate();
            try
            {
                // This is null when nothing is selected, and it is passed as is to the Edit and
                // Remove permission checks.
                var selected = (CategoryItem)CtrlTreeView.SelectedNode;

                MenuItemAdd.Visibility = PanelMenus.Add && CtrlTreeView.SelectedNodes.Count == 1 &&
                                         Shared.PermissionDB.IsAuthorized(new OwnerEntity(PanelEntityType, Global.Global.LoginUserId), AccessRight.Create)
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniNewBulkEmail.Visibility = PanelMenus.NewBulkEmail && Global.Global.IsEnabled(ClientFeatureType.BulkEmail) &&
                                             CtrlTreeView.SelectedNodes.Count == 1 &&
                                             Shared.PermissionDB.IsAuthorized(new OwnerItem(ItemType.BulkEmail, Global.Global.LoginUserId), AccessRight.Create)
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniNewNote.Visibility = PanelMenus.NewNote && Global.Global.IsEnabled(ClientFeatureType.Note) &&
                                        CtrlTreeView.SelectedNodes.Count == 1 &&
                                        Shared.PermissionDB.IsAuthorized(new OwnerItem(ItemType.Note, Global.Global.LoginUserId), AccessRight.Create)
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                // Replaces the note caption set by SetLocalization with one that uses the panel's
                // entity name.
                mniNewNote.Caption = LanguageService.GetString(LanguageConstant.MENU_NEW_PORTFOLIO,
                    LanguageService.GetString(LanguageConstant.ITEM_NOTE), ClientEntity.GetEntityName(PanelEntityType, true, true));

                // This item opens a mailing list for the selected category. It needs one selected node,
                // system-config rights and the portfolio mailing-list setting, and it ignores PanelMenus.
                bbmNewContact.Visibility = CtrlTreeView.SelectedNodes.Count == 1 && Shared.PermissionDB.AllowSystemConfig() && Global.Global.ShowPortfolioMailingList
                        ? BarItemVisibility.Always : BarItemVisibility.Never;
                bbmNewContact.Caption = LanguageService.GetString(LanguageConstant.MENU_NEW_CONTACT);

                mniNewBulkSMS.Visibility = PanelMenus.NewBulkSMS && Global.Global.IsEnabled(ClientFeatureType.BulkEmail) &&
                                           CtrlTreeView.SelectedNodes.Count == 1 &&
                                           Shared.PermissionDB.IsAuthorized(new OwnerItem(ItemType.BulkSMS, Global.Global.LoginUserId), AccessRight.Create)
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                // Uses the same rules as PopMenu_BeforePopup, but checks permissions on the
                // selected node instead of the node under the mouse.
                MenuItemEdit.Visibility = PanelMenus.Edit && CtrlTreeView.SelectedNodes.Count == 1 &&
                                          Shared.PermissionDB.IsAuthorized(selected, AccessRight.Update) &&
                                          CtrlTreeView.SelectedNode != CtrlTreeView.Nodes[0]
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniRemove.Visibility = PanelMenus.Delete && CtrlTreeView.SelectedNodes.Count != 0 &&
                                       Shared.PermissionDB.IsAuthorized(selected, AccessRight.Delete) &&
                                       CtrlTreeView.SelectedNode != CtrlTreeView.Nodes[0]
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniBulkEmailAnalytics.Visibility = PanelMenus.BulkEmailAnalytics && Global.Global.IsEnabled(ClientFeatureType.BulkEmailAnalytics) && 
                                                   CtrlTreeView.SelectedNodes.Count == 1
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniPaste.Visibility = PanelMenus.Paste && CtrlTreeView.SelectedNodes.Count <= 1
                    ? BarItemVisibility.Always
                    : BarItemVisibility.Never;

                mniPasteLocal.Visibility = BarItemVisibility.Never;
            }
            finally
            {
                BarManager1.EndUpdate();
            }
        }

        /// <summary>
        /// Refreshes visibility first, so the state raised afterwards matches the buttons.
        /// </summary>
        public override void _SetButtons(bool ifRaiseEvent)
        {
            SetButtonProperties();

            if (ifRaiseEvent)
                _RaiseItemStateChanged();
        }

        /// <summary>
        /// Handles the entries that are not routed through barButtonItem_Click. Bulk email
        /// analytics receives the ids of all selected entities, not just the first.
        /// </summary>
        private void barItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item == mniPaste)
            {
                PasteFromClipboard();
                return;
            }

            if (e.Item == mniPasteLocal)
            {
                PasteLocalFromClipboard();
                return;
            }

            if (e.Item == mniBulkEmailAnalytics)
            {
                Framework.Views.ShowBulkEmailAnalysis(CtrlTreeView.SelectedEntities.Select(x => x.Id).ToList());
            }
        }

        /// <summary>
        /// Also called directly, with synthetic click arguments, from the tree's open and delete
        /// requests and from _ClickItem, so each branch must work without a mouse event.
        /// </summary>
        private void barButtonItem_Click(object sender, ItemClickEventArgs e)
        {
            if (e.Item == MenuItemAdd)
            {
                ItemAction.AddItem(this);
                return;
            }
            if (e.Item == MenuItemEdit)
            {
                ItemAction.EditItem(this);
                return;
            }

            if (e.Item == mniRemove)
            {
                Delete();
                return;
            }

            if (e.Item == mniNewBulkEmail)
            {
                ItemAction.NewBulkEmail(this);
                return;
            }

            if (e.Item == mniNewBulkSMS)
            {
                ItemAction.NewBulkSMS(this);
                return;
            }

            if (e.Item == mniNewNote)
            {
                ItemAction.NewNote(this);
                return;
            }

            if (e.Item == bbmNewContact)
            {
                CreatePortfolioMailingList();
                return;
            }
        }

        /// <summary>
        /// Uses the CategoryId of the selected node, so a category must be selected. The
        /// ContactCenters module is created; if none comes back, nothing happens. It is asked for a
        /// "New" item, centered over the main form, shown, and brought to the front. The casts
        /// assume the module is a Form.
        /// </summary>
        private void CreatePortfolioMailingList()
        {
            var args = new IdEventArgs(((CategoryItem)CtrlTreeView.SelectedNode).CategoryId);

            var module = ModuleInfoCollection.InstanceOf()[ModuleNames.ContactCenters].CreateModule(true);
            if (module == null) return;

            module.PerformAction("New", this, args);

            Common.CenterFormStartPosition((Form)module, Global.Global.FrmMain);
            module.ShowUI(false, null, true);

            ((Form)module).BringToFront();
        }

        #region [ Multi Selection ]

        /// <summary>
        /// Read by _CheckItems to decide whether checking is enabled under a CategoryGroup parent.
        /// </summary>
        public bool IsAllowMultiSelect { get; set; }
        /// <summary>
        /// Items checked at start under a CategoryGroup parent; null is treated as an empty set.
        /// </summary>
        public IList<IEntityItem> InitialSelectList { get; set; }

        #endregion

        #region [ Dispose ]

        /// <summary>
        /// Unsubscribes from the static language, entity and relation events, so a disposed panel
        /// stops receiving them and can be collected. components owns BarManager1 and PopMenu,
        /// which InitializeComponent creates with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LanguageService.LanguageChanged -= LanguageService_LanguageChanged;

                EntityItemEvents.UpdateEntityItem -= EntityItemEvents_UpdateEntityItem;
                EntityItemEvents.MoveEntityItem -= EntityItemEvents_MoveEntityItem;
                EntityItemEvents.AddEntityItem -= EntityItemEvents_AddEntityItem;
                EntityItemEvents.RemoveEntityItem -= EntityItemEvents_RemoveEntityItem;
                EntityRelationEvents.NewLink -= EntityRelationEvents_NewLink;
                EntityRelationEvents.RemoveLink -= EntityRelationEvents_RemoveLink;

                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer Component

        /// <summary>
        /// Container that owns the bar manager and popup menu so that Dispose can release them
        /// together.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private BarDockControl barDockControl1;
        private BarDockControl barDockControl2;
        private BarDockControl barDockControl3;
        private BarDockControl barDockControl4;
        private BarButtonItem MenuItemAdd;
        private BarButtonItem MenuItemEdit;
        private BarButtonItem mniRemove;
        private BarButtonItem mniNewBulkEmail;
        private BarButtonItem mniNewBulkSMS;
        private BarButtonItem mniNewNote;
        private BarButtonItem mniPaste;
        private BarButtonItem bbmNewContact;
        private BarManager BarManager1;
        private PopupMenu PopMenu;
        private BarButtonItem mniPasteLocal;
        private BarButtonItem mniBulkEmailAnalytics;

        /// <summary>
        /// Builds the bar manager, its four dock controls, the bar items and the context menu, then
        /// links the menu to the manager. The English captions set here are replaced by
        /// SetLocalization during construction.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            BarManager1 = new BarManager(components);
            barDockControl1 = new BarDockControl();
            barDockControl2 = new BarDockControl();
            barDockControl3 = new BarDockControl();
            barDockControl4 = new BarDockControl();
            MenuItemAdd = new BarButtonItem();
            MenuItemEdit = new BarButtonItem();
            mniRemove = new BarButtonItem();
            mniNewBulkEmail = new BarButtonItem();
            mniNewBulkSMS = new BarButtonItem();
            mniPaste = new BarButtonItem();
            mniNewNote = new BarButtonItem();
            mniPasteLocal = new BarButtonItem();
            mniBulkEmailAnalytics = new BarButtonItem();
            bbmNewContact = new BarButtonItem();
            PopMenu = new PopupMenu(components);
            ((System.ComponentModel.ISupportInitialize)(BarManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(PopMenu)).BeginInit();
            SuspendLayout();
            // 
            // BarManager1
            // 
            BarManager1.Categories.AddRange(new BarManagerCategory[] { new BarManagerCategory("Main", new Guid("66fd7887-7ec2-49cd-b4b9-a9e48fdf568b")), new BarManagerCategory("Edit", new Guid("2fbea3e0-4129-4566-9e8c-4de8ee0e7c1e")) });
            BarManager1.DockControls.Add(barDockControl1);
            BarManager1.DockControls.Add(barDockControl2);
            BarManager1.DockControls.Add(barDockControl3);
            BarManager1.DockControls.Add(barDockControl4);
            BarManager1.Form = this;
            BarManager1.Items.AddRange(new BarItem[] { MenuItemAdd, MenuItemEdit, mniRemove, mniNewBulkEmail, mniNewBulkSMS, mniNewNote, mniPaste, mniPasteLocal, mniBulkEmailAnalytics, bbmNewContact });
            BarManager1.MaxItemId = 15;
            // 
            // barDockControl1
            // 
            barDockControl1.CausesValidation = false;
            barDockControl1.Dock = DockStyle.Top;
            barDockControl1.Location = new System.Drawing.Point(0, 0);
            barDockControl1.Size = new System.Drawing.Size(232, 0);
            // 
            // barDockControl2
            // 
            barDockControl2.CausesValidation = false;
            barDockControl2.Dock = DockStyle.Bottom;
            barDockControl2.Location = new System.Drawing.Point(0, 344);
            barDockControl2.Size = new System.Drawing.Size(232, 0);
            // 
            // barDockControl3
            // 
            barDockControl3.CausesValidation = false;
            barDockControl3.Dock = DockStyle.Left;
            barDockControl3.Location = new System.Drawing.Point(0, 0);
            barDockControl3.Size = new System.Drawing.Size(0, 344);
            // 
            // barDockControl4
            // 
            barDockControl4.CausesValidation = false;
            barDockControl4.Dock = DockStyle.Right;
            barDockControl4.Location = new System.Drawing.Point(232, 0);
            barDockControl4.Size = new System.Drawing.Size(0, 344);
            // 
            // MenuItemAdd
            // 
            MenuItemAdd.Caption = "New Category";
            MenuItemAdd.CategoryGuid = new Guid("66fd7887-7ec2-49cd-b4b9-a9e48fdf568b");
            MenuItemAdd.Id = 0;
            MenuItemAdd.Name = "MenuItemAdd";
            // 
            // MenuItemEdit
            // 
            MenuItemEdit.Caption = "Edit Category";
            MenuItemEdit.CategoryGuid = new Guid("66fd7887-7ec2-49cd-b4b9-a9e48fdf568b");
            MenuItemEdit.Id = 1;
            MenuItemEdit.Name = "MenuItemEdit";
            // 
            // mniRemove
            // 
            mniRemove.Caption = "Remove";
            mniRemove.CategoryGuid = new Guid("66fd7887-7ec2-49cd-b4b9-a9e48fdf568b");
            mniRemove.Id = 2;
            mniRemove.Name = "mniRemove";
            // 
            // mniNewBulkEmail
            // 
            mniNewBulkEmail.Caption = "New Bulk Email";
            mniNewBulkEmail.CategoryGuid = new Guid("66fd7887-7ec2-49cd-b4b9-a9e48fdf568b");
            mniNewBulkEmail.Id = 7;
            mniNewBulkEmail.Name = "mniNewBulkEmail";
            // 
            // mniNewBulkSMS
            // 
            mniNewBulkSMS.Caption = "New Bulk SMS";
            mniNewBulkSMS.CategoryGuid = new Guid("9d9a0812-4d8f-44ef-9f88-15aa78ab88b2");
            mniNewBulkSMS.Id = 8;
            mniNewBulkSMS.Name = "mniNewBulkSMS";
            // 
            // mniNewNote
            // 
            mniNewNote.Caption = "New Note";
            mniNewNote.CategoryGuid = new Guid("ffd59add-8352-4ac5-9075-12a0a4d1a07a");
            mniNewNote.Id = 10;
            mniNewNote.Name = "mniNewNote";
            // 
            // mniPaste
            // 
            mniPaste.Caption = "Paste";
            mniPaste.CategoryGuid = new Guid("2fbea3e0-4129-4566-9e8c-4de8ee0e7c1e");
            mniPaste.Id = 9;
            mniPaste.Name = "mniPaste";
            // 
            // mniPasteLocal
            // 
            mniPasteLocal.Caption = "Copy To";
            mniPasteLocal.Id = 12;
            mniPasteLocal.Name = "mniPasteLocal";
            // 
            // mniBulkEmailAnalytics
            // 
            mniBulkEmailAnalytics.Caption = "Bulk Email Analytics";
            mniBulkEmailAnalytics.Id = 24;
            mniBulkEmailAnalytics.Name = "mniBulkEmailAnalytics";
            // 
            // bbmNewContact
            // 
            bbmNewContact.Caption = "New Contact";
            bbmNewContact.Id = 15;
            bbmNewContact.Name = "bbmNewContact";
            // 
            // PopMenu
            // 
            PopMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[] { 
            new LinkPersistInfo(MenuItemEdit), 
            new LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, MenuItemAdd, "", true, true, true, 0, null, BarItemPaintStyle.CaptionGlyph), 
            new LinkPersistInfo(mniNewBulkEmail,true), 
            new LinkPersistInfo(mniNewBulkSMS), 
            new LinkPersistInfo(mniNewNote,true), 
            new LinkPersistInfo(bbmNewContact,true), 
            new LinkPersistInfo(mniPaste,true), 
            new LinkPersistInfo(mniPasteLocal), 
            new LinkPersistInfo(mniRemove,true), 
            new LinkPersistInfo(mniBulkEmailAnalytics,true) });
            PopMenu.Manager = BarManager1;
            PopMenu.Name = "PopMenu";
            // 
            // CtrlCategoryPanel
            // 
            Appearance.Font = new System.Drawing.Font("Tahoma", 8F);
            Appearance.Options.UseFont = true;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(barDockControl3);
            Controls.Add(barDockControl4);
            Controls.Add(barDockControl2);
            Controls.Add(barDockControl1);
            Name = "CtrlCategoryPanel";
            ((System.ComponentModel.ISupportInitialize)(BarManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(PopMenu)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
