/*
 * Holds one search document request as settable properties with no logic of its own; the nullable
 * lists, dictionaries and objects may be left unset.
 */
using Newtonsoft.Json;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace GALREVAN.SearchService.Apis.Models
{
    public class SearchDocumentRequestModel : ILabelObjectsEntity
    {
        public string ApplicationId { get; set; }

        public string Id { get; set; }
        public string ImageUrl { get; set; }

        // el3enwan el massage
        public string Title { get; set; }

        // description about massage
        public string Description { get; set; }

        // parent ids
        public List<string>? ParentIds { get; set; }

        public List<string>? AdditionInfo { get; set; }

        // object type
        public string? ObjectType { get; set; }
        /// <summary>
        /// Values are typed as object, so whatever reads them must check or cast each one.
        /// </summary>
        public Dictionary<string, object>? Original { get; set; }
        public Dictionary<string, object>? AdditionProperties { get; set; }
        /// <summary>
        /// It has no initializer, so it stays null until set, as do the other strings.
        /// </summary>
        public string SearchKeyword { get; set; }

        public ACLObject? ACL { get; set; }


        public List<LabelsObj>? LabelsObjs { get; set; }
    }
}
