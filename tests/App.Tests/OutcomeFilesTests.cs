/*
 * Checks outcome files on the admin page. Files uploaded in the Outcome Files dialog of a Meeting
 * Held application are written to that application's drive folder and listed, and each row's link
 * downloads that file's own content. Another application's dialog lists none of them. It also
 * checks that the FileUpload component refuses a pick of eleven files, with a notification that
 * names the limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bunit;
using EvtaZa.Pages;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;

namespace App.Tests
{
    public class OutcomeFilesTests
    {
        [Fact]
        public async Task UploadedOutcomeFilesAreListedAndEachDownloadsItsOwnContent()
        {
            // Meeting Held and Meeting Scheduled applications from two different users.
            var held = await TestExemptions.Create(TestApp.CreateUser().Id, 8);
            var other = await TestExemptions.Create(TestApp.CreateUser().Id, 7);
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ManageExemptionsAdmin>();

            page.Row(held.NameOfApplicant).ClickButton("Outcome Files");
            // The dialog makes the application's Outcomes folder first.
            TestApp.Eventually(() => Directory.Exists(Path.Combine(TestApp.StandInsData, "drive", "local-group", "ExemptionSystem", "ExemptionApplicantFiles", $"{held.NameOfApplicant}-{held.ExemptionId}", "Outcomes")));
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("exemption granted", "outcome.txt"), InputFileContent.CreateFromText("minutes of the meeting", "minutes.txt"));
            page.Find(".modal form").Submit();

            // Counts only rows naming a .txt file and waits up to ten seconds, since uploading
            // both files takes several calls.
            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".modal tbody tr").Count(r => r.TextContent.Contains(".txt"))), TimeSpan.FromSeconds(10));
            // No notification means neither upload reported an error.
            Assert.Empty(context.Services.GetRequiredService<NotificationService>().Messages);
            var http = new HttpClient();
            foreach (var (name, content) in new[] { ("outcome.txt", "exemption granted"), ("minutes.txt", "minutes of the meeting") })
            {
                // The row is found by file name, and its link is fetched directly over HTTP.
                var link = page.FindAll(".modal tbody tr").Single(r => r.TextContent.Contains(name)).QuerySelector("a").GetAttribute("href");
                Assert.Equal(content, await http.GetStringAsync(link));
            }

            // Another application's dialog lists none of these.
            page.Find(".modal button.close").Click();
            page.Row(other.NameOfApplicant).ClickButton("Outcome Files");
            // Waits until the second dialog has loaded and shows no .txt file from the first.
            page.WaitForAssertion(() => Assert.DoesNotContain(".txt", page.Find(".modal").TextContent));
        }

        [Fact]
        public void PickingMoreThanTenFilesIsRefusedWithAMessage()
        {
            using var context = TestApp.NewContext("Admin");
            var upload = context.Render<FileUpload>();

            // Eleven files, one more than the limit of ten named in the message.
            upload.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 11).Select(i => InputFileContent.CreateFromText("scan", $"page{i}.txt")).ToArray());

            Assert.Contains("10", context.Services.GetRequiredService<NotificationService>().Messages.Single().Detail);
            // The label falls back to its empty text, so none of the eleven is kept.
            Assert.Equal("No file(s) selected", upload.Find("label").TextContent);
        }
    }
}
