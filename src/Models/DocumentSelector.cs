using System.Collections.Generic;

namespace ChatPointX.Models
{
    /// <summary>
    /// What a caller hands to DocumentSelectionPage and reads back after it: the documents picked
    /// there and whether the pick was confirmed.
    /// </summary>
    public class DocumentSelector
    {
        public bool AllowMultipleSelect { get; set; }
        public bool IncludeTargetDocLinks { get; set; }
        public List<long> DocumentIDs { get; set; } = new List<long>();
        public List<Document> Documents { get; } = new List<Document>();
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Documents.Clear();
            IsConfirmed = false;
        }

        public void Apply()
        {
            IsConfirmed = true;
        }
    }
}
