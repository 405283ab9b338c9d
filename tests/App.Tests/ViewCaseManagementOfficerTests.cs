using System;
using System.Linq;
using Bunit;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.Services;
using JallaNo.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace App.Tests
{
    public class ViewCaseManagementOfficerTests
    {
        [Fact]
        public void UpdateStoresTheChangesAndReturnsToUserManagement()
        {
            var email = $"cmo-{Guid.NewGuid():N}@example.com";
            TestApp.Get<DisputeAwardService>().CreateCaseManagementOfficer(new AddNewCaseManagementOfficerFormModel { CMO = "Ben Naidoo", CMOEmail = email });
            var id = TestApp.Get<JallaNoContext>().CaseManagementOfficer.Single(c => c.CMOEmail == email).Id;
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCaseManagementOfficer>(p => p.Add(v => v.Id, id));
            Assert.Contains("Ben Naidoo", page.Find("h2").TextContent);

            page.Find("#CMOEmail").Change("new-" + email);
            page.Find("form").Submit();

            TestApp.Eventually(() => context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/UserManagement"));
            var stored = TestApp.Get<JallaNoContext>().CaseManagementOfficer.Single(c => c.Id == id);
            Assert.Equal(("Ben Naidoo", "new-" + email), (stored.CMO, stored.CMOEmail));
        }
    }
}
