using System.Collections.Generic;
namespace ChatPointX.Models
{
    /// <summary>
    /// Heading for a list of selectable key/value items (the variables, operators and functions of
    /// the math expression builder): the list holds the items and carries the title shown above them.
    /// </summary>
    public class KeyValueItemGroup : List<Selectable<KeyValueItem>>
    {
        public string GroupName { get; set; }
        public KeyValueItemGroup(string groupName)
        {
            GroupName = groupName;
        }
    }
}
