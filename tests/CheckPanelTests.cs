/*
 * Tests the category comparer and three category tree panels against the server that ClientTest
 * builds. Each tree test links the contact to categories with a chosen relation type and loads the
 * panel from the category root. It then checks the tree's shape, which nodes start ticked, which
 * ticks or unticks set from code are kept or undone, and how many NodeChecked events are raised.
 * The fixture adds categories out of name order, so each expected shape string also shows that the
 * panel sorts its nodes by name.
 */
using System;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace PELDEBEX.Client.Entity.Tests
{
    public class CheckPanelTests : ClientTest
    {
        /// <summary>
        /// A CategoryItem subclass with a fresh id and no name; the comparer is expected to return
        /// -1 when this is the second argument, even though it derives from CategoryItem.
        /// </summary>
        private class SubCategoryItem : CategoryItem
        {
            public SubCategoryItem() : base(Guid.NewGuid())
            {
            }
        }

        [Fact]
        public void Comparer_SortsByName_AscendingDescendingOrNone_AndNonCategoriesAsMinusOne()
        {
            var alpha = new CategoryItem(Guid.NewGuid()) { CategoryName = "Alpha" };
            var beta = new CategoryItem(Guid.NewGuid()) { CategoryName = "Beta" };
            var comparer = new CategoryComparer();

            // The default order is ascending by CategoryName, so Alpha against Beta is negative
            // and Beta against Alpha is positive.
            Assert.True(comparer.Compare(alpha, beta) < 0);
            Assert.True(comparer.Compare(beta, alpha) > 0);
            // Descending flips the sign for the same pair.
            comparer.SortOrder = SortOrder.Descending;
            Assert.True(comparer.Compare(alpha, beta) > 0);
            // With None, any two categories compare as equal.
            comparer.SortOrder = SortOrder.None;
            Assert.Equal(0, comparer.Compare(alpha, beta));
            // A first argument that is not a category, here a plain string, gives exactly -1 even
            // while SortOrder is None.
            Assert.Equal(-1, comparer.Compare("Alpha", beta));
            Assert.Equal(-1, comparer.Compare(alpha, new SubCategoryItem()));
        }

        [Fact]
        public void CheckedPanel_ShowsSortedTree_TicksNormalLinks_RefusesTopLevel_RaisesNodeChecked()
        {
            // The Normal link to VIP is the only one expected to be ticked. The PrimaryLink to
            // Suppliers is ignored, and the Normal link to an id that no category has adds neither
            // a node nor a tick.
            Link(Vip, Contact, EntityRelationType.Normal);
            Link(Suppliers, Contact, EntityRelationType.PrimaryLink);
            Link(Guid.NewGuid(), Contact, EntityRelationType.Normal);
            using var panel = new CtrlCategoryCheckedPanel();
            var raised = 0;
            panel.NodeChecked += (s, e) => raised++;

            panel.LoadItems(CategoryDB.GetCategoryRoot(), Contact);

            var tree = panel.CtrlTreeList;
            Assert.Equal("All Categories(Customers(Prospects,VIP),Public,Suppliers)", Shape(tree.Nodes));
            Assert.Equal(new[] { "VIP" }, Ticked(tree));
            // Ticking the root from code is undone at once and raises no NodeChecked, so raised is
            // still 0.
            Node(tree, "All Categories").Checked = true;
            Assert.False(Node(tree, "All Categories").Checked);
            Assert.Equal(0, raised);
            // Ticking Public and unticking VIP are both accepted and raise one event each, which
            // gives the count of 2.
            Node(tree, "Public").Checked = true;
            Node(tree, "VIP").Checked = false;
            Assert.Equal(new[] { "Public" }, Ticked(tree));
            Assert.Equal(2, raised);
        }

        [Fact]
        public void OlderCheckedPanel_TicksParentChildLinks_WithoutTopLevelGuard()
        {
            // This older panel ticks the ParentChild link to Prospects and leaves the Normal link
            // to VIP unticked, which is the reverse of the newer panel's choice.
            Link(Prospects, Contact, EntityRelationType.EE_KR__PARENT_CHILD);
            Link(Vip, Contact, EntityRelationType.Normal);
            using var panel = new ctrlCategoryCheckedPanel();
            var raised = 0;
            panel.NodeChecked += (s, e) => raised++;

            panel.LoadItems(CategoryDB.GetCategoryRoot(), Contact);

            var tree = panel.CtrlTreeList;
            Assert.Equal("All Categories(Customers(Prospects,VIP),Public,Suppliers)", Shape(tree.Nodes));
            Assert.Equal(new[] { "Prospects" }, Ticked(tree));
            // There is no top-level guard here. The root keeps its tick and is listed before
            // Prospects in tree order, and exactly one event is raised.
            Node(tree, "All Categories").Checked = true;
            Assert.Equal(new[] { "All Categories", "Prospects" }, Ticked(tree));
            Assert.Equal(1, raised);
        }

        [Fact]
        public void TreeListPanel_TicksAssignedCategories_GuardsSharedRootAndPublic_NeverUntick()
        {
            // The contact is assigned to Customers. Sharing the root and Public with another user
            // sets up the refusals that follow.
            Link(Customers, Contact, EntityRelationType.AssignToCategory);
            Server.Categories[Root].SharedToUsers.Add(Guid.NewGuid());
            Server.Categories[Public].SharedToUsers.Add(Guid.NewGuid());
            using var panel = new ctrlCategoryTreeListPanel();
            var raised = 0;
            panel.NodeChecked += (s, e) => raised++;

            panel.LoadItems(CategoryDB.GetCategoryRoot(), Contact);

            var tree = panel.CtrlTreeList;
            Assert.Equal(new[] { "Customers" }, Ticked(tree));
            // Both ticks are undone and each shows the same message, so two identical texts are
            // recorded and Customers is still the only tick.
            Node(tree, "All Categories").Checked = true;
            Node(tree, "Public").Checked = true;
            Assert.Equal(new[] { "Customers" }, Ticked(tree));
            Assert.Equal(new[] { LanguageService.GetString("Common.Message.59"), LanguageService.GetString("Common.Message.59") }, Messages);
            // Suppliers ticks and Customers unticks without a prompt. After AllowShareCategory is
            // granted, Public ticks silently. That makes three events, and the message count stays
            // at 2.
            Node(tree, "Suppliers").Checked = true;
            Node(tree, "Customers").Checked = false;
            Server.Permissions.Add(Permission.AllowShareCategory);
            Node(tree, "Public").Checked = true;
            Assert.Equal(new[] { "Public", "Suppliers" }, Ticked(tree));
            Assert.Equal(3, raised);
            Assert.Equal(2, Messages.Count);
            // With the public id cleared to Guid.Empty, a plain child such as Prospects still
            // ticks, giving three ticks in depth-first order.
            Server.PublicCategoryId = Guid.Empty;
            Node(tree, "Prospects").Checked = true;
            Assert.Equal(new[] { "Prospects", "Public", "Suppliers" }, Ticked(tree));
        }
    }
}
