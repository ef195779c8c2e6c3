/*
 * Shows the shared category tree as a checkable list. Top-level nodes cannot be checked, and every
 * finished check is reported through NodeChecked. The base tree-list panel calls _loadItems to
 * build the tree and _checkItems to get the categories linked to a given entity. The BeforeCheck
 * and AfterCheck handlers are attached once in the constructor, after the comparer that _loadItems
 * passes to CategoryDB.Clone has been created.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.TreeViewPanel;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Client.Access.Cache.Shared;
using System.Linq;
namespace PELDEBEX.Client.Entity
{
    public class CtrlCategoryCheckedPanel : CtrlTreeListPanel
    {
        /// <summary>
        /// The logger takes its category from the declaring type, found through reflection on the
        /// running method.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger(
            MethodInfo.GetCurrentMethod()?.DeclaringType);

        private CategoryComparer m_categoryComparer;

        #region Event Handler

        public event EventHandler NodeChecked;

        #endregion Event Handler

        public CtrlCategoryCheckedPanel()
        {
            InitializeVariable();
            RegisterHandlers();
        }

        private void RegisterHandlers()
        {
            CtrlTreeList.BeforeCheck += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(CtrlTreeList_BeforeCheck);
            CtrlTreeList.AfterCheck += new Crownwood.DotNetMagic.Controls.NodeEventHandler(CtrlTreeList_AfterCheck);
        }

        private void CtrlTreeList_BeforeCheck(Crownwood.DotNetMagic.Controls.TreeControl sender,
            Crownwood.DotNetMagic.Controls.CancelNodeEventArgs e)
        {
            // A node with no parent sits at the top of the tree, so cancelling here means only
            // nested categories can be ticked or unticked. A null node is cancelled as well.
            if (e.Node?.Parent == null)
            {
                e.Cancel = true;
            }
        }

        private void InitializeVariable()
        {
            m_categoryComparer = new CategoryComparer();
            this.BorderStyle = BorderStyle.None;
        }

        protected override IItemTree _loadItems(
                            IEntityItem rootEntity)
        {
            // rootEntity is not used; the tree always comes from CategoryDB.Clone with
            // m_categoryComparer passed in.
            return CategoryDB.Clone(m_categoryComparer);
        }

        /// <summary>
        /// C# requires both out flags to be set on every return path. Here each path sets them to
        /// true, including null input and a caught failure.
        /// </summary>
        protected override IEntityItem[] _checkItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled)
        {
            try
            {
                if (parentEntity == null)
                {
                    ifCheck = true;
                    ifEnabled = true;
                    return new IEntityItem[] { };
                }

                ifCheck = true;
                ifEnabled = true;

                // Only relations that lead to Category entities through the Normal relation type
                // are listed. For example, a parent related to two categories and one entity of
                // another type yields two ids.
                var relationEntityIds = EntityRelationDB.ListAllIds(
                    parentEntity.EntityType, parentEntity.Id,
                    EntityType.Category, EntityRelationType.Normal);

                List<IEntityItem> entityItemList = new List<IEntityItem>();
                for (int i = 0; i < relationEntityIds.Length; i++)
                {
                    var item =
                        CommonDB.GetEntityItem(new PELDEBEX.ServerCluster.Object.Entity(EntityType.Category, relationEntityIds[i]));
                    // An id that no longer resolves to an item is skipped, so the returned array
                    // never holds null entries.
                    if (item != null)
                    {
                        entityItemList.Add(item);
                    }
                }

                return entityItemList.ToArray();
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and the caller gets an empty array as if
                // nothing were related.
                _logger.LogError(ex, @"[_checkItems]:");
                ifCheck = true;
                ifEnabled = true;
                return new IEntityItem[] { };
            }
        }

        private void CtrlTreeList_AfterCheck(Crownwood.DotNetMagic.Controls.TreeControl sender,
            Crownwood.DotNetMagic.Controls.NodeEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }

            try
            {
                // The event carries empty arguments, so subscribers must read the checked state
                // from the tree themselves. A throwing subscriber is logged rather than allowed to
                // break the tree's check handling.
                NodeChecked?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, @"[CtrlTreeList_AfterCheck]:");
            }
        }
    }
}
