// Stand-in of the marketplace web server: the handlers of the queries and commands it answers.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Server.Api;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// One handler per query or command class. A synchronous handler runs under the state's Sync
    /// lock; an asynchronous one takes the lock itself where it touches the state. The answer is
    /// serialized after the lock is released, so a handler returns new answer objects, never the
    /// state's own records. Registering a type again replaces its handler (a test may do so).
    /// </summary>
    public sealed class HandlerRegistry
    {
        /// <summary>
        /// A registered handler: whether it runs under the lock, and the call.
        /// </summary>
        internal sealed class Entry
        {
            public bool Locked;
            public Func<ApiContext, object, Task<object>> Invoke;
        }

        private readonly ConcurrentDictionary<Type, Entry> _handlers = new ConcurrentDictionary<Type, Entry>();

        public void Query<TQuery, TResult>(Func<ApiContext, TQuery, TResult> handler) where TQuery : QueryBase<TResult> =>
            Add(typeof(TQuery), true, (context, message) => Task.FromResult<object>(handler(context, (TQuery)message)));

        public void QueryAsync<TQuery, TResult>(Func<ApiContext, TQuery, Task<TResult>> handler) where TQuery : QueryBase<TResult> =>
            Add(typeof(TQuery), false, async (context, message) => await handler(context, (TQuery)message).ConfigureAwait(false));

        public void Command<TCommand, TResult>(Func<ApiContext, TCommand, TResult> handler) where TCommand : CommandBase<TResult> =>
            Add(typeof(TCommand), true, (context, message) => Task.FromResult<object>(handler(context, (TCommand)message)));

        public void CommandAsync<TCommand, TResult>(Func<ApiContext, TCommand, Task<TResult>> handler) where TCommand : CommandBase<TResult> =>
            Add(typeof(TCommand), false, async (context, message) => await handler(context, (TCommand)message).ConfigureAwait(false));

        public bool IsHandled(Type messageType) => _handlers.ContainsKey(messageType);

        public bool Remove(Type messageType) => _handlers.TryRemove(messageType, out _);

        internal bool TryGet(Type messageType, out Entry entry) => _handlers.TryGetValue(messageType, out entry);

        private void Add(Type type, bool locked, Func<ApiContext, object, Task<object>> invoke) =>
            _handlers[type] = new Entry { Locked = locked, Invoke = invoke };

        /// <summary>
        /// Every area's handlers; each later area adds its Register call here.
        /// </summary>
        public static HandlerRegistry CreateDefault()
        {
            var registry = new HandlerRegistry();
            ReferenceData.Register(registry);
            Listings.Register(registry);
            Accounts.Register(registry);
            SearchFilters.Register(registry);
            Watches.Register(registry);
            Stores.Register(registry);
            Ads.Register(registry);
            Funds.Register(registry);
            Chat.Register(registry);
            MyAds.Register(registry);
            SavedLists.Register(registry);
            AdInsert.Register(registry);
            Payments.Register(registry);
            return registry;
        }
    }
}
