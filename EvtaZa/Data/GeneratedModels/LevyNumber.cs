using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>A levy number belonging to an application.</summary>
    public class LevyNumber
    {
        [Key]
        public int LevyNoID { get; set; }
        public int LevyNo_ExemptionID { get; set; }
        public string LevyNo_LevyNumber { get; set; }
        public DateTime LevyNo_CreateDate { get; set; }
        public bool LevyNo_IsDeleted { get; set; }
    }
}
