using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.FormModels
{
    /// <summary>The fields of the add-note dialog.</summary>
    public class AddNoteFormModel
    {
        [Required]
        public string Title { get; set; }
        [Required]
        public string Description { get; set; }
    }
}
