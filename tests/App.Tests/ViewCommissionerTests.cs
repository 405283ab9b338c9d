/*
 * Edits a commissioner through the ViewCommissioner page as Admin, checking one accepted and one
 * refused change against the stored row. Create stores a commissioner named Sipho Dlamini with
 * contact 0821112222 under a unique e-mail, and the tests compare against those values.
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
    public class ViewCommissionerTests
    {
        [Fact]
        public void UpdateStoresTheChangesAndReturnsToUserManagement()
        {
            var (id, email) = Create();
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCommissioner>(p => p.Add(v => v.Id, id));
            Assert.Contains("Sipho Dlamini", page.Find("h2").TextContent);

            page.Find("#Name").Change("Sipho M. Dlamini");
            page.Find("#ContactNo").Change("0829998888");
            page.Find("form").Submit();

            TestApp.Eventually(() => context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/UserManagement"));
            var stored = TestApp.Get<JallaNoContext>().Commissioner.Single(c => c.CommissionerID == id);
            // Name and contact number change, while the e-mail, which the form leaves alone, must
            // be stored unchanged.
            Assert.Equal(("Sipho M. Dlamini", "0829998888", email), (stored.Name, stored.ContactNo, stored.EmailAddress));
        }

        [Fact]
        public void AnEmptyNameIsRefusedWithItsMessageAndNothingIsStored()
        {
            var (id, _) = Create();
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCommissioner>(p => p.Add(v => v.Id, id));

            // Clearing the name must fail validation: the message shows, the page stays put and
            // the stored name keeps its original value.
            page.Find("#Name").Change("");
            page.Find("form").Submit();

            Assert.Contains("Please enter the commissioner's name", page.Find(".validation-message").TextContent);
            // Ending in a slash means the address is still the test context's start, so no
            // navigation took place.
            Assert.EndsWith("/", context.Services.GetRequiredService<NavigationManager>().Uri);
            Assert.Equal("Sipho Dlamini", TestApp.Get<JallaNoContext>().Commissioner.Single(c => c.CommissionerID == id).Name);
        }

        private static (int Id, string Email) Create()
        {
            var email = $"commissioner-{Guid.NewGuid():N}@example.com";
            TestApp.Get<DisputeAwardService>().CreateCommissioner(new AddNewCommissionerFormModel { Name = "Sipho Dlamini", ContactNo = "0821112222", EmailAddress = email });
            // The commissioner is found by its unique e-mail, since the shared database may hold
            // other rows named Sipho Dlamini.
            return (TestApp.Get<JallaNoContext>().Commissioner.Single(c => c.EmailAddress == email).CommissionerID, email);
        }
    }
}
