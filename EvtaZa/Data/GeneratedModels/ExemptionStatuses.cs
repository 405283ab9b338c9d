using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>The name of an application status.</summary>
    public class ExemptionStatuses
    {
        [Key]
        public int ExemptionStatusId { get; set; }
        public string Name { get; set; }
    }
}
