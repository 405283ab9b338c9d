/*
 * Hooks into web host building: the assembly-level HostingStartup attribute names
 * IdentityHostingStartup, so the host runs its Configure method while the host is built.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JallaNo.Data;

[assembly: HostingStartup(typeof(JallaNo.Areas.Identity.IdentityHostingStartup))]
namespace JallaNo.Areas.Identity
{
    public class IdentityHostingStartup : IHostingStartup
    {
        public void Configure(IWebHostBuilder builder)
        {
            // The callback gets the host context and service collection but adds nothing, so this
            // startup registers no services.
            builder.ConfigureServices((context, services) => {
                
            });
        }
    }
}
