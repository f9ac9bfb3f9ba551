/*
 * Stores search documents as JSON rows in a PostgreSQL table keyed by application id and document
 * id, and deletes them one at a time or for a whole application. Indexing and both deletes each go
 * through ExecuteAsync, which runs one parameterized statement and returns its affected-row count.
 * The registration extension adds one shared data source built from the "Search" connection
 * string, a scoped SearchService and a singleton KeywordsParser.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.SearchService.Entities;
using Npgsql;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    public interface ISearchService
    {
        Task<int> IndexAsync(IEnumerable<SearchDocumentResponseModel> documents);
        Task<int> DeleteAsync(string applicationId, string id);
        Task<int> DeleteAllAsync(string applicationId);
    }

    public class SearchService : ISearchService
    {
        /// <summary>
        /// The composite primary key is the unique constraint that the upsert's ON CONFLICT clause
        /// targets.
        /// </summary>
        private const string CreateTable = "CREATE TABLE IF NOT EXISTS search_documents (application_id text, id text, document jsonb, PRIMARY KEY (application_id, id))";
        private readonly NpgsqlDataSource _dataSource;

        public SearchService(NpgsqlDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public async Task<int> IndexAsync(IEnumerable<SearchDocumentResponseModel> documents)
        {
            var count = 0;
            foreach (var document in documents)
            {
                // PostgreSQL reports one affected row for both the insert and the update, so count
                // equals the number of documents. Each document is a separate auto-committed
                // command, so a failure midway leaves the earlier documents stored.
                count += await ExecuteAsync("INSERT INTO search_documents (application_id, id, document) VALUES ($1, $2, $3::jsonb) " +
                    "ON CONFLICT (application_id, id) DO UPDATE SET document = excluded.document",
                    document.ApplicationId, document.Id, JsonSerializer.Serialize(document));
            }
            return count;
        }

        public Task<int> DeleteAsync(string applicationId, string id)
            => ExecuteAsync("DELETE FROM search_documents WHERE application_id = $1 AND id = $2", applicationId, id);

        public Task<int> DeleteAllAsync(string applicationId)
            => ExecuteAsync("DELETE FROM search_documents WHERE application_id = $1", applicationId);

        private async Task<int> ExecuteAsync(string sql, params string[] values)
        {
            // Runs before every statement, so callers need no setup step, and IF NOT EXISTS makes
            // the repeats harmless.
            await using (var create = _dataSource.CreateCommand(CreateTable))
            {
                await create.ExecuteNonQueryAsync();
            }
            await using var command = _dataSource.CreateCommand(sql);
            foreach (var value in values)
            {
                // Unnamed parameters bind by position to $1, $2 and so on, in the order of values.
                command.Parameters.Add(new NpgsqlParameter { Value = value });
            }
            return await command.ExecuteNonQueryAsync();
        }
    }

    public static class SearchServiceCollectionExtensions
    {
        public static void RegisterSearchComponents(this IServiceCollection services, IConfiguration configuration)
            => services.AddSingleton(NpgsqlDataSource.Create(configuration.GetConnectionString("Search")))
                .AddScoped<ISearchService, SearchService>()
                .AddSingleton<IKeywordsParser, KeywordsParser>();
    }
}
