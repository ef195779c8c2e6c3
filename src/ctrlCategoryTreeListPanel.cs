/*
 * Shows the category tree in a tree list panel and controls how its checkboxes change. The base
 * panel gets the tree from _loadItems, which returns a clone of the category store built with the
 * comparer created in the constructor. It asks _checkItems for the entities assigned to a given
 * entity through category relations. Before a node is checked, server data may veto the check.
 * After a check, NodeChecked subscribers are notified.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using log4net;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.TreeViewPanel;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Entity
{
    /// <summary>
    /// A treelist panel displaying the category structure.
    /// Optionally displays which entities belong to which categories.
    /// </summary>
    public class ctrlCategoryTreeListPanel : CtrlTreeListPanel
    {
        private static readonly ILog m_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in InitControls and passed to CategoryDB.Clone by _loadItems, so it must exist
        /// before any items load.
        /// </summary>
        private CategoryComparer m_comparer;

        /// <summary>
        /// Occurs when a node checkbox has been checked.
        /// </summary>
        public event EventHandler NodeChecked;

        public ctrlCategoryTreeListPanel()
        {
            // Runs before InitEvents, so m_comparer is set before any event handler can trigger a
            // load.
            InitControls();
            InitEvents();
        }

        private void InitEvents()
        {
            CtrlTreeList.BeforeCheck += new CancelNodeEventHandler(CtrlTreeList_BeforeCheck);
            CtrlTreeList.AfterCheck += new NodeEventHandler(CtrlTreeList_AfterCheck);
        }

        private void CtrlTreeList_BeforeCheck(TreeControl tc, CancelNodeEventArgs e)
        {
            if (e.Node == null) return;

            CategoryItem category = (CategoryItem)e.Node;
            // Only a node going from unchecked to checked is examined, so unchecking is never
            // blocked here.
            if (e.Node.Checked == false)
            {
                CategoryLong itemCategory = ServerProvider.Server.CategoryDB.Read(category.CategoryId);
                Category publicCategory = ServerProvider.Server.CategoryDB.GetPublicCategory();
                // Blocks checking the root or the public category when that category is already
                // shared with users and the current user lacks AllowShareCategory. If there is no
                // public category, publicCategory?.Id is null, so only the root comparison can
                // match.
                if ((CategoryDB.GetCategoryRoot().CategoryId == category.CategoryId || category.CategoryId == publicCategory?.Id)
                    && itemCategory.SharedToUsers.Count != 0 && !Administration.IsAllowed(Permission.AllowShareCategory))
                {
                    PELDEBEXMessageBox.Show(this, LanguageService.GetString("Common.Message.59"),
                        LanguageService.GetString("Common.Message.51.Caption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Setting Cancel after the message tells the tree control to reject this
                    // check.
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void InitControls()
        {
            m_comparer = new CategoryComparer();
        }


        protected override IItemTree _loadItems(IEntityItem rootEntity)
        {
            return CategoryDB.Clone(m_comparer);
        }


        protected override IEntityItem[] _checkItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled)
        {
            try
            {
                // With no parent entity, an empty array is returned and both flags are set to
                // true.
                if (parentEntity == null)
                {
                    ifCheck = true;
                    ifEnabled = true;
                    return new IEntityItem[] { };
                }

                ifCheck = true;
                ifEnabled = true;

                // Each id related to the parent through AssignToCategory, of any target type, is
                // resolved into an entity item. Ids that resolve to null are skipped, so the
                // result can be shorter than targetIds.
                Guid[] targetIds = EntityRelationDB.ListAllIds(parentEntity.EntityType, parentEntity.Id, EntityType.Unknown, EntityRelationType.AssignToCategory);
                List<IEntityItem> itemList = new List<IEntityItem>();
                for (int index = 0; index < targetIds.Length; index++)
                {
                    IEntityItem item = CommonDB.GetEntityItem(new PELDEBEX.ServerCluster.Object.Entity(EntityType.Unknown, targetIds[index]));
                    if (item != null)
                        itemList.Add(item);
                }

                return itemList.ToArray();
            }
            catch (Exception er)
            {
                m_logger.Error("_checkItems - error:", er);
                // Any failure is logged and handled like a missing parent: an empty result with
                // both flags true.
                ifCheck = true;
                ifEnabled = true;
                return new IEntityItem[] { };
            }
        }

        private void CtrlTreeList_AfterCheck(TreeControl tc, NodeEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }

            // Exceptions thrown by NodeChecked handlers are caught and logged, so they do not
            // propagate into the tree control.
            try
            {
                if (NodeChecked != null)
                    NodeChecked(this, new EventArgs());
            }
            catch (Exception err)
            {
                m_logger.Error("CtrlTreeList_AfterCheck -Failed to check node", err);
            }
        }
    }
}
