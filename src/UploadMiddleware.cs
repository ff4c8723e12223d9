/*
 * Intercepts requests whose path matches the configured route template and turns POSTs into
 * attachment uploads, answering with the new Id or the notifications. Other paths pass to the next
 * middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Template;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class UploadMiddleware : BaseMiddleware
    {
        private readonly ILogger _logger;
        private readonly RequestDelegate _next;
        private readonly AttachmentsOptions _options;
        /// <summary>
        /// Built once from options.RouteTemplate with no default values. CheckRoute matches against
        /// it and outputs the aggregate passed to the upload.
        /// </summary>
        private readonly TemplateMatcher _requestMatcher;

        public UploadMiddleware(RequestDelegate next, ILoggerFactory loggerFactory, IOptions<AttachmentsOptions> optionsAccessor) : this(next, loggerFactory, optionsAccessor.Value)
        {
        }

        public UploadMiddleware(RequestDelegate next, ILoggerFactory loggerFactory, AttachmentsOptions options)
        {
            _next = next;
            _options = options;
            _logger = loggerFactory.CreateLogger<UploadMiddleware>();
            var template = TemplateParser.Parse(options.RouteTemplate);
            _requestMatcher = new TemplateMatcher(template, new RouteValueDictionary());
        }

        public async Task Invoke(HttpContext httpContext, IAttachmentUpload attachmentUpload)
        {
            try
            {
                if (CheckRoute(_requestMatcher, httpContext.Request.Path, out var aggregate))
                {
                    if (httpContext.Request.Method == "POST")
                    {
                        var result = await attachmentUpload.Proccess(httpContext.Request, aggregate);
                        if (result.Valid)
                        {
                            Success(httpContext.Response, new { result.Data });
                        }
                        else
                        {
                            BadRequest(httpContext.Response, result.Notifications);
                        }
                    }
                    // A matched route never reaches the next middleware, and non-POST methods get
                    // no body written here.
                    return;
                }
            }
            catch (DirectoryNotFoundException dnfex)
            {
                // A missing storage folder becomes a bad-request response with a StorageDirectory
                // notification. Other failures, including a non-multipart body, are logged by
                // message and answered by Error.
                _logger.LogError(dnfex.Message);
                BadRequest(httpContext.Response, "StorageDirectory", "Não foi possível encontrar o diretório.");
                return;
            }
            catch (Exception exc)
            {
                _logger.LogError(exc.Message);
                Error(httpContext.Response);
                return;
            }

            // Exceptions from later middleware are outside the try and not handled here.
            await _next.Invoke(httpContext);
        }
    }
}
