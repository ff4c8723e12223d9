/*
 * An attachment record: the saved file's details and the aggregate it belongs to.
 */
using System;
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.Store
{
    /// <summary>
    /// Built for each upload and handed to INoteAndAttachmentService; NoteAndAttachmentService
    /// replaces whatever Id it carries with a new Guid.
    /// </summary>
    public class AttachmentEntry
    {
        public Guid Id { get; set; }
        public string Aggregate { get; set; }
        public string AggregateId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }
        public string CreatedUserId { get; set; }
        public long Size { get; set; }
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Rebuilds the error dictionary on every call, so it reflects the members' current values.
        /// </summary>
        public bool IsValid()
        {
            return GetErrors().Count == 0;
        }

        /// <summary>
        /// One error for each required member that is missing, keyed by the member's name.
        /// </summary>
        public Dictionary<string, string> GetErrors()
        {
            var errors = new Dictionary<string, string>();

            // Whitespace-only values count as missing; Description, MimeType, Extension,
            // CreatedUserId, Size and CreatedDate are never checked, so Size 0 passes.
            if (string.IsNullOrWhiteSpace(Aggregate))
                errors.Add(nameof(Aggregate), "É obrigatório informar o agregado");
            if (string.IsNullOrWhiteSpace(AggregateId))
                errors.Add(nameof(AggregateId), "É obrigatório informar o identificador do agregado");
            if (string.IsNullOrWhiteSpace(Name))
                errors.Add(nameof(Name), "É obrigatório informar o nome do arquivo");
            if (string.IsNullOrWhiteSpace(Path))
                errors.Add(nameof(Path), "É obrigatório informar o caminho do arquivo");

            // Example: Name and Path set, Aggregate " " and AggregateId null give two errors keyed
            // "Aggregate" and "AggregateId"; AttachmentResponse.AddNotification turns each into a
            // notification under that key, which is the key UploadRuleTests expects.
            return errors;
        }
    }
}
