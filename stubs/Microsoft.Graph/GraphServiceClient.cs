// Stand-in for the Microsoft Graph SDK v4 client and request builders: only the members this program
// calls. Each request goes through the auth provider and is sent as real HTTP to BaseUrl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate) => this.authenticate = authenticate;

        public Task AuthenticateRequestAsync(HttpRequestMessage request) => authenticate(request);
    }

    public class ServiceException : Exception
    {
        /// <summary>
        /// This stub builds only a message from the raw response body, whereas the SDK's
        /// ServiceException also carries the parsed error as an Error object.
        /// </summary>
        public ServiceException(HttpStatusCode statusCode, string body) : base($"Graph answered {(int)statusCode} {statusCode}: {body}") => StatusCode = statusCode;

        public HttpStatusCode StatusCode { get; }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient http = new HttpClient();
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
        };

        public GraphServiceClient(IAuthenticationProvider authenticationProvider) => AuthenticationProvider = authenticationProvider;

        public IAuthenticationProvider AuthenticationProvider { get; }
        public string BaseUrl { get; set; } = "https://graph.microsoft.com/v1.0";

        public Indexer<GroupRequestBuilder> Groups => new Indexer<GroupRequestBuilder>(id => new GroupRequestBuilder(this, $"/groups/{Uri.EscapeDataString(id)}"));
        public Indexer<DriveRequestBuilder> Drives => new Indexer<DriveRequestBuilder>(id => new DriveRequestBuilder(this, $"/drives/{Uri.EscapeDataString(id)}"));
        public UserRequestBuilder Me => new UserRequestBuilder(this, "/me");

        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl.TrimEnd('/') + path) { Content = content };
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            // The request is sent once, as it is. The SDK's default handlers also retry throttled
            // and unavailable responses and follow redirects.
            var response = await http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new ServiceException(response.StatusCode, await response.Content.ReadAsStringAsync());
            return response;
        }

        internal async Task<T> SendAsync<T>(HttpMethod method, string path, HttpContent content = null)
        {
            var response = await SendAsync(method, path, content);
            return await response.Content.ReadFromJsonAsync<T>(Json);
        }
    }

    public class Indexer<T>
    {
        private readonly Func<string, T> create;

        public Indexer(Func<string, T> create) => this.create = create;

        public T this[string id] => create(id);
    }

    /// <summary>A client and the path (under BaseUrl) that a builder or request addresses.</summary>
    public abstract class GraphPath
    {
        protected GraphPath(GraphServiceClient client, string path)
        {
            Client = client;
            Path = path;
        }

        protected GraphServiceClient Client { get; }
        protected string Path { get; }
    }

    public class GroupRequestBuilder : GraphPath
    {
        public GroupRequestBuilder(GraphServiceClient client, string path) : base(client, path) { }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(Client, Path + "/drive");
    }

    public class DriveRequestBuilder : GraphPath
    {
        public DriveRequestBuilder(GraphServiceClient client, string path) : base(client, path) { }

        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(Client, Path + "/root", false);
        public Indexer<DriveItemRequestBuilder> Items => new Indexer<DriveItemRequestBuilder>(id => new DriveItemRequestBuilder(Client, $"{Path}/items/{Uri.EscapeDataString(id)}", false));
    }

    /// <summary>An item addressed by id (".../root", ".../items/{id}") or by path (".../root:/a/b").</summary>
    public class DriveItemRequestBuilder : GraphPath
    {
        private readonly bool byPath;

        public DriveItemRequestBuilder(GraphServiceClient client, string path, bool byPath) : base(client, path) => this.byPath = byPath;

        public DriveItemRequestBuilder ItemWithPath(string path) =>
            new DriveItemRequestBuilder(Client, Path + ":/" + string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString)), true);

        public CollectionRequestBuilder<DriveItem> Children => new CollectionRequestBuilder<DriveItem>(Client, Below("children"));
        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(Client, Below("content"));

        public DriveItemRequest Request() => new DriveItemRequest(Client, Path);

        private string Below(string segment) => Path + (byPath ? ":/" : "/") + segment;
    }

    public class DriveItemRequest : GraphPath
    {
        public DriveItemRequest(GraphServiceClient client, string path) : base(client, path) { }

        public Task<DriveItem> GetAsync() => Client.SendAsync<DriveItem>(HttpMethod.Get, Path);

        public Task DeleteAsync() => Client.SendAsync(HttpMethod.Delete, Path);
    }

    public class DriveItemContentRequestBuilder : GraphPath
    {
        public DriveItemContentRequestBuilder(GraphServiceClient client, string path) : base(client, path) { }

        public DriveItemContentRequest Request() => new DriveItemContentRequest(Client, Path);
    }

    public class DriveItemContentRequest : GraphPath
    {
        public DriveItemContentRequest(GraphServiceClient client, string path) : base(client, path) { }

        /// <summary>
        /// This stub reads the whole file into memory and rewinds it, whereas the SDK hands back
        /// the response stream itself.
        /// </summary>
        public async Task<Stream> GetAsync()
        {
            var response = await Client.SendAsync(HttpMethod.Get, Path);
            var stream = new MemoryStream();
            await response.Content.CopyToAsync(stream);
            stream.Position = 0;
            return stream;
        }

        public Task<T> PutAsync<T>(Stream content) => Client.SendAsync<T>(HttpMethod.Put, Path, new StreamContent(content));
    }

    public class UserRequestBuilder : GraphPath
    {
        public UserRequestBuilder(GraphServiceClient client, string path) : base(client, path) { }

        public CollectionRequestBuilder<Event> Events => new CollectionRequestBuilder<Event>(Client, Path + "/events");
    }

    public class CollectionRequestBuilder<T> : GraphPath
    {
        public CollectionRequestBuilder(GraphServiceClient client, string path) : base(client, path) { }

        public CollectionRequest<T> Request() => new CollectionRequest<T>(Client, Path);
    }

    /// <summary>A collection (drive item children, events): GET answers {"value":[...]}, POST adds one.</summary>
    public class CollectionRequest<T> : GraphPath
    {
        public CollectionRequest(GraphServiceClient client, string path) : base(client, path) { }

        public async Task<CollectionPage<T>> GetAsync()
        {
            var page = new CollectionPage<T>();
            var list = await Client.SendAsync<ValueList>(HttpMethod.Get, Path);
            page.AddRange(list.Value ?? new List<T>());
            // Graph's next link is absolute; the request addresses it under the same BaseUrl.
            if (list.NextLink != null)
                page.NextPageRequest = new CollectionRequest<T>(Client, list.NextLink.Substring(Client.BaseUrl.TrimEnd('/').Length));
            return page;
        }

        public Task<T> AddAsync(T item) => Client.SendAsync<T>(HttpMethod.Post, Path, JsonContent.Create(item, options: GraphServiceClient.Json));

        private class ValueList
        {
            public List<T> Value { get; set; }
            [JsonPropertyName("@odata.nextLink")]
            public string NextLink { get; set; }
        }
    }

    /// <summary>One page of a collection; NextPageRequest is null on the last page.</summary>
    public class CollectionPage<T> : List<T>
    {
        public CollectionRequest<T> NextPageRequest { get; set; }
    }
}
