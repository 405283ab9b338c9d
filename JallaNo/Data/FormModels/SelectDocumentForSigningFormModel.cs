namespace JallaNo.Data.FormModels
{
    /// <summary>One document of a case folder offered for signing; Id is its position in the listing.</summary>
    public class SelectDocumentForSigningFormModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
