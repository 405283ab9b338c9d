using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>An HTML snippet for the meeting agenda, found by its description.</summary>
    public class TemplateHTML
    {
        [Key]
        public int TemplateHTMLId { get; set; }
        public string HTMLDescription { get; set; }
        public string HtmlString { get; set; }
    }
}
