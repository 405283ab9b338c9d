/*
 * Plain data holder pairing an integer Id with a PerusalOutcome text value.
 */
namespace JallaNo.Data.CustomModels
{
    public class PerusalOutcomeModel
    {
        public int Id { get; set; }
        public string PerusalOutcome { get; set; }
    }
}
