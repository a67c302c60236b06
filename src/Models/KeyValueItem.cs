namespace ChatPointX.Models
{
    /// <summary>
    /// A key with its shown text, as in pickers and search-key value lists.
    /// </summary>
    public class KeyValueItem
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public KeyValueItem(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
