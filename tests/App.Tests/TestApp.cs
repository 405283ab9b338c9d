using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

// The tests share one program, database and StandIns server, and bUnit's synchronous clicks
// wait on the renderer's dispatcher: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// The program as Program.cs joins it, on the database that ./test.sh prepares (connection
    /// strings from the environment), with its outside URLs pointed at a StandIns server of its own
    /// on a free port. The working directory becomes the content root, where the code finds
    /// appsettings.json, HtmlTemplates and the temporary uploads folder.
    /// </summary>
    public static class TestApp
    {
        public static readonly string StandInsUrl = StartStandIns();
        public static readonly string StandInsData = Path.Combine(Path.GetTempPath(), "standins-" + Guid.NewGuid().ToString("N"));
        public static readonly WebApplicationFactory<Program> Factory = Start();

        private static string StartStandIns()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("MSGraphSettings__Instance", url);
            Environment.SetEnvironmentVariable("MSGraphSettings__GraphBaseUrl", url + "/v1.0");
            Environment.SetEnvironmentVariable("EmailAPISettings__PostURL", url + "/email/send");
            Environment.SetEnvironmentVariable("EmailAPISettings__PostWithAttachmentURL", url + "/email/sendwithattachment");
            Environment.SetEnvironmentVariable("BaseSigniflowEndPoint", url + "/signiflow/");
            return url;
        }

        private static WebApplicationFactory<Program> Start()
        {
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/StandIns/bin/Debug/net10.0/StandIns.dll"));
            var standIns = Process.Start("dotnet", $"\"{dll}\" \"{StandInsData}\" --urls {StandInsUrl}");
            AppDomain.CurrentDomain.ProcessExit += (_, _) => standIns.Kill();
            Eventually(() =>
            {
                try { using var probe = new TcpClient("127.0.0.1", new Uri(StandInsUrl).Port); return true; }
                catch (SocketException) { return false; }
            });

            var factory = new WebApplicationFactory<Program>();
            var root = factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath;
            Directory.SetCurrentDirectory(root);
            Directory.CreateDirectory("data/TemporaryUploads");
            return factory;
        }

        /// <summary>A bUnit context signed in with the given roles, resolving services from the program.</summary>
        public static BunitContext NewContext(params string[] roles) => NewContextAs("tester@example.com", roles);

        /// <summary>The same, signed in under the given user name (see CreateUser).</summary>
        public static BunitContext NewContextAs(string userName, params string[] roles)
        {
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            var authorization = context.AddAuthorization();
            authorization.SetAuthorized(userName);
            authorization.SetRoles(roles);
            context.Services.AddFallbackServiceProvider(Factory.Services.CreateScope().ServiceProvider);
            return context;
        }

        /// <summary>Waits up to 20 seconds for the condition, for work that the code starts without awaiting.</summary>
        public static void Eventually(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException("The condition did not come true.");
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>A registered account with a new e-mail address as its user name.</summary>
        public static IdentityUser CreateUser()
        {
            var email = $"user-{Guid.NewGuid():N}@example.com";
            var user = new IdentityUser { UserName = email, Email = email };
            Get<UserManager<IdentityUser>>().CreateAsync(user, "Passw0rd!x").GetAwaiter().GetResult();
            return user;
        }

        /// <summary>A service of the program from a new scope.</summary>
        public static T Get<T>() => Factory.Services.CreateScope().ServiceProvider.GetRequiredService<T>();
    }
}
