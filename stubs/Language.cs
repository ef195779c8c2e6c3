// Replacement for the PELDEBEX client's language service and names (PELDEBEX.Client.Language,
// PELDEBEX.Client.Config, PELDEBEX.Library.ClientLibrary; not to be had): one plain English string
// table; the client may switch to another language's strings, which raises LanguageChanged.
using System.Collections.Generic;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedEventHandler(object sender, string language);

    public enum LanguageItemType
    {
        BUTTON
    }

    public static class LanguageItems
    {
        public const string FrmSetLibraryPanel = "FrmSetLibraryPanel";
    }

    public static class LanguageService
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "ProductName", "PELDEBEX" },
            { "Entity.Category", "Category" }, { "Entity.CategoryPlural", "Categories" },
            { "Entity.Account", "Account" }, { "Entity.AccountPlural", "Accounts" },
            { "Entity.Contact", "Contact" }, { "Entity.ContactPlural", "Contacts" },
            { "Entity.File", "File" }, { "Entity.FilePlural", "Files" },
            { "Item.Document", "Document" }, { "Item.DocumentPlural", "Documents" },
            { "Item.Note", "Note" }, { "Item.NotePlural", "Notes" },
            { "Item.Roster", "Roster" }, { "Item.RosterPlural", "Rosters" },
            { "Item.Scan", "Scan" }, { "Item.ScanPlural", "Scans" },
            { LanguageItems.FrmSetLibraryPanel, "Set {0}" },
            { "FrmSetLibraryPanel.BUTTON.btnOk", "OK" },
            { "FrmSetLibraryPanel.BUTTON.btnCancel", "Cancel" },
            { "Common.Message.51.Caption", "Categories" },
            { "Common.Message.59", "The root and the public category are shared to users: only a user allowed to share categories may assign items to them." },
            { "获取名称失败、类别信息加载失败。", "Could not read the names: the categories could not be loaded." },
            { "未知内部错误（92）。", "Unknown internal error (92)." },
            { LanguageConstant.ITEM_BULK_EMAIL, "Bulk Email" },
            { LanguageConstant.ITEM_BULK_SMS, "Bulk SMS" },
            { LanguageConstant.ITEM_NOTE, "Note" },
            { LanguageConstant.MENU_BULK_EMAIL_ANALYTICS, "Bulk Email Analytics" },
            { LanguageConstant.MENU_COPY_TO, "Copy To" },
            { LanguageConstant.MENU_CREATE_ITEM, "New {0}" },
            { LanguageConstant.MENU_EDIT_ITEM, "Edit {0}" },
            { LanguageConstant.MENU_MOVE_TO, "Move To" },
            { LanguageConstant.MENU_NEW_CONTACT, "New Mailing List" },
            { LanguageConstant.MENU_NEW_NOTE, "New {0} for {1}" },
            { LanguageConstant.MENU_NEW_PORTFOLIO, "New {0} for {1}" },
            { LanguageConstant.MENU_PASTE, "Paste" },
            { LanguageConstant.MENU_REMOVE_ITEM, "Remove" },
            { LanguageConstant.MENU_SHARE_TO, "Share To" },
            { LanguageConstant.MSG_APPEND_ITEM_TO, "Add the {0} '{1}' to the {2} '{3}'?" },
            { LanguageConstant.MSG_CANNOT_DELETE_CATEGORY, "'{1}' can't be deleted: '{0}' in it belongs to another user." },
            { LanguageConstant.MSG_INSUFFICIENT_PRIVILEGE, "You don't have the rights to do this." },
            { LanguageConstant.MSG_INVAILD_DELETE, "The {0} is still linked to other items and can't be deleted." },
            { LanguageConstant.MSG_MOVE_CATEGORY, "Move the {0} '{1}' to the {2} '{3}'?" },
            { LanguageConstant.MSG_MOVE_DUPLICATE_CATEGORY, "'{2}' already has a {0} named '{1}'." },
            { LanguageConstant.MSG_MOVE_SHARED_CATEGORY, "'{2}' is shared to users. Move the {0} '{1}' into it?" },
            { LanguageConstant.MSG_MOVE_SHARED_USED_CATEGORY, "'{0}' can't be moved to '{1}': their sharing doesn't allow it." },
            { LanguageConstant.MSG_NO_DELETE_CATEGORY, "The {0} could not be deleted." },
            { LanguageConstant.MSG_NO_MOVE_CATEGORY, "The {0} could not be moved." },
            { LanguageConstant.MSG_OPERATION_FAIL, "The operation failed." },
            { LanguageConstant.MSG_REMOVE_ITEM, "Remove the {0} '{1}'?" },
            { LanguageConstant.MSG_REMOVE_ITEM_FROM, "Remove the {0} '{1}' from the {2} '{3}'?" },
            { LanguageConstant.MSG_RESTRICT_CLIENT_ADD, "You may not add this item to the shared {0} '{1}'." },
            { LanguageConstant.MSG_SHARE_INSUFFICIENT_PRIVILEGE, "Only the owner of the {0} '{1}' may move it." },
            { LanguageConstant.MSG_SYS_BUILTIN, "'{0}' is built into the system and can't be changed." },
            { LanguageConstant.TITLE_ADD_ITEM, "Add Item" },
            { LanguageConstant.TITLE_APPEND_ITEM, "Add Item" },
            { LanguageConstant.TITLE_DELETE_CATEGORY, "Delete Category" },
            { LanguageConstant.TITLE_ERROR, "Error" },
            { LanguageConstant.TITLE_MOVE_CATEGORY, "Move Category" },
            { LanguageConstant.TITLE_MOVE_ITEM, "Move Item" },
            { LanguageConstant.TITLE_OPERATION_ITEM, "Operation" },
            { LanguageConstant.TITLE_REMOVE_ITEM, "Remove Item" },
            { LanguageConstant.TITLE_SHARE_ITEM, "Share Item" },
        };

        private static IDictionary<string, string> _strings = English;

        public static event LanguageChangedEventHandler LanguageChanged;

        public static string ProductName => GetString("ProductName");

        /// <summary>The text of the key (the key itself when there is none), formatted with args.</summary>
        public static string GetString(string key, params object[] args)
        {
            if (!_strings.TryGetValue(key, out var text) && !English.TryGetValue(key, out text))
                text = key;
            return args.Length == 0 ? text : string.Format(text, args);
        }

        public static string GetString(string form, LanguageItemType itemType, string control)
        {
            return GetString(form + "." + itemType + "." + control);
        }

        /// <summary>The client switches language: these strings over the English ones.</summary>
        public static void SetLanguage(string language, IDictionary<string, string> strings)
        {
            _strings = strings;
            LanguageChanged?.Invoke(null, language);
        }
    }

    public static class LanguageConstant
    {
        public const string ITEM_BULK_EMAIL = "ITEM_BULK_EMAIL";
        public const string ITEM_BULK_SMS = "ITEM_BULK_SMS";
        public const string ITEM_NOTE = "ITEM_NOTE";
        public const string MENU_BULK_EMAIL_ANALYTICS = "MENU_BULK_EMAIL_ANALYTICS";
        public const string MENU_COPY_TO = "MENU_COPY_TO";
        public const string MENU_CREATE_ITEM = "MENU_CREATE_ITEM";
        public const string MENU_EDIT_ITEM = "MENU_EDIT_ITEM";
        public const string MENU_MOVE_TO = "MENU_MOVE_TO";
        public const string MENU_NEW_CONTACT = "MENU_NEW_CONTACT";
        public const string MENU_NEW_NOTE = "MENU_NEW_NOTE";
        public const string MENU_NEW_PORTFOLIO = "MENU_NEW_PORTFOLIO";
        public const string MENU_PASTE = "MENU_PASTE";
        public const string MENU_REMOVE_ITEM = "MENU_REMOVE_ITEM";
        public const string MENU_SHARE_TO = "MENU_SHARE_TO";
        public const string MSG_APPEND_ITEM_TO = "MSG_APPEND_ITEM_TO";
        public const string MSG_CANNOT_DELETE_CATEGORY = "MSG_CANNOT_DELETE_CATEGORY";
        public const string MSG_INSUFFICIENT_PRIVILEGE = "MSG_INSUFFICIENT_PRIVILEGE";
        public const string MSG_INVAILD_DELETE = "MSG_INVAILD_DELETE";
        public const string MSG_MOVE_CATEGORY = "MSG_MOVE_CATEGORY";
        public const string MSG_MOVE_DUPLICATE_CATEGORY = "MSG_MOVE_DUPLICATE_CATEGORY";
        public const string MSG_MOVE_SHARED_CATEGORY = "MSG_MOVE_SHARED_CATEGORY";
        public const string MSG_MOVE_SHARED_USED_CATEGORY = "MSG_MOVE_SHARED_USED_CATEGORY";
        public const string MSG_NO_DELETE_CATEGORY = "MSG_NO_DELETE_CATEGORY";
        public const string MSG_NO_MOVE_CATEGORY = "MSG_NO_MOVE_CATEGORY";
        public const string MSG_OPERATION_FAIL = "MSG_OPERATION_FAIL";
        public const string MSG_REMOVE_ITEM = "MSG_REMOVE_ITEM";
        public const string MSG_REMOVE_ITEM_FROM = "MSG_REMOVE_ITEM_FROM";
        public const string MSG_RESTRICT_CLIENT_ADD = "MSG_RESTRICT_CLIENT_ADD";
        public const string MSG_SHARE_INSUFFICIENT_PRIVILEGE = "MSG_SHARE_INSUFFICIENT_PRIVILEGE";
        public const string MSG_SYS_BUILTIN = "MSG_SYS_BUILTIN";
        public const string TITLE_ADD_ITEM = "TITLE_ADD_ITEM";
        public const string TITLE_APPEND_ITEM = "TITLE_APPEND_ITEM";
        public const string TITLE_DELETE_CATEGORY = "TITLE_DELETE_CATEGORY";
        public const string TITLE_ERROR = "TITLE_ERROR";
        public const string TITLE_MOVE_CATEGORY = "TITLE_MOVE_CATEGORY";
        public const string TITLE_MOVE_ITEM = "TITLE_MOVE_ITEM";
        public const string TITLE_OPERATION_ITEM = "TITLE_OPERATION_ITEM";
        public const string TITLE_REMOVE_ITEM = "TITLE_REMOVE_ITEM";
        public const string TITLE_SHARE_ITEM = "TITLE_SHARE_ITEM";
    }
}

