/*
 * Wraps Microsoft Graph access to a group drive and to the calendar of the user the client acts
 * as. A caller gets a token with GetToken, wraps it with GetAuthProvider and builds a client with
 * GetGraphService, then passes that client into each drive or calendar method. GetGraphService
 * also stores GroupID from configuration on this instance, and every drive method reads it, so
 * that call must come first on the same instance. Folder listing and event reading follow Graph's
 * paging until no next page remains.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Web;


namespace JallaNo.Services
{
    public class MSTeamsService
    {
        /// <summary>
        /// Set by GetGraphService. Every drive method addresses Groups[GroupID], so they depend on
        /// that call.
        /// </summary>
        string GroupID = "";
        /// <summary>
        /// Filled by GetClientId and only returned from there.
        /// </summary>
        string ClientId = "";

        public MSTeamsService(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Requests a token with the OAuth client-credentials grant, using the MSGraphSettings
        /// values for the client, secret, scope, resource and tenant.
        /// </summary>
        public async Task<string> GetToken()
        {

            var resource = Configuration.GetSection("MSGraphSettings").GetSection("resource").Value;
            var scope = Configuration.GetSection("MSGraphSettings").GetSection("scope").Value;
            var clientId = Configuration.GetSection("MSGraphSettings").GetSection("clientId").Value;
            var clientSecret = Configuration.GetSection("MSGraphSettings").GetSection("clientSecret").Value;
            var tenantID = Configuration.GetSection("MSGraphSettings").GetSection("TenantID").Value;


            using HttpClient client = new HttpClient();
            // Each value is escaped with Uri.EscapeDataString, so an & or = in the secret cannot
            // break the form body.
            string requestParameters = $"client_id={Uri.EscapeDataString(clientId)}&scope={ Uri.EscapeDataString(scope)}&client_secret={Uri.EscapeDataString(clientSecret)}&grant_type=client_credentials&resource={Uri.EscapeDataString(resource)}";
            string url = $"{Configuration.GetSection("MSGraphSettings").GetSection("Instance").Value}/{Uri.EscapeDataString(tenantID)}/oauth2/token";
            HttpContent content = new StringContent(requestParameters, Encoding.UTF8, "application/x-www-form-urlencoded");
            // A new HttpClient is created on every call and disposed at its end.
            var response = await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();

            // Reads access_token from the JSON reply, wherever it stands. An error reply has none,
            // so this throws instead of returning part of the reply as a token.
            using JsonDocument reply = JsonDocument.Parse(response);
            string AccessToken = reply.RootElement.GetProperty("access_token").GetString();

            // The completed task is awaited at once, so this just returns the string.
            return await Task.FromResult(AccessToken);
        }

        /// <summary>
        /// The delegate captures Token, so every request through this provider carries that same
        /// bearer token. A fresh token needs a new provider and client.
        /// </summary>
        public Task<DelegateAuthenticationProvider> GetAuthProvider(string Token)
        {
            DelegateAuthenticationProvider delegateAuthenticationProvider = null;
            delegateAuthenticationProvider = new DelegateAuthenticationProvider(
            (requestmessage) =>
            {

                requestmessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);

                return Task.FromResult(0);
            });

            return Task.FromResult(delegateAuthenticationProvider);

        }

        public Task<GraphServiceClient> GetGraphService(DelegateAuthenticationProvider AuthProvider)
        {
            // GroupID is read here, so the drive methods work only after this call.
            GroupID = Configuration.GetSection("MSGraphSettings").GetSection("GroupID").Value;

            GraphServiceClient graphClient = new GraphServiceClient(AuthProvider);
            // Replaces the client's default base URL with the configured one.
            graphClient.BaseUrl = Configuration.GetSection("MSGraphSettings").GetSection("GraphBaseUrl").Value;

            return Task.FromResult(graphClient);
        }

        public Task<string> GetClientId()
        {
            ClientId = Configuration.GetSection("MSGraphSettings").GetSection("clientId").Value;

            return Task.FromResult(ClientId);
        }

        /// <summary>
        /// Makes sure each level of the slash-separated path exists under the group drive root,
        /// creating missing levels one at a time.
        /// </summary>
        public async Task CreateUserFolder(GraphServiceClient GraphService, string foldername)
        {
            // Empty segments are dropped, so "a//b/" gives a and b.
            string[] Folders = foldername.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
           
            var Parentfolder = GraphService.Groups[GroupID].Drive.Root;
            var folderpath = "";

            foreach (var folder in Folders)
            {
                // The path grows one segment at a time: for "a/b/c" the loop checks "a", then
                // "a/b", then "a/b/c".
                folderpath = $"{folderpath}{(String.IsNullOrEmpty(folderpath) ? "" : "/")}{folder}";
                var builder = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(folderpath);

                DriveItem checkfolder;
                try
                {
                    // Only a not-found result is treated as a missing folder, and creating it is
                    // then attempted; any other failure is raised.
                    checkfolder = await builder.Request().GetAsync();  //test if folder exists
                }
                catch (ServiceException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    checkfolder = null;
                }

                if (checkfolder == null)  //create folder if not exists
                {
                    // The new folder goes under the level reached so far, which starts at the
                    // root.
                    var children = Parentfolder.Children.Request();
                    var Newfolder = new DriveItem { Name = folder, Folder = new Folder { } };
                    await children.AddAsync(Newfolder);

                    builder = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(folderpath);
                }
                // The current level becomes the parent for the next segment.
                Parentfolder = builder;

            }

        }

        public async Task UploadFile(GraphServiceClient GraphService,Stream FileStream, string FolderPath)
        {
            // Writes the stream as the content of the item at this path under the group drive
            // root, so the path must end in the file name.
            var request = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(FolderPath).Content.Request();
            await request.PutAsync<DriveItem>(FileStream);
        }

        public async Task< DriveItem[]> GetFiles(GraphServiceClient GraphService, string FolderPath)
        {

            List<DriveItem> items=new List<DriveItem>();
            try
            {
                // Returns the children of every page. Errors are swallowed and give an empty
                // array.
                var files = await GraphService.Groups[GroupID].Drive.Root.ItemWithPath(FolderPath).Children.Request().GetAsync();
                // Each page is added in turn. NextPageRequest is null on the last page, which ends
                // the loop.
                while (files is not null)
                {
                    foreach (var item in files)
                    {
                        items.Add(item);
                    }
                    files = files.NextPageRequest == null ? null : await files.NextPageRequest.GetAsync();
                }
            }
            catch (Exception)
            { 
                    
            }
            // Items added before an error are still returned.
            return items.ToArray();
        }

        public async Task<DriveItem[]> GetFolderFiles(GraphServiceClient GraphService, string FolderPath)
        {          
            // Only forwards to GetFiles.
            DriveItem[] driveItems=await GetFiles(GraphService, FolderPath);
            return driveItems;
        }


        public async Task DeleteFile(GraphServiceClient GraphService, string ItemPath)
        {
            // Deletes the item at this path relative to the group drive root.
            var request = GraphService.Groups[GroupID].Drive.Root.ItemWithPath(ItemPath).Request();
            await request.DeleteAsync();
        }


        public async Task<string> GetFileDownloadUrl(GraphServiceClient GraphService, string ItemPath)
        {

            var request = await GraphService.Groups[GroupID].Drive.Root.ItemWithPath(ItemPath).Request().GetAsync();

            object  downloadURL = null;
            // The download URL comes as an annotation in AdditionalData, not as a typed property.
            // If the key is absent, downloadURL stays null and the ToString call throws.
            request.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out downloadURL);
            return downloadURL.ToString();
        }

        public async Task SceduleTeamsMeeting(GraphServiceClient GraphService, string subject, string content, DateTime StartDate, DateTime EndDate, List<Attendee> AttendeesList)
        {
            // Start and End are tagged with the "South Africa Standard Time" zone, so the DateTime
            // values are read as times in that zone.
            var @event = new Microsoft.Graph.Event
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
            // Adds the event to the Me calendar. IsOnlineMeeting with TeamsForBusiness asks Graph
            // to attach a Teams meeting.
            await GraphService.Me.Events
                .Request()
                .AddAsync(@event);
        }

        public async Task<Event[]> GetMeetings(GraphServiceClient GraphService)
        {
            var meetings = await GraphService.Me.Events
         .Request()
         .GetAsync();


            var meetingslist = new List<Event>();

            while (meetings != null)
            {
                // For example, a start of 09:00 in a UTC+2 zone becomes 07:00 UTC and is kept only
                // if that time is still ahead. FindSystemTimeZoneById throws for a zone id the
                // host does not know.
                foreach (var item in meetings)
                {
                   // Compares the meeting start, taken in the time zone it comes with, with the time
                   // now in UTC. Convert.ToDateTime parses in the current culture.
                   if ((item.IsCancelled == true) || (TimeZoneInfo.ConvertTimeToUtc(Convert.ToDateTime(item.Start.DateTime), TimeZoneInfo.FindSystemTimeZoneById(item.Start.TimeZone)) < DateTime.UtcNow))  
                    {           
                       //do not include if the meeting is cancelled or already started
                    }
                   else
                    {
                        meetingslist.Add(item);
                    }
                }
                // Graph returns the events a page at a time; every page is checked.
                meetings = meetings.NextPageRequest == null ? null : await meetings.NextPageRequest.GetAsync();
            }


            return meetingslist.ToArray();
        }
        /// <summary>
        /// Only forwards to GetMeetings.
        /// </summary>
        public async Task<Event[]> GetSceduledMeetings(GraphServiceClient GraphService)
        {           
            Event[] meetings = await GetMeetings(GraphService);
            return meetings;      
        }

        /// <summary>
        /// Returns the MGTSettings redirectUri value in a completed task.
        /// </summary>
        public Task<string> GetMGTRedirectUri()
        {
            var redirectUri = Configuration.GetSection("MGTSettings").GetSection("redirectUri").Value;

            return Task.FromResult(redirectUri);
        }
    }
}
