using System;
using System.Linq;
using Bunit;
using JallaNo.Data.DatabaseContext;
using JallaNo.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace App.Tests
{
    public class UserManagementTests
    {
        [Fact]
        public void AddNewPeruserStoresThePeruserAndListsIt()
        {
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<UserManagement>();
            var email = $"peruser-{Guid.NewGuid():N}@example.com";

            page.FindAll("button").First(b => b.TextContent.Contains("Add New Peruser")).Click();
            page.WaitForElement("#PeruserFirstname").Change("Thandi");
            page.Find("#PeruserSurname").Change("Nkosi");
            page.Find("#PeruserEmail").Change(email);
            page.Find("#PeruserTitle").Change("Ms");
            page.Find(".modal form").Submit();

            TestApp.Eventually(() => TestApp.Get<JallaNoContext>().Peruser.Count(p => p.PeruserEmail == email) == 1);
            page.WaitForAssertion(() => Assert.Contains(email, page.Markup));
            Assert.Empty(page.FindAll(".modal"));
        }

        [Fact]
        public void AddNewPeruserWithoutANameShowsAMessageAndStoresNothing()
        {
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<UserManagement>();
            var email = $"peruser-{Guid.NewGuid():N}@example.com";

            page.FindAll("button").First(b => b.TextContent.Contains("Add New Peruser")).Click();
            page.WaitForElement("#PeruserSurname").Change("Nkosi");
            page.Find("#PeruserEmail").Change(email);
            page.Find(".modal form").Submit();

            Assert.Contains("Please enter the first name", page.Find(".modal").TextContent);
            using var scope = TestApp.Factory.Services.CreateScope();
            Assert.Empty(scope.ServiceProvider.GetRequiredService<JallaNoContext>().Peruser.Where(p => p.PeruserEmail == email));
        }
    }
}
