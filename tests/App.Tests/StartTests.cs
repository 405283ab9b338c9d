/*
 * Requests the root path from the in-memory test server and expects a success status and the start
 * page title in the returned HTML.
 */
using System.Threading.Tasks;
using Xunit;

namespace App.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartAnswersTheStartPage()
        {
            var response = await TestApp.Factory.CreateClient().GetAsync("/");

            response.EnsureSuccessStatusCode();
            Assert.Contains("<title>Sector Wage Board</title>", await response.Content.ReadAsStringAsync());
        }
    }
}
