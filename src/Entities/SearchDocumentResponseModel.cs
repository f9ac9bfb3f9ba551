/*
 * Holds one indexed document. SearchService serializes the whole object with JsonSerializer into
 * the jsonb column, so the stored keys are these property names as written, such as SearchKeyword
 * and ACL, which the tests read back.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Interfaces;
using System.Collections.Generic;

namespace GALREVAN.SearchService.Entities
{
    // a document as it is indexed
    public class SearchDocumentResponseModel : ILabelObjectsEntity
    {
        /// <summary>
        /// Together with Id, this is also written to the table's key columns, so indexing the same
        /// pair again replaces the stored document.
        /// </summary>
        public string ApplicationId { get; set; }
        public string Id { get; set; }
        public string Code { get; set; }
        public string ImageUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
        public List<string>? ParentIds { get; set; }
        public List<string>? AdditionInfo { get; set; }
        public string? ObjectType { get; set; }
        public Dictionary<string, object>? Original { get; set; }
        public Dictionary<string, object>? AdditionProperties { get; set; }
        public string SearchKeyword { get; set; }
        public ACLObject? ACL { get; set; }
        public List<LabelsObj>? LabelsObjs { get; set; }
    }
}
