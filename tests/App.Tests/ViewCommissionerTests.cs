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
            var email = $"commissioner-{Guid.NewGuid():N}@example.com";
            TestApp.Get<DisputeAwardService>().CreateCommissioner(new AddNewCommissionerFormModel { Name = "Sipho Dlamini", ContactNo = "0821112222", EmailAddress = email });
            var id = TestApp.Get<JallaNoContext>().Commissioner.Single(c => c.EmailAddress == email).CommissionerID;
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ViewCommissioner>(p => p.Add(v => v.Id, id));
            Assert.Contains("Sipho Dlamini", page.Find("h2").TextContent);

            page.Find("#Name").Change("Sipho M. Dlamini");
            page.Find("#ContactNo").Change("0829998888");
            page.Find("form").Submit();

            TestApp.Eventually(() => context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/UserManagement"));
            var stored = TestApp.Get<JallaNoContext>().Commissioner.Single(c => c.CommissionerID == id);
            Assert.Equal(("Sipho M. Dlamini", "0829998888", email), (stored.Name, stored.ContactNo, stored.EmailAddress));
        }
    }
}
