/*
 * Shared parts of the attachment middlewares: matching a path against a route template and
 * writing the JSON answers. Each answer is written whole before its method returns.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Template;
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public abstract class BaseMiddleware
    {
        /// <summary>
        /// True when the path matches the template; aggregate is the route's aggregate value.
        /// </summary>
        protected static bool CheckRoute(TemplateMatcher matcher, PathString path, out string aggregate)
        {
            var values = new RouteValueDictionary();
            var matched = matcher.TryMatch(path, values);
            aggregate = values["aggregate"]?.ToString();
            return matched;
        }

        protected static void Success(HttpResponse response, object data)
        {
            WriteJson(response, StatusCodes.Status200OK, data);
        }

        protected static void BadRequest(HttpResponse response, IEnumerable<Notification> notifications)
        {
            WriteJson(response, StatusCodes.Status400BadRequest, notifications);
        }

        protected static void BadRequest(HttpResponse response, string key, string message)
        {
            BadRequest(response, new[] { new Notification(key, message) });
        }

        protected static void Error(HttpResponse response)
        {
            response.StatusCode = StatusCodes.Status500InternalServerError;
        }

        private static void WriteJson(HttpResponse response, int statusCode, object value)
        {
            response.StatusCode = statusCode;
            response.WriteAsJsonAsync(value, value.GetType()).GetAwaiter().GetResult();
        }
    }
}
