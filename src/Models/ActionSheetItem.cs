namespace ChatPointX.Models
{
    /// <summary>
    /// One row of an on-page action sheet: Key names the action (the label it was made with),
    /// Value is shown, Icon beside it; Action is "Item", "Cancel" or "Separator".
    /// </summary>
    public class ActionSheetItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Icon { get; set; }
        public string Action { get; set; }
        public bool IsHead { get; set; }

        public ActionSheetItem(string key, string value, string icon, string action)
        {
            Key = key;
            Value = value;
            Icon = icon;
            Action = action;
        }
    }
}