namespace PELDEBEX.Client.Config
{
    public static class EntityName
    {
        public static string Category => LanguageService.GetString("Entity.Category");
        public static string CategoryPlural => LanguageService.GetString("Entity.CategoryPlural");
    }

    public static class ItemName
    {
        public static string Document => LanguageService.GetString("Item.Document");
        public static string DocumentPlural => LanguageService.GetString("Item.DocumentPlural");
        public static string Note => LanguageService.GetString("Item.Note");
        public static string NotePlural => LanguageService.GetString("Item.NotePlural");
        public static string Roster => LanguageService.GetString("Item.Roster");
        public static string RosterPlural => LanguageService.GetString("Item.RosterPlural");
        public static string Scan => LanguageService.GetString("Item.Scan");
        public static string ScanPlural => LanguageService.GetString("Item.ScanPlural");
    }

    public static class PELDEBEXControlName
    {
        public const string btnOk = "btnOk";
        public const string btnCancel = "btnCancel";
    }

    public static class Administration
    {
        public static bool IsAllowed(Permission permission) => ServerProvider.Server.Permissions.Contains(permission);
    }
}

namespace PELDEBEX.Client.Framework.LibraryHelper
{
    public static class CI18NHelper
    {
        /// <summary>The table's text for a memo written in the source, or the memo itself.</summary>
        public static string GetMemo(string text) => LanguageService.GetString(text);
    }
}

namespace PELDEBEX.Library.ClientLibrary
{
    public static class Entity
    {
        public static string GetEntityName(EntityType type, bool ifLowerCase, bool ifPlural)
        {
            var name = LanguageService.GetString("Entity." + type + (ifPlural ? "Plural" : ""));
            return ifLowerCase ? name.ToLower() : name;
        }
    }
}
