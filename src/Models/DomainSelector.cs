using System.Collections.Generic;
using System.Linq;

namespace ChatPointX.Models
{
    /// <summary>
    /// What a caller hands to DomainSelectionPage and reads back after it: the domains picked
    /// there and whether the pick was confirmed.
    /// </summary>
    public class DomainSelector
    {
        public bool AllowMultipleSelect { get; set; }
        public List<long> DomainIDs { get; set; } = new List<long>();
        public List<Domain> Domains { get; } = new List<Domain>();
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Domains.Clear();
            DomainIDs = new List<long>();
            IsConfirmed = false;
        }

        /// <summary>Confirms the pick: the ids follow the picked domains.</summary>
        public void Apply()
        {
            DomainIDs = Domains.Select(d => d.ID).ToList();
            IsConfirmed = true;
        }
    }
}
