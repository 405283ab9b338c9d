using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>A Teams meeting scheduled for an application.</summary>
    public class ExemptionMeetings
    {
        [Key]
        public int ExemptionMeetingId { get; set; }
        public int ExemptionId { get; set; }
        public string ExemptionMeetingSubject { get; set; }
        public string ExemptionmeetingDescription { get; set; }
        public string TeamsMeetingLink { get; set; }
        public DateTime ExemptionMeetingStartDate { get; set; }
        public DateTime ExemptionMeetingEndDate { get; set; }
        public bool Scheduled { get; set; }
        public string ExemptionMeetingAttendeesEmail { get; set; }
    }
}
