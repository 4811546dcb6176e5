namespace Brimevel.TabSecret.Lang
{
    internal static class Tokens
    {
        public const string TabPrefix = "$brimevel_tabsecret_tab_";
        public const string UiNew = "$brimevel_tabsecret_ui_new";
        public const string UiSearchPlaceholder = "$brimevel_tabsecret_ui_search_placeholder";
        public const string UiNewBadge = "$brimevel_tabsecret_ui_new_badge";
        public const string MsgRepairedN = "$brimevel_tabsecret_msg_repaired_n";
        public const string MsgCraftClamped = "$brimevel_tabsecret_msg_craft_clamped";

        public static string ForTab(string tabKey)
        {
            // The "new" tab has its own token; every other tab key is appended to TabPrefix, e.g.
            // "weapons" gives "$brimevel_tabsecret_tab_weapons".
            return tabKey == "new" ? UiNew : TabPrefix + tabKey;
        }
    }
}
