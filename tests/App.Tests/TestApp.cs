using System.IO;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests
{
    /// <summary>
    /// The program as Program.cs joins it, on the database that ./test.sh prepares (connection
    /// strings from the environment). The working directory becomes the content root, where the
    /// code finds appsettings.json and HtmlTemplates.
    /// </summary>
    public static class TestApp
    {
        public static readonly WebApplicationFactory<Program> Factory = Start();

        private static WebApplicationFactory<Program> Start()
        {
            var factory = new WebApplicationFactory<Program>();
            Directory.SetCurrentDirectory(factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath);
            return factory;
        }

        /// <summary>A bUnit context signed in with the given roles, resolving services from the program.</summary>
        public static BunitContext NewContext(params string[] roles)
        {
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            var authorization = context.AddAuthorization();
            authorization.SetAuthorized("tester@example.com");
            authorization.SetRoles(roles);
            context.Services.AddFallbackServiceProvider(Factory.Services.CreateScope().ServiceProvider);
            return context;
        }
    }
}
