using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>A kind of exemption and the attachments it needs (comma-separated).</summary>
    public class ExemptionType
    {
        [Key]
        public int ExemptionTypeId { get; set; }
        public string ET_Title { get; set; }
        public string ET_AttachmentsNeeded { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsDeleted { get; set; }
    }
}
