/*
 * The result of an upload: its data when valid, or the notifications that rejected it.
 */
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class AttachmentResponse<T>
    {
        public T Data { get; set; }

        public List<Notification> Notifications { get; } = new List<Notification>();

        public bool Valid => Notifications.Count == 0;

        public bool Invalid => !Valid;

        public void AddNotification(string key, string message)
        {
            Notifications.Add(new Notification(key, message));
        }

        public void AddNotification(IDictionary<string, string> errors)
        {
            foreach (var error in errors)
                AddNotification(error.Key, error.Value);
        }
    }
}
