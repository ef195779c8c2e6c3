// Stand-in for Crownwood DotNetMagic's TreeControl and Node (no registry serves DotNetMagic):
// a WinForms TreeView underneath, raising the check and drag events in DotNetMagic's own form.
using System;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public class Node : TreeNode
    {
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(Node node)
        {
            Node = node;
        }

        public Node Node { get; }
    }

    public class CancelNodeEventArgs : NodeEventArgs
    {
        public CancelNodeEventArgs(Node node) : base(node)
        {
        }

        public bool Cancel { get; set; }
    }

    public class StartDragEventArgs : EventArgs
    {
        public StartDragEventArgs(Node node)
        {
            Node = node;
        }

        public Node Node { get; }
        public object Object { get; set; }
        public DragDropEffects Effect { get; set; }
    }

    public delegate void NodeEventHandler(TreeControl tc, NodeEventArgs e);
    public delegate void CancelNodeEventHandler(TreeControl tc, CancelNodeEventArgs e);
    public delegate void StartDragEventHandler(TreeControl tc, StartDragEventArgs e);

    public class TreeControl : TreeView
    {
        public new event CancelNodeEventHandler BeforeCheck;
        public new event NodeEventHandler AfterCheck;
        public event StartDragEventHandler NodeDrag;

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            // Cancel keeps the node's old check state.
            var args = new CancelNodeEventArgs(e.Node as Node);
            BeforeCheck?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            AfterCheck?.Invoke(this, new NodeEventArgs(e.Node as Node));
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // A set Object is dragged with the Effect the handlers chose.
            var args = new StartDragEventArgs(e.Item as Node);
            NodeDrag?.Invoke(this, args);
            OnNodeDrag(args);
            if (args.Object != null)
                DoDragDrop(args.Object, args.Effect);
        }

        protected virtual void OnNodeDrag(StartDragEventArgs e)
        {
        }
    }
}
