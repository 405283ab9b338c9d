using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.FormModels
{
    /// <summary>The fields of the schedule-meeting dialog.</summary>
    public class ScheduleMeetingFormModel
    {
        [Required]
        public string Title { get; set; }
        [Required]
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
