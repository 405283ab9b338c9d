using System;

namespace EvtaZa.Data.FormModels
{
    /// <summary>The fields of the schedule-meeting dialog.</summary>
    public class ScheduleMeetingFormModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
