/*
 * Wraps Microsoft Graph calls for a configured group's drive and for the calendar reached through
 * Graph's Me endpoint, with settings read from the MSGraphSettings section. A caller gets a token
 * from GetToken, wraps it with GetAuthProvider, and passes the result to GetGraphService; the
 * client that returns is then handed to every drive and meeting method. GetGraphService also
 * stores the group id in instance state, so the drive methods address the right group only after
 * it has run on the same instance. ScheduleTeamsMeeting creates a Teams-enabled event and, when
 * Graph returns it, records it through ScheduleMeetingService.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using EvtaZa.Data.GeneratedModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;


namespace EvtaZa.Services
{
    public class MSTeamsService
    {
        public MSTeamsService(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Made with the parameterless constructor; its save method opens its own database context,
        /// so none needs to be injected here.
        /// </summary>
        private readonly ScheduleMeetingService _scheduleMeetingService = new ScheduleMeetingService();
        /// <summary>
        /// Empty until GetGraphService reads it from configuration; every drive path below is built
        /// under Groups[GroupID].
        /// </summary>
        string GroupID = "";
        /// <summary>
        /// Filled only when GetClientId runs.
        /// </summary>
        string ClientId = "";

        /// <summary>
        /// Requests an app-only token with the client credentials grant: the form body carries the
        /// client id, scope, secret and resource, each URL-escaped, and is posted to
        /// {Instance}/{TenantID}/oauth2/token.
        /// </summary>
        public async Task<string> GetToken()
        {
            string resource = Configuration.GetSection("MSGraphSettings").GetSection("resource").Value;
            string scope = Configuration.GetSection("MSGraphSettings").GetSection("scope").Value;
            string clientId = Configuration.GetSection("MSGraphSettings").GetSection("clientId").Value;
            string clientSecret = Configuration.GetSection("MSGraphSettings").GetSection("clientSecret").Value;
            string tenantId = Configuration.GetSection("MSGraphSettings").GetSection("TenantID").Value;

            using HttpClient httpClient = new HttpClient();
            string bodyString = $"client_id={Uri.EscapeDataString(clientId)}" +
                    $"&scope={Uri.EscapeDataString(scope)}" +
                    $"&client_secret={Uri.EscapeDataString(clientSecret)}" +
                    $"&grant_type=client_credentials" +
                    $"&resource={Uri.EscapeDataString(resource)}";
            var tokenEndpoint = $"{Configuration.GetSection("MSGraphSettings").GetSection("Instance").Value}/{Uri.EscapeDataString(tenantId)}/oauth2/token";
            var httpContent = new StringContent(bodyString, Encoding.UTF8, "application/x-www-form-urlencoded");
            var response = httpClient.PostAsync(tokenEndpoint, httpContent).Result.Content.ReadAsStringAsync().Result;
            // The token is read from the JSON response. An error response, such as the one for a
            // wrong secret, has no access_token, and its description is raised instead.
            var json = JObject.Parse(response);
            string token = (string)json["access_token"] ?? throw new InvalidOperationException((string)json["error_description"] ?? response);

            // The token is already in hand, so Task.FromResult only wraps it to fit the async
            // signature.
            return await Task.FromResult(token);
        }
        /// <summary>
        /// The handler puts the same bearer header on every request it sees; the token is captured
        /// here, so a refreshed token needs a new provider and client.
        /// </summary>
        public Task<DelegateAuthenticationProvider> GetAuthProvider(string Token)
        {
            DelegateAuthenticationProvider AuthProvider = new DelegateAuthenticationProvider(

             (requestmessage) =>
               {
                   requestmessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                   return Task.FromResult(0);
               });
            return Task.FromResult(AuthProvider);
        }
        public Task<GraphServiceClient> GetGraphService(DelegateAuthenticationProvider AuthProvider)
        {
            GroupID = Configuration.GetSection("MSGraphSettings").GetSection("GroupID").Value;

            GraphServiceClient GraphService = new GraphServiceClient(AuthProvider);
            // The base URL comes from GraphBaseUrl and replaces the client's default endpoint.
            GraphService.BaseUrl = Configuration.GetSection("MSGraphSettings").GetSection("GraphBaseUrl").Value;
            return Task.FromResult(GraphService);
        }
        public Task<string> GetClientId()
        {
            ClientId = Configuration.GetSection("MSGraphSettings").GetSection("clientId").Value;
            return Task.FromResult(ClientId);
        }
        /// <summary>
        /// Creates each missing folder along a slash-separated path, one level at a time. For
        /// "a/b/c" it checks "a", then "a/b", then "a/b/c"; a level that returns 404 is created as
        /// a child of the previous level, which then becomes the parent for the next. Empty
        /// segments from doubled or edge slashes are dropped, an empty path does nothing, and
        /// errors other than 404 propagate.
        /// </summary>
        public async Task CreateUserFolder(GraphServiceClient GraphService, string foldername)
        {
            string[] folders = foldername.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            // Starts at the drive root, so the first segment is created there.
            var Parentfolder = GraphService.Groups[GroupID].Drive.Root;
            string folderpath = "";
            foreach (var folder in folders)
            {
                folderpath = $"{folderpath}{(String.IsNullOrEmpty(folderpath) ? "" : "/")}{folder}";
                var subfolderbuilder = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(folderpath);
                DriveItem subfolder;
                try
                {
                    subfolder = (await subfolderbuilder.Request().GetAsync());
                }
                catch (ServiceException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    subfolder = null;
                }
                if (subfolder == null)
                {
                    var childrenRequest = Parentfolder.Children.Request();
                    await childrenRequest.AddAsync(new DriveItem()
                    {
                        Name = folder,
                        Folder = new Folder()
                    });
                    // Re-targets the builder by path so the next segment's parent is the folder
                    // just created.
                    subfolderbuilder = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(folderpath);
                }
                Parentfolder = subfolderbuilder;
            }

        }
        /// <summary>
        /// The stream becomes the content of the item the path names, so FolderPath must end in the
        /// file name, not stop at the folder.
        /// </summary>
        public async Task UploadFile(GraphServiceClient GraphService, Stream FileStream, string FolderPath)
        {
            var request = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(FolderPath).Content.Request();
            await request.PutAsync<DriveItem>(FileStream);
        }
        public async Task<DriveItem[]> GetFiles(GraphServiceClient GraphService, string FolderPath)
        {
            // Graph returns the children a page at a time; every page is read.
            var childrenPage = (await GraphService.Groups[GroupID].Drive.Root.ItemWithPath(FolderPath).Children.Request().GetAsync());
            var FileList = new List<DriveItem>();
            while (childrenPage != null)
            {
                foreach (var driveItem in childrenPage)
                {
                    FileList.Add(driveItem);
                }
                childrenPage = childrenPage.NextPageRequest == null ? null : await childrenPage.NextPageRequest.GetAsync();
            }
            return FileList.ToArray();
        }
        /// <summary>
        /// Same result as GetFiles: every child comes back as a DriveItem, folders included, with
        /// no filtering.
        /// </summary>
        public async Task<DriveItem[]> GetFolderFiles(GraphServiceClient GraphService, string FolderPath)
        {
            var Files = await GetFiles(GraphService, FolderPath);
            return Files;
        }
        /// <summary>
        /// Removes whatever item the path names, file or folder.
        /// </summary>
        public async Task DeleteFile(GraphServiceClient GraphService, string ItemPath)
        {
            var request = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(ItemPath).Request();
            await request.DeleteAsync();
        }
        public async Task<string> GetFileDownloadUrl(GraphServiceClient GraphService, string ItemPath)
        {

            DriveItem driveItem = await GraphService.Groups[GroupID].Drive.Root.ItemWithPath(ItemPath).Request().GetAsync();
            object value = null;
            // Graph returns the short-lived download URL as an instance annotation, so it sits in
            // AdditionalData rather than in a typed property.
            driveItem.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out value);

            // An item without a download URL, for example a folder, gives null.
            return value?.ToString();
        }
        /// <summary>
        /// Builds an HTML-bodied event in the fixed South Africa Standard Time zone, so the given
        /// dates are read as wall-clock times there; IsOnlineMeeting with TeamsForBusiness asks
        /// Graph to attach a Teams meeting.
        /// </summary>
        public async Task ScheduleTeamsMeeting(GraphServiceClient GraphService, string subject, string content, DateTime StartDate, DateTime EndDate, int exemptionId, List<Attendee> AttendeesList)
        {
            var @event = new Event()
            {
                Subject = subject,
                Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = content
                },
                Start = DateTimeTimeZone.FromDateTime(StartDate, "South Africa Standard Time"),
                End = DateTimeTimeZone.FromDateTime(EndDate, "South Africa Standard Time"),
                Location = new Location
                {
                    DisplayName = "Online"
                },
                Attendees = AttendeesList,
                IsOnlineMeeting = true,
                OnlineMeetingProvider = OnlineMeetingProviderType.TeamsForBusiness
            };

            Event eventResponse = default(Event);
            // Posted to the Me calendar; a failing call throws from here and nothing is saved.
            eventResponse = await GraphService.Me.Events.Request().AddAsync(@event);
            if (eventResponse != null)
            {
                var scheduleMeeting = new ExemptionMeetings();
                scheduleMeeting.ExemptionId = exemptionId;
                scheduleMeeting.ExemptionMeetingSubject = subject;
                scheduleMeeting.ExemptionmeetingDescription = content;
                scheduleMeeting.TeamsMeetingLink = eventResponse.WebLink;
                scheduleMeeting.ExemptionMeetingStartDate = StartDate;
                scheduleMeeting.ExemptionMeetingEndDate = EndDate;
                scheduleMeeting.Scheduled = true;
                scheduleMeeting.ExemptionMeetingAttendeesEmail = string.Join(";", AttendeesList.Select(a => a?.EmailAddress?.Address));

                await _scheduleMeetingService.CreateScheduleTeamsMeeting(scheduleMeeting);
            }
        }
        /// <summary>
        /// Reads every page of the Me events and keeps the upcoming ones; the time zone name must
        /// be one that FindSystemTimeZoneById knows on the host, otherwise that call throws and the
        /// whole read fails.
        /// </summary>
        public async Task<Event[]> GetMeetings(GraphServiceClient GraphService)
        {
            var events = (await GraphService.Me.Events.Request().GetAsync());
            var EventsList = new List<Event>();
            while (events != null)
            {
                foreach (var calendarEvent in events)
                {
                    // Keeps non-cancelled events starting now or later; Graph's start string is
                    // taken in the time zone it comes with and compared in UTC.
                    if (calendarEvent.IsCancelled != true && DateTime.Compare(TimeZoneInfo.ConvertTimeToUtc(Convert.ToDateTime(calendarEvent.Start.DateTime), TimeZoneInfo.FindSystemTimeZoneById(calendarEvent.Start.TimeZone)), DateTime.UtcNow) >= 0)
                        EventsList.Add(calendarEvent);
                }
                // Graph returns the events a page at a time.
                events = events.NextPageRequest == null ? null : await events.NextPageRequest.GetAsync();
            }
            return EventsList.ToArray();
        }
        /// <summary>
        /// Forwards to GetMeetings with nothing added.
        /// </summary>
        public async Task<Event[]> GetScheduledMeetings(GraphServiceClient GraphService)
        {
            var meetings = await GetMeetings(GraphService);
            return meetings;
        }
        /// <summary>
        /// Reads MGTSettings:redirectUri, which is null when the key is missing.
        /// </summary>
        public Task<string> GetMGTRedirectUri()
        {
            var url = Configuration.GetSection("MGTSettings").GetSection("redirectUri").Value;
            return Task.FromResult(url);
        }
    }
}
