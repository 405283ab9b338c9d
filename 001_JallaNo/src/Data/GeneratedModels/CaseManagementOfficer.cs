namespace JallaNo.Data.GeneratedModels
{
    public class CaseManagementOfficer
    {
        public int Id { get; set; }
        public string CMO { get; set; }
        public string CMOEmail { get; set; }
    }
}
