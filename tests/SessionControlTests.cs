/*
 * Checks that the session-control plug-in offers two page items with fixed page ids and titles. It
 * also checks that opening a page on a system the plug-in rejects gives one error item.
 */
using System.Linq;
using MM.Monitor.Client;
using Xunit;

namespace Tests
{
    public class SessionControlTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own plug-in.
        /// </summary>
        private readonly ClientPlugin plugin = Host.Start("MelviRia.SessionControl.dll");

        [Fact]
        public void DetailsOfferTheSessionAndOpenedFileLists()
        {
            var group = plugin.GetAdditionalComputerDetails().Single();

            Assert.Equal("Session Control", group.Title);
            Assert.Equal(new[] { 109999, 119999 }, group.Items.Cast<PageItem>().Select(i => i.PageId));
            Assert.Equal(new[] { "List Sessions", "List Opened Files" }, group.Items.Select(i => i.Title));
        }

        [Fact]
        public void PagesOnAnUnsupportedSystemShowTheError()
        {
            // This holds only where the plug-in reports the system as unsupported.
            var item = (SimpleItem)plugin.GetPageDetails(109999).Single().Items.Single();

            Assert.Equal("OS not supported", item.Title);
            Assert.Equal("Error", item.Value);
        }
    }
}
