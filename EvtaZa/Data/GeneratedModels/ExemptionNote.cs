using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>A note an administrator leaves on an application.</summary>
    public class ExemptionNote
    {
        [Key]
        public int ExemptionNoteID { get; set; }
        public int ExemptionID { get; set; }
        public string ExemptionNoteTitle { get; set; }
        public string ExemptionNoteDescription { get; set; }
        public DateTime CreateDate { get; set; }
        public bool IsRead { get; set; }
        public bool IsDeleted { get; set; }
    }
}
