// Stand-ins for the client program's own parts (not rebuilt): its item forms (ItemAction), the
// Documents, Note, Roster and ContactCenters modules, the bulk email analysis view and the list
// views that items are dragged from. The category form works in its plainest form; the others
// keep what they were asked, so a run or a test can show it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Module
{
    public static class ModuleNames
    {
        public const string Documents = "Documents.Modules.DocumentsPanel";
        public const string Note = "Note.Modules.NotePanel";
        public const string Roster = "Roster.Modules.RosterPanel";
        public const string ContactCenters = "ContactCenters.Modules.ContactCentersPanel";
    }
}

namespace PELDEBEX.ServerCluster.Document
{
    public static class FollowupAction
    {
        public const string MoveDocument = "MoveDocument";
        public const string NewDocument = "NewDocument";
        public const string PasteLocalDocument = "PasteLocalDocument";
        public const string NewNote = "NewNote";
        public const string NewRoster = "NewRoster";
    }

    /// <summary>A document of the document depot.</summary>
    public class DepotItem
    {
    }
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel
{
    /// <summary>The client's note list, that notes are dragged from.</summary>
    public class NoteListView
    {
    }

    /// <summary>The client's roster list, that rosters are dragged from.</summary>
    public class RosterListView
    {
    }
}

namespace PELDEBEX.Client.Framework
{
    public static class Views
    {
        public static List<IList<Guid>> BulkEmailAnalyses { get; } = new List<IList<Guid>>();

        public static void ShowBulkEmailAnalysis(IList<Guid> ids) => BulkEmailAnalyses.Add(ids);
    }

    /// <summary>A module of the client: keeps the actions performed on it and shows them in its window.</summary>
    public abstract class HostModule : BaseForm
    {
        public static List<HostModule> Performed { get; } = new List<HostModule>();

        private readonly string[] _actions;

        protected HostModule(params string[] actions)
        {
            _actions = actions;
            RegisterHandlers();
        }

        public string Action { get; private set; }
        public EventArgs Args { get; private set; }
        public bool Shown { get; private set; }

        public override void RegisterHandlers()
        {
            foreach (var action in _actions)
                AddSupportedAction(action, Perform, false);
        }

        private EventArgs Perform(string key, object sender, EventArgs args)
        {
            Action = key;
            Args = args;
            Text = GetType().Name + ": " + key;
            Performed.Add(this);
            return EventArgs.Empty;
        }

        /// <summary>Shows its window, never modal, so a run goes on.</summary>
        public override DialogResult ShowUI(bool modal, IWin32Window owner, bool ifActivate)
        {
            Shown = true;
            return base.ShowUI(false, owner, ifActivate);
        }
    }

    [Module(ModuleNames.Documents)]
    public class DocumentsModule : HostModule
    {
        public DocumentsModule() : base(ServerCluster.Document.FollowupAction.NewDocument, ServerCluster.Document.FollowupAction.MoveDocument,
            ServerCluster.Document.FollowupAction.PasteLocalDocument)
        {
        }
    }

    [Module(ModuleNames.Note)]
    public class NoteModule : HostModule
    {
        public NoteModule() : base(ServerCluster.Document.FollowupAction.NewNote)
        {
        }
    }

    [Module(ModuleNames.Roster)]
    public class RosterModule : HostModule
    {
        public RosterModule() : base(ServerCluster.Document.FollowupAction.NewRoster)
        {
        }
    }

    [Module(ModuleNames.ContactCenters)]
    public class ContactCentersModule : HostModule
    {
        public ContactCentersModule() : base("New")
        {
        }
    }
}

namespace PELDEBEX.Library.ClientLibrary
{
    /// <summary>The client's item forms: each call is kept with the panel it came from.</summary>
    public static class ItemAction
    {
        public static List<(string Action, object Panel)> Asked { get; } = new List<(string, object)>();

        /// <summary>New Category: the category form's name, as a category under the panel's selected one.</summary>
        public static void AddItem(object panel)
        {
            var selected = (CategoryItem)((CtrlTreeViewPanel)panel).CtrlTreeView.SelectedNode;
            var name = FrmCategory.Ask("New Category", string.Empty);
            if (name != null)
                CategoryDB.Add(name, selected.CategoryId);
        }

        public static void AddItem(object panel, EntityType type) => Asked.Add(("AddItem " + type, panel));

        /// <summary>Edit Category: the panel's selected category takes the category form's name.</summary>
        public static void EditItem(object panel)
        {
            var selected = (CategoryItem)((CtrlTreeViewPanel)panel).CtrlTreeView.SelectedNode;
            var name = FrmCategory.Ask("Edit Category", selected.CategoryName);
            if (name != null)
                CategoryDB.Rename(selected.CategoryId, name);
        }

        public static void NewBulkEmail(object panel) => Asked.Add(("NewBulkEmail", panel));
        public static void NewBulkSMS(object panel) => Asked.Add(("NewBulkSMS", panel));
        public static void NewNote(object panel) => Asked.Add(("NewNote", panel));
        public static void NewEmail(object panel) => Asked.Add(("NewEmail", panel));
        public static void NewSMS(object panel) => Asked.Add(("NewSMS", panel));
        public static void NewAppointment(object panel) => Asked.Add(("NewAppointment", panel));
        public static void NewTask(object panel) => Asked.Add(("NewTask", panel));
        public static void NewPhoneCall(object panel) => Asked.Add(("NewPhoneCall", panel));
    }

    /// <summary>The client's category form: a name box, OK and Cancel.</summary>
    public class FrmCategory : Form
    {
        private readonly TextBox _name = new TextBox { Dock = DockStyle.Top };

        private FrmCategory(string title, string name)
        {
            Text = title;
            _name.Text = name;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Left };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Controls.AddRange(new Control[] { ok, cancel, _name });
            AcceptButton = ok;
            CancelButton = cancel;
            ActiveControl = _name;
            ClientSize = new System.Drawing.Size(240, 60);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>The name the user gives on OK, or null on Cancel.</summary>
        public static string Ask(string title, string name)
        {
            using (var form = new FrmCategory(title, name))
                return form.ShowDialog(Client.Global.Global.FrmMain) == DialogResult.OK ? form._name.Text : null;
        }
    }
}
