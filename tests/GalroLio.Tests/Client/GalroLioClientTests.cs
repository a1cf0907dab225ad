/*
 * Checks GalroLioClient against the in-process server fixture: the template listing, and how
 * server failures surface as GalroLioException with the HTTP status in Code.
 */
using GalroLio.Client;
using GalroLio.Client.Models;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GalroLio.Tests.Client
{
    public class GalroLioClientTests
    {
        [Fact]
        public async Task ListTplDataByPage_ReturnsTemplatesWithSheets()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("admin", "pw", admin: true);
            server.WriteJson("templates.json", new[]
            {
                new { Id = "t1", ClassifyId = "tpl", ExcelVaultStoreName = "t1.xlsx", SheetList = new[] { new { FileName = "简易折弯.xlsx", FileVaultStoreName = "bend.xlsx" } } },
            });
            var client = await server.LoginAsync("admin", "pw");
            var page = await client.ListTplDataByPageAsync(new AdvanceSearchRequest());
            var template = Assert.Single(page.Items);
            // The JSON written above has no library type field, yet TemplateLibrary is expected on
            // the listed item.
            Assert.Equal(ModelLibraryType.TemplateLibrary, template.ModelLibraryType);
            Assert.Equal("bend.xlsx", template.SheetList.Single().FileVaultStoreName);
        }

        [Fact]
        public async Task ServerErrors_BecomeGalroLioException()
        {
            using var server = new GalroLioServerFixture();
            server.AddUser("li", "pw");
            // Malformed JSON in items.json makes the listing fail on the server, and the client is
            // expected to report status 500.
            File.WriteAllText(Path.Combine(server.DataDir, "items.json"), "{ broken");
            var client = await server.LoginAsync("li", "pw");
            var failed = await Assert.ThrowsAsync<GalroLioException>(() => client.ListDataByPageAsync(new AdvanceSearchRequest()));
            Assert.Equal(500, failed.Code);
            // An unknown vault name is expected to come back as 404.
            var missing = await Assert.ThrowsAsync<GalroLioException>(() => client.DownloadSldExcel("no-such-file", server.DataDir, "a.xlsx"));
            Assert.Equal(404, missing.Code);
        }
    }
}
