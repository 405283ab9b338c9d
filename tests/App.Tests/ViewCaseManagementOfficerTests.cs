/*
 * Edits a case management officer through the ViewCaseManagementOfficer page as Admin, checking
 * one accepted and one refused change against the stored row. Create stores the officer through
 * DisputeAwardService under a unique e-mail and finds its id by that address.
 */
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
            var (id, email) = Create();
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCaseManagementOfficer>(p => p.Add(v => v.Id, id));
            // The heading is read right after rendering, with no wait for the officer to load.
            Assert.Contains("Ben Naidoo", page.Find("h2").TextContent);

            // Prefixing keeps the new address unique while it still contains an at sign.
            page.Find("#CMOEmail").Change("new-" + email);
            page.Find("form").Submit();

            TestApp.Eventually(() => context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/UserManagement"));
            var stored = TestApp.Get<JallaNoContext>().CaseManagementOfficer.Single(c => c.Id == id);
            // The name must survive unchanged while only the e-mail is edited.
            Assert.Equal(("Ben Naidoo", "new-" + email), (stored.CMO, stored.CMOEmail));
        }

        [Fact]
        public void AnEmailWithoutAnAtSignIsRefusedWithItsMessageAndNothingIsStored()
        {
            var (id, email) = Create();
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCaseManagementOfficer>(p => p.Add(v => v.Id, id));

            page.Find("#CMOEmail").Change("no-at-sign");
            page.Find("form").Submit();

            Assert.Contains("not a valid e-mail address", page.Find(".validation-message").TextContent);
            // The address is still the one the test context starts on, so the page did not
            // navigate away.
            Assert.EndsWith("/", context.Services.GetRequiredService<NavigationManager>().Uri);
            Assert.Equal(email, TestApp.Get<JallaNoContext>().CaseManagementOfficer.Single(c => c.Id == id).CMOEmail);
        }

        private static (int Id, string Email) Create()
        {
            var email = $"cmo-{Guid.NewGuid():N}@example.com";
            TestApp.Get<DisputeAwardService>().CreateCaseManagementOfficer(new AddNewCaseManagementOfficerFormModel { CMO = "Ben Naidoo", CMOEmail = email });
            return (TestApp.Get<JallaNoContext>().CaseManagementOfficer.Single(c => c.CMOEmail == email).Id, email);
        }
    }
}
