/*
 * Tests the index API end to end. WebApplicationFactory starts the real Startup pipeline, requests
 * go through HttpClient, and results are checked both in the JSON response and by reading the
 * search_documents table through the app's own NpgsqlDataSource. Each test writes under a fresh
 * application id, so rows that other tests leave in the shared table never change its counts.
 * Deletes need a signed JWT, which Token builds from the app's configuration.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace GALREVAN.SearchService.Apis.Tests
{
    public class IndexControllerTests : IClassFixture<WebApplicationFactory<Startup>>
    {
        private readonly WebApplicationFactory<Startup> _factory;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own id and its
        /// own slice of the table.
        /// </summary>
        private readonly Guid _appId = Guid.NewGuid();

        public IndexControllerTests(WebApplicationFactory<Startup> factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task IndexKeepsSentKeywordsExtractsMissingOnesAndReplacesById()
        {
            // This post and the next one, made through two different routes, end up as a single
            // row, so both routes reach the same indexing action.
            await Client(_appId).PostAsJsonAsync("v1/index", new { id = "d1", searchKeyword = "fruit" });
            Assert.Equal("fruit", (await Stored(_appId))["d1"].GetProperty("SearchKeyword").GetString());
            var response = await Client(_appId).PostAsJsonAsync("api/v1/search/index", new { id = "d1", description = "Red apples, red", acl = new { read = "u1" } });

            // The result is one affected row even though the row already existed, because the
            // upsert counts an update as one.
            Assert.Equal(1, await Data(response));
            var stored = Assert.Single(await Stored(_appId)).Value;
            // No searchKeyword was sent this time, so keywords were extracted. The id "d1" plus
            // "Red apples, red", lower-cased with the repeated "red" dropped, gives "d1 red
            // apples". The earlier "fruit" is gone because the whole document was replaced.
            Assert.Equal("d1 red apples", stored.GetProperty("SearchKeyword").GetString());
            // The anonymous acl object survives as JSON and is read back under the property name
            // ACL.
            Assert.Equal("u1", stored.GetProperty("ACL").GetProperty("read").GetString());
        }

        [Fact]
        public async Task IndexManyStoresEveryDocument()
        {
            var response = await Client(_appId).PostAsJsonAsync("v1/index/many", new[] { new { id = "d1" }, new { id = "d2" } });

            Assert.Equal(2, await Data(response));
            Assert.Equal(2, (await Stored(_appId)).Count);
        }

        [Fact]
        public async Task DeleteNeedsATokenWithThePermission()
        {
            await Client(_appId).PostAsJsonAsync("v1/index/many", new[] { new { id = "d1" }, new { id = "d2" } });

            // Without a token the client still sends "Bearer " with nothing after it, and that
            // gets 401. A token whose permissions claim is 1 gets 403 instead.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client(_appId).DeleteAsync("v1/index/d1")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await Client(_appId, Token("1")).DeleteAsync("v1/index/d1")).StatusCode);
            // A permissions claim of 53252 is accepted, and data holds the number of deleted rows.
            Assert.Equal(1, await Data(await Client(_appId, Token("53252")).DeleteAsync("v1/index/d1")));
            Assert.Equal("d2", Assert.Single(await Stored(_appId)).Key);
        }

        [Fact]
        public async Task DeleteAllLeavesOtherApplicationsAlone()
        {
            var otherAppId = Guid.NewGuid();
            await Client(_appId).PostAsJsonAsync("v1/index/many", new[] { new { id = "d1" }, new { id = "d2" } });
            await Client(otherAppId).PostAsJsonAsync("v1/index", new { id = "d1" });

            // The literal segment all-indexed-documents reaches the delete-all action rather than
            // being taken as a document id, as the count of 2 on the next line shows.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client(_appId).DeleteAsync("v1/index/all-indexed-documents")).StatusCode);
            // No application id goes in the header here, so it is taken from the applicationId
            // query parameter.
            Assert.Equal(2, await Data(await Client(null, Token("53252")).DeleteAsync($"v1/index/all-indexed-documents?applicationId={_appId}")));
            Assert.Empty(await Stored(_appId));
            Assert.Single(await Stored(otherAppId));
        }

        [Fact]
        public async Task RequestWithoutApplicationIdIsRefused()
        {
            var response = await Client(null).PostAsJsonAsync("v1/index", new { id = "d1" });

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("ApplicationIdNotFound", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A fresh client is made on each call. Authorization is always sent, as just "Bearer "
        /// when token is null.
        /// </summary>
        private HttpClient Client(Guid? appId, string token = null)
        {
            var client = _factory.CreateClient();
            client.DefaultRequestHeaders.Add("ApplicationId", appId?.ToString());
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return client;
        }

        /// <summary>
        /// ASP.NET Core writes ResponseObject with camel-case names by default, so Data arrives as
        /// "data".
        /// </summary>
        private static async Task<int> Data(HttpResponseMessage response)
            => (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetInt32();

        private string Token(string permission)
        {
            // Reads Jwt:Key from the running app's configuration so the server accepts the
            // signature. The token is signed with HMAC-SHA256, has no issuer or audience, and
            // expires after five minutes.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_factory.Services.GetRequiredService<IConfiguration>()["Jwt:Key"]));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: new[] { new Claim("permissions", permission) },
                expires: DateTime.UtcNow.AddMinutes(5),
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
        }

        private async Task<Dictionary<string, JsonElement>> Stored(Guid appId)
        {
            // json_object_agg gives NULL over zero rows, and coalesce turns that into an empty
            // object. The text cast makes ExecuteScalar return a string, which is deserialized
            // into a dictionary keyed by document id.
            await using var command = _factory.Services.GetRequiredService<NpgsqlDataSource>().CreateCommand(
                "SELECT coalesce(json_object_agg(id, document), '{}')::text FROM search_documents WHERE application_id = $1");
            // application_id is a text column, so the Guid is compared in its string form.
            command.Parameters.Add(new NpgsqlParameter { Value = appId.ToString() });
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>((string)await command.ExecuteScalarAsync());
        }
    }
}
