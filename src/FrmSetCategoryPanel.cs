/*
 * Dialog that lets the user choose categories in a CtrlCategoryCheckedPanel and then confirm or
 * cancel. Two client actions drive it. ActionSelectIf reloads the tree and pre-selects the
 * categories passed in. ActionSetIf reads the final checked set back as Entity objects. Button
 * texts and the title come from LanguageService, and they are refreshed whenever the language
 * changes until the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Entity.EntityPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Config;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Client.Access.Cache.Shared;

namespace PELDEBEX.Client.Entity
{
    [ModuleAttribute("Entity.CategoryPanel.Modules.SetCategoryPanel", AllowMultipleInstances = true)]
    public sealed class FrmSetCategoryPanel : BaseForm
    {
        private CtrlCategoryCheckedPanel ctrlCategoryPanel;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnOk;

        public FrmSetCategoryPanel()
        {
            // InitializeComponent must run first because __SetResourceText and __InitializeEvents
            // use btnOk and btnCancel, which would still be null before it runs.
            InitializeComponent(); 
            __InitializeCategoryPanel();
            __InitializeEvents();
            this.RegisterHandlers();
        }

        private void __InitializeCategoryPanel()
        {
            // The panel is built in code instead of the designer. At 385 pixels high from the
            // top-left corner, it ends just above the buttons placed at y=396.
            ctrlCategoryPanel = new CtrlCategoryCheckedPanel();
            ctrlCategoryPanel.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right;
            ctrlCategoryPanel.Location = new System.Drawing.Point(0, 0);
            ctrlCategoryPanel.Name = "ctrlCategoryPanel";
            ctrlCategoryPanel.Size = new System.Drawing.Size(305, 385);
            ctrlCategoryPanel.TabIndex = 0;
            this.Controls.Add(this.ctrlCategoryPanel);
            __SetResourceText();
        }

        private void __InitializeEvents()
        {
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnOk.Click += new EventHandler(btnOk_Click);
            LanguageService.LanguageChanged += __DisplayLanguage;
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            AddSupportedAction(Framework.Actions.ActionClientType.ActionSelectIf, __DisplayCategory, false);
            AddSupportedAction(PELDEBEX.Client.Framework.Actions.ActionClientType.ActionSetIf, __DisplayCategorySetIf, false); 
        }

        private EventArgs __DisplayCategory(string key, object sender, EventArgs args)
        {
            // The tree is reloaded from the category root before anything is selected, so the
            // selection applies to the fresh tree. The cast below throws InvalidCastException if
            // the action passes anything other than EntityPanelArgs.
            ctrlCategoryPanel.LoadItems(CategoryDB.GetCategoryRoot(), null);

            EntityPanelArgs entityArgs = (EntityPanelArgs)args;
            if (entityArgs.Entities != null)
            {
                List<IEntityItem> entityItemList = new List<IEntityItem>();
                foreach (PELDEBEX.ServerCluster.Object.Entity entity in entityArgs.Entities)
                {
                    // Entities of any other type in the request are ignored, since only categories
                    // exist in this tree.
                    if (entity.EntityType == EntityType.Category)
                    {
                        var item = CommonDB.GetEntityItem(entity);
                        entityItemList.Add(item);
                    }
                }
                ctrlCategoryPanel.SelectItems(entityItemList.ToArray());
            }
            return EventArgs.Empty;
        }

        private EventArgs __DisplayCategorySetIf(string key, object sender, EventArgs args)
        {
            // The result is the checked items, plus those newly added, minus those newly removed.
            // For example, checked {A, B}, added {C} and removed {B} gives {A, C}.
            List<IEntityItem> checkedEntityItemList = new List<IEntityItem>(ctrlCategoryPanel.CtrlTreeList.CheckedItems);
            checkedEntityItemList.AddRange(ctrlCategoryPanel.CtrlTreeList.AddedCheckedItems);

            foreach (var item in ctrlCategoryPanel.CtrlTreeList.RemovedCheckedItems)
            {
                if (checkedEntityItemList.Contains(item))
                    checkedEntityItemList.Remove(item);
            }

            List<PELDEBEX.ServerCluster.Object.Entity> entityList = new List<PELDEBEX.ServerCluster.Object.Entity>();
            foreach (var entityItem in checkedEntityItemList)
            {
                entityList.Add(entityItem.Entity);
            }

            // Only the Entity of each item is returned. The second argument of EntityPanelArgs is
            // null.
            return new EntityPanelArgs(entityList, null);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void __DisplayLanguage(object sender, string lang)
        {
            if (this.InvokeRequired)
            {
                // LanguageChanged may be raised off the UI thread. BeginInvoke queues the text
                // update on the form's thread without waiting for it.
                this.BeginInvoke(new Action(__SetResourceText));
            }
            else
            {
                __SetResourceText();
            }
        }

        private void __SetResourceText()
        {
            this.Text = LanguageService.GetString(LanguageItems.FrmSetLibraryPanel, EntityName.CategoryPlural);
            this.btnCancel.Text = LanguageService.GetString(LanguageItems.FrmSetLibraryPanel, LanguageItemType.BUTTON, PELDEBEXControlName.btnCancel);
            this.btnOk.Text = LanguageService.GetString(LanguageItems.FrmSetLibraryPanel, LanguageItemType.BUTTON, PELDEBEXControlName.btnOk);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing stops the language service from holding a delegate that points at
                // this form after disposal.
                LanguageService.LanguageChanged -= __DisplayLanguage;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK sits to the left of Cancel, and both are anchored bottom-right. AcceptButton and
        /// CancelButton map Enter and Esc to them. The fixed "OK", "Cancel" and title texts set
        /// here are replaced by __SetResourceText in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSetCategoryPanel));
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(219, 396);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Location = new System.Drawing.Point(138, 396);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            // 
            // FrmSetCategoryPanel
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(306, 427);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmSetCategoryPanel";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FrmSetCategoryPanel";
            this.ResumeLayout(false);
        }
    }
}
