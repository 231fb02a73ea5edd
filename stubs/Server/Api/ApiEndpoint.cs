// Stand-in of the marketplace web server: the one endpoint of every query and command,
// [{locale}/]Api/{name}.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using quavelix.Data.Base;
using quavelix.Server.Handlers;
using quavelix.Server.State;

namespace quavelix.Server.Api
{
    /// <summary>
    /// Finds the class the name stands for, binds the request into a new instance, runs its
    /// handler and answers in the protocol's shapes: 200 with the data as JSON (Newtonsoft,
    /// default settings), 400 {Message, ModelStates} for validation failures, 404 {Message} for a
    /// name no class has, 500 {Message} for anything else ("Not implemented: X" when the class
    /// has no handler).
    /// </summary>
    public sealed class ApiEndpoint
    {
        private readonly MarketState _state;
        private readonly HandlerRegistry _handlers;
        private readonly ILogger _logger;

        public ApiEndpoint(MarketState state, HandlerRegistry handlers, ILogger logger)
        {
            _state = state;
            _handlers = handlers;
            _logger = logger;
        }

        public async Task HandleAsync(HttpContext http, string locale, string name)
        {
            var type = MessageTypes.Find(name);
            if (type == null)
            {
                await WriteAsync(http, StatusCodes.Status404NotFound, new ErrorAnswer { Message = "Unknown message: " + name }).ConfigureAwait(false);
                return;
            }
            if (!_handlers.TryGet(type, out var handler))
            {
                await WriteAsync(http, StatusCodes.Status500InternalServerError,
                    new ErrorAnswer { Message = "Not implemented: " + HttpMessageBase.GetMessageName(type) }).ConfigureAwait(false);
                return;
            }

            var context = new ApiContext(http, _state, HttpMessageBase.GetMessageName(type), locale);
            try
            {
                var values = await RequestValues.ReadAsync(http.Request).ConfigureAwait(false);
                var message = RequestBinder.Bind(type, values, context.Errors);
                context.ThrowIfInvalid();

                object result;
                if (handler.Locked)
                {
                    Task<object> call;
                    lock (_state.Sync)
                        call = handler.Invoke(context, message);
                    result = await call.ConfigureAwait(false);
                }
                else
                    result = await handler.Invoke(context, message).ConfigureAwait(false);

                context.ThrowIfInvalid();
                await WriteAsync(http, StatusCodes.Status200OK, result).ConfigureAwait(false);
            }
            catch (ApiValidationException e)
            {
                await WriteAsync(http, e.StatusCode, new ValidationAnswer { Message = e.Message, ModelStates = e.ModelStates }).ConfigureAwait(false);
            }
            catch (ApiException e)
            {
                await WriteAsync(http, e.StatusCode, new ErrorAnswer { Message = e.Message }).ConfigureAwait(false);
            }
            catch (Exception e) when (!http.RequestAborted.IsCancellationRequested)
            {
                _logger.LogError(e, "{Name} failed", context.MessageName);
                await WriteAsync(http, StatusCodes.Status500InternalServerError, new ErrorAnswer { Message = e.Message }).ConfigureAwait(false);
            }
        }

        public static Task WriteAsync(HttpContext http, int status, object data)
        {
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json; charset=utf-8";
            return http.Response.WriteAsync(JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// The body of a failure other than validation.
        /// </summary>
        public sealed class ErrorAnswer
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// The body of a validation failure; the states are named by dotted paths.
        /// </summary>
        public sealed class ValidationAnswer
        {
            public string Message { get; set; }

            public List<HttpMessageBase.ModelState> ModelStates { get; set; }
        }
    }
}
