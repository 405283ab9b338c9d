// Stand-in for the Microsoft Graph SDK v4 models: only the types and properties this program uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Microsoft.Graph
{
    public class DriveItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string WebUrl { get; set; }
        public long? Size { get; set; }
        public ItemReference ParentReference { get; set; }
        /// <summary>
        /// Empty here; the SDK's Folder carries ChildCount.
        /// </summary>
        public Folder Folder { get; set; }
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class ItemReference
    {
        public string DriveId { get; set; }
    }

    public class Folder
    {
    }

    public class Event
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
        public Location Location { get; set; }
        public IEnumerable<Attendee> Attendees { get; set; }
        public bool? IsOnlineMeeting { get; set; }
        public OnlineMeetingProviderType? OnlineMeetingProvider { get; set; }
        public bool? IsCancelled { get; set; }
        public string WebLink { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
        public string TimeZone { get; set; }

        public static DateTimeTimeZone FromDateTime(DateTime dateTime, string timeZone) => new DateTimeTimeZone
        {
            DateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture),
            TimeZone = timeZone
        };
    }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public enum BodyType { Text, Html }

    public class Location
    {
        public string DisplayName { get; set; }
    }

    public class Attendee
    {
        public EmailAddress EmailAddress { get; set; }
        public AttendeeType? Type { get; set; }
    }

    public class EmailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public enum AttendeeType { Required, Optional, Resource }

    public enum OnlineMeetingProviderType { Unknown, SkypeForBusiness, SkypeForConsumer, TeamsForBusiness }
}
