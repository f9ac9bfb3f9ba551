/*
 * Exposes HTTP endpoints that add search documents to the index for the calling application and
 * remove them again. Every action runs inside the base class's ExecuteFunction, which hands it a
 * nullable application id, and each action stops when that id is missing. Indexing requests are
 * stamped with that id and mapped into documents by ConvertToSearchDocumentEntity, which fills in
 * keywords when none were given, before going to ISearchService.IndexAsync. Deletions pass the id
 * straight to the service.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Apis.Models;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Apis.Controllers
{
    /// <summary>
    /// The three route templates make every action reachable under each prefix, so version 1.0
    /// serves the same actions at v1.0/index, api/v1.0/index and api/v1.0/search/index.
    /// </summary>
    [Route("v{api-version:apiVersion}/index")]
    [Route("api/v{api-version:apiVersion}/index")]
    [Route("api/v{api-version:apiVersion}/search/index")]
    [ApiVersion("1.0")]
    [ApiController]
    public class IndexController : ApiControllerBase
    {
        private readonly ISearchService _searchService;
        private readonly IKeywordsParser _keywordsParser;
        public IndexController(ISearchService searchService,
                               IKeywordsParser keywordsParser,
                               IHttpRequestHelper httpRequestHelper,
                               ILogger<IndexController> logger) : base(httpRequestHelper, logger)
        {
            _searchService = searchService;
            _keywordsParser = keywordsParser;
        }

        [HttpPost]
        public virtual async Task<IActionResult> IndexSearchDocument([FromBody] SearchDocumentRequestModel model)
        => await ExecuteFunction(async (appId) =>
        {
            if (!appId.HasValue)
            {
                throw new ArgumentNullException("ApplicationIdNotFound");
            }

            // The application id from the request context overwrites whatever the client sent, so
            // this document is always indexed under the caller's application.
            model.ApplicationId = appId.Value.ToString();

            var document = await ConvertToSearchDocumentEntity(model);
            return await _searchService.IndexAsync(new[] { document });
        });

        [HttpPost("many")]
        public virtual async Task<IActionResult> IndexSearchDocuments([FromBody] List<SearchDocumentRequestModel> models)
        => await ExecuteFunction(async (appId) =>
        {
            if (!appId.HasValue)
            {
                throw new ArgumentNullException("ApplicationIdNotFound");
            }

            // Stamping happens before any conversion, so every document reaches the keyword parser
            // and the index already carrying the caller's application id; an empty list passes
            // through and IndexAsync receives no documents.
            foreach (var model in models)
            {
                model.ApplicationId = appId.Value.ToString();
            }

            var documents = new List<SearchDocumentResponseModel>();
            // Documents are converted one at a time, each awaited in turn, so keyword extraction
            // calls never overlap and the output order matches the request order.
            foreach (var model in models)
            {
                var document = await ConvertToSearchDocumentEntity(model);
                documents.Add(document);
            }

            return await _searchService.IndexAsync(documents);
        });

        [HttpDelete("{id}")]
        [PermissionJWT(53252)]
        [ProducesResponseType(typeof(ResponseObject<int>), StatusCodes.Status200OK)]
        public virtual async Task<IActionResult> DeleteDocument(string id)
        => await ExecuteFunction(async (appId) =>
        {
            if (!appId.HasValue)
            {
                throw new ArgumentNullException("ApplicationIdNotFound");
            }

            // With the null case rejected above, appId.ToString() yields the same text as the
            // appId.Value.ToString() used by the indexing actions.
            return await _searchService.DeleteAsync(appId.ToString(), id);
        });

        [HttpDelete("all-indexed-documents")]
        [PermissionJWT(53252)]
        [ProducesResponseType(typeof(ResponseObject<int>), StatusCodes.Status200OK)]
        public virtual async Task<IActionResult> DeleteAllIndexedDocument([FromQuery] Guid? applicationId)
        => await ExecuteFunction(async (appId) =>
        {
            if (!appId.HasValue)
            {
                throw new ArgumentNullException("ApplicationIdNotFound");
            }

            return await _searchService.DeleteAllAsync(appId.ToString());
        });

        private async Task<SearchDocumentResponseModel> ConvertToSearchDocumentEntity(SearchDocumentRequestModel model)
        {
            var document = AutoMapperUtils.AutoMap<SearchDocumentRequestModel, SearchDocumentResponseModel>(model);
            // Keywords are generated only when the client supplied none; for Id 7, Code A1, a null
            // Description and Content abc the query is "7 A1  abc", because interpolating null
            // gives an empty string.
            if (string.IsNullOrEmpty(document.SearchKeyword))
            {
                var query = $"{document.Id} {document.Code} {document.Description} {document.Content}";
                document.SearchKeyword = await _keywordsParser.ExtractKeywords(query);
            }

            return document;
        }
    }
}
