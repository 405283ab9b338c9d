/*
 * Stores and reads ExemptionMeetings records in the EvtaZaContext database. Each method opens a
 * fresh context with its parameterless constructor and disposes it before returning. They
 * therefore behave the same whether the service came from the injecting constructor or from the
 * empty one that MSTeamsService uses. The work is synchronous, and each method hands back an
 * already completed task.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using EvtaZa.Data.GeneratedModels;
using System;
using System.Threading.Tasks;
using EvtaZa.Data;

namespace EvtaZa.Services
{
    public class ScheduleMeetingService : PageModel
    {
        private readonly EvtaZaContext _context;
        private readonly IConfiguration Configuration;

        /// <summary>
        /// Keeps the injected context and configuration, but both methods below open their own
        /// local context named _context, which hides this field.
        /// </summary>
        public ScheduleMeetingService(EvtaZaContext context, IConfiguration configuration )
        { 
            _context = context;
            Configuration = configuration;
        }
        public ScheduleMeetingService()
        {
                
        }

        /// <summary>
        /// Copies the fields into a new entity rather than adding the given object, then saves at
        /// once; any exception, including a failed save, yields false instead of propagating.
        /// </summary>
        public Task<bool> CreateScheduleTeamsMeeting(ExemptionMeetings meeting)
        {
            try 
            {
                using (var _context = new EvtaZaContext())
                {
                    _context.ExemptionMeetings.Add
                    (new ExemptionMeetings
                    {
                        ExemptionId = meeting.ExemptionId,
                        ExemptionMeetingSubject = meeting.ExemptionMeetingSubject,
                        ExemptionmeetingDescription = meeting.ExemptionmeetingDescription,
                        TeamsMeetingLink = meeting.TeamsMeetingLink,
                        ExemptionMeetingStartDate = meeting.ExemptionMeetingStartDate,
                        ExemptionMeetingEndDate = meeting.ExemptionMeetingEndDate,
                        Scheduled = meeting.Scheduled,
                        ExemptionMeetingAttendeesEmail = meeting.ExemptionMeetingAttendeesEmail

                    });
                    _context.SaveChanges();
                }
                return Task.FromResult(true);
            }
            catch (Exception) 
            {
                return Task.FromResult(false);
            }
        }
        public Task<ExemptionMeetings> GetExemptionMeeting(int ExcemptionId)
        {
            var ExcemptionMeeting = new ExemptionMeetings();
            using (var _context = new EvtaZaContext())
            {
                // Find looks up by the entity's primary key, so the argument must be that key's
                // value; no match gives null, which replaces the empty object created above.
                ExcemptionMeeting = _context.ExemptionMeetings.Find(ExcemptionId);
            }
            // The context is disposed by now, so the returned entity is detached and changes made
            // to it are not tracked.
            return Task.FromResult(ExcemptionMeeting);
        }
    }
}
