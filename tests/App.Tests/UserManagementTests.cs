/*
 * Exercises peruser management in two ways: through the rendered UserManagement page signed in as
 * Admin, and directly through DisputeAwardService. Every peruser gets an e-mail address built from
 * a new Guid, so rows from earlier tests or runs on the shared database never match the lookups.
 * Results are read back from a JallaNoContext resolved in a new scope rather than from the page,
 * so the checks see what was actually stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.Services;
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

            // The fields live in a dialog that renders only after this click, hence the wait for
            // the first field before changing it.
            page.FindAll("button").First(b => b.TextContent.Contains("Add New Peruser")).Click();
            page.WaitForElement("#PeruserFirstname").Change("Thandi");
            page.Find("#PeruserSurname").Change("Nkosi");
            page.Find("#PeruserEmail").Change(email);
            page.Find("#PeruserTitle").Change("Ms");
            page.Find(".modal form").Submit();

            // Polls the database, for up to 20 seconds, until the row appears; requiring exactly
            // one row also catches a duplicate insert.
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

            // There is no polling here: the message must already be in the dialog right after the
            // submit, and no row with the address may exist.
            Assert.Contains("Please enter the first name", page.Find(".modal").TextContent);
            using var scope = TestApp.Factory.Services.CreateScope();
            Assert.Empty(scope.ServiceProvider.GetRequiredService<JallaNoContext>().Peruser.Where(p => p.PeruserEmail == email));
        }

        /// <summary>A stored peruser with a new e-mail address, and its id.</summary>
        private static async Task<(int Id, string Email)> CreatePeruser()
        {
            var email = $"peruser-{Guid.NewGuid():N}@example.com";
            await TestApp.Get<DisputeAwardService>().CreatePeruser(new AddNewPeruserFormModel { PeruserFirstname = "Thandi", PeruserSurname = "Nkosi", PeruserEmail = email });
            // Single throws unless exactly one row carries the address, which the unique address
            // guarantees after a successful create.
            return (TestApp.Get<JallaNoContext>().Peruser.Single(p => p.PeruserEmail == email).PeruserId, email);
        }

        [Fact]
        public async Task UpdatingAPeruserFromAFormModelChangesThatPeruser()
        {
            var (id, email) = await CreatePeruser();

            Assert.True(await TestApp.Get<DisputeAwardService>().UpdatePeruser(id, new AddNewPeruserFormModel { PeruserFirstname = "Thandi", PeruserSurname = "Dlamini", PeruserEmail = email, PeruserTitle = "Dr" }));

            var stored = TestApp.Get<JallaNoContext>().Peruser.Where(p => p.PeruserEmail == email).Select(p => new { p.PeruserId, p.PeruserSurname, p.PeruserTitle }).ToList();
            // Anonymous objects compare by property values, so this checks that exactly one row
            // remains under the address, with the same id and the new surname and title.
            Assert.Equal(new[] { new { PeruserId = id, PeruserSurname = "Dlamini", PeruserTitle = "Dr" } }, stored);
        }

        [Fact]
        public async Task DeletingAPeruserFromAFormModelFlagsThatPeruser()
        {
            var (id, email) = await CreatePeruser();

            Assert.True(await TestApp.Get<DisputeAwardService>().DeletePeruser(id, new AddNewPeruserFormModel { PeruserFirstname = "Thandi", PeruserSurname = "Nkosi", PeruserEmail = email }));

            var stored = TestApp.Get<JallaNoContext>().Peruser.Where(p => p.PeruserEmail == email).Select(p => new { p.PeruserId, p.PeruserIsDeleted }).ToList();
            // The cast to bool? matches the nullable column type; with a plain bool the anonymous
            // types would differ and never compare equal. The row stays in the table, flagged
            // rather than removed.
            Assert.Equal(new[] { new { PeruserId = id, PeruserIsDeleted = (bool?)true } }, stored);
        }
    }
}
