using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>One step in an application's history.</summary>
    public class ExemptionHistory
    {
        [Key]
        public int ExemptionHistoryID { get; set; }
        public int EH_ExemptionID { get; set; }
        public string EH_Title { get; set; }
        public string EH_Description { get; set; }
        public DateTime EH_CreateDate { get; set; }
        public bool EH_IsDeleted { get; set; }
    }
}
