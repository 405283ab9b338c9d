namespace JallaNo.Data.GeneratedModels
{
    public class Commissioner
    {
        public int CommissionerID { get; set; }
        public string Name { get; set; }
        public string ContactNo { get; set; }
        public string EmailAddress { get; set; }
    }
}
