/*
 * Configures and starts the web host: two PostgreSQL-backed EF Core contexts, ASP.NET Core
 * Identity with roles stored in the first context, Razor Pages plus interactive server-rendered
 * components, and the scoped application, Radzen and MudBlazor services, followed by the
 * middleware and endpoints.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using EvtaZa;
using EvtaZa.Data;
using EvtaZa.Services;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using MudBlazor.Services;
using Radzen;

// The code stores DateTime.Now (local times) in timestamp columns.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' static files (_content/...) outside Development too, as ./start.sh runs the build.
builder.WebHost.UseStaticWebAssets();

// Identity's tables live in this context, which reads the DefaultConnection string; JallaNoContext
// uses its own connection string, so the two can point at different databases.
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddDbContext<JallaNoContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("JallaNoContext")));
// Accounts can sign in without confirming their e-mail address.
builder.Services.AddDefaultIdentity<IdentityUser>(options => options.SignIn.RequireConfirmedAccount = false)
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>();

builder.Services.AddRazorPages();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

// Each of these services is named by its full namespace because types with the same simple name
// are registered from two namespaces.
builder.Services.AddScoped<JallaNo.Services.MSTeamsService>();
builder.Services.AddScoped<EvtaZa.Services.MSTeamsService>();
builder.Services.AddScoped<JallaNo.Data.Services.MessageService>();
builder.Services.AddScoped<EvtaZa.Services.MessageService>();
builder.Services.AddScoped<DisputeAwardService>();
builder.Services.AddScoped<ExemptionService>();
builder.Services.AddScoped<PDFService>();
builder.Services.AddScoped<NotificationService>();
builder.Services.AddScoped<DialogService>();
builder.Services.AddMudServices();

var app = builder.Build();

app.MapStaticAssets();
// Authentication has to run before authorization, and antiforgery after both, as ASP.NET Core
// requires.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

app.MapRazorPages();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

/// <summary>Entry point class, reachable by the test host.</summary>
public partial class Program { }
