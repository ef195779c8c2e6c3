/*
 * Shows every category in a checkable tree and pre-checks the categories linked to a given parent
 * entity. The constructor creates the sort comparer, then hooks the tree's check events.
 * _loadItems fills the tree from a sorted clone of the category cache, and _checkItems turns the
 * parent's child-category ids into items. Every path of _checkItems reports boxes as checked and
 * enabled. Any change to a check mark raises NodeChecked.
 */
namespace PELDEBEX.Client.Entity
{
    using System;
    using System.Collections.Generic;
    using PELDEBEX.Client.Access.Cache.Shared;
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Framework.Entity.TreeViewPanel;
    using PELDEBEX.ServerCluster.Object;

    /// <summary>
    /// 类别选择控件
    /// </summary>
    public class ctrlCategoryCheckedPanel : CtrlTreeListPanel
    {
        #region Fields
        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog mLog = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set once in InitializeVariable and handed to CategoryDB.Clone so the loaded category
        /// tree comes back in its order.
        /// </summary>
        private CategoryComparer mComparer;
        #endregion

        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        public ctrlCategoryCheckedPanel()
        {
            // Creates the comparer that _loadItems later passes to CategoryDB.Clone.
            InitializeVariable();
            BindEvent();
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void BindEvent()
        {
            // The BeforeCheck handler has an empty body, so it never cancels a check.
            this.CtrlTreeList.BeforeCheck += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(CtrlTreeList_BeforeCheck);
            this.CtrlTreeList.AfterCheck += new Crownwood.DotNetMagic.Controls.NodeEventHandler(CtrlTreeList_AfterCheck);
        }

        /// <param name="sender">事件触发者</param>
        /// <param name="e">传递的参数</param>
        private void CtrlTreeList_BeforeCheck(object sender, Crownwood.DotNetMagic.Controls.CancelNodeEventArgs e)
        {
        }

        /// <summary>
        /// 初始化变量
        /// </summary>
        private void InitializeVariable()
        {
            mComparer = new CategoryComparer();
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 加载类别信息
        /// </summary>
        /// <param name="rootEntity">根评价对象</param>
        /// <returns>类别信息</returns>
        protected override IItemTree _loadItems(IEntityItem rootEntity)
        {
            // 类别,全加载
            return CategoryDB.Clone(mComparer);
        }

        /// <summary>
        /// 需要选中的类别信息
        /// </summary>
        /// <param name="parentEntity"><<评价对象</param>
        /// <param name="ifCheck"><<是否由check</param>
        /// <param name="ifEnabled">是否由可用</param>
        /// <returns>需要选中的类别信息</returns>
        protected override IEntityItem[] _checkItems(IEntityItem parentEntity, out bool ifCheck, out bool ifEnabled)
        {
            try
            {
                // With no parent entity, nothing is pre-checked, but checkboxes stay enabled.
                if (parentEntity == null)
                {
                    ifCheck = true;
                    ifEnabled = true;

                    return new IEntityItem[] { };
                }

                // check
                ifCheck = true;
                ifEnabled = true;

                // part categories
                Guid[] categoryIds = EntityRelationDB.ListAllIds(parentEntity.EntityType, parentEntity.Id, EntityType.Category, EntityRelationType.EE_KR__PARENT_CHILD);
                List<IEntityItem> allCategory = new List<IEntityItem>();
                // Looks up each related id on its own, so one lookup per linked category.
                for (int i = 0; i < categoryIds.Length; i++)
                {
                    IEntityItem category = CommonDB.GetEntityItem(new PELDEBEX.ServerCluster.Object.Entity(EntityType.Category, categoryIds[i]));
                    // Ids whose item lookup gives null are skipped, so the result can be shorter
                    // than categoryIds; three ids with one missing item give two entries.
                    if (category != null) allCategory.Add(category);
                }

                return allCategory.ToArray();
            }
            catch (Exception ex)
            {
                // Any failure in the relation or item lookups is logged and turned into an empty
                // selection. The out flags must still be set here, because C# needs them assigned
                // on every return path.
                mLog.Error(Framework.LibraryHelper.CI18NHelper.GetMemo("获取名称失败、类别信息加载失败。"), ex);

                // check
                ifCheck = true;
                ifEnabled = true;

                return new IEntityItem[] { };
            }
        }

        /// <summary>
        /// 处理事件
        /// </summary>
        /// <param name="sender">事件发出者</param>
        /// <param name="e">包含选中节点信息</param>
        private void CtrlTreeList_AfterCheck(object sender, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
        {
            // Check events without a node are ignored.
            if (e.Node == null) return;
            try
            {
                // The event is null when no one has subscribed.
                if (NodeChecked != null)
                {
                    // The arguments carry no node, so handlers must read the checked state from
                    // the panel themselves.
                    NodeChecked(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are logged and swallowed, so they never reach
                // the tree control's check handling.
                mLog.Error(Framework.LibraryHelper.CI18NHelper.GetMemo("未知内部错误（92）。"), ex);
            }
        }
        #endregion

        public event EventHandler NodeChecked;
    }
}
