/*
 * Plain data holders for an outgoing email, each with a recipient, a subject and an HTML body; the
 * second also carries a file name and a base64 string for an attachment.
 */
namespace JallaNo.Data.CustomModels
{
    public class EmailInfoModel
    {
        public string toAddress { get; set; }
        public string mailsubject { get; set; }
        public string mailbodyhtmlContent { get; set; }
    }
    
    public class EmailInfoAttachmentModel
    {
        public string toAddress { get; set; }
        public string mailsubject { get; set; }
        public string mailbodyhtmlContent { get; set; }
        public string fileName { get; set; }
        public string base64 { get; set; }
    }
}
