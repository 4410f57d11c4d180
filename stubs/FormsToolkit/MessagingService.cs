// Stand-in for FormsToolkit's MessagingService (the FormsToolkit package is not served here).
// Written from what the app calls; not the package's code. Messages are matched by name and by
// payload type; everything is subscribed by one shared service, so Unsubscribe drops the handlers
// of that name (and type) whoever registered them.
using System;
using System.Collections.Generic;

namespace FormsToolkit
{
    public interface IMessagingService
    {
        void Subscribe(string message, Action<IMessagingService> callback);
        void Subscribe<TArgs>(string message, Action<IMessagingService, TArgs> callback);
        void Unsubscribe(string message);
        void Unsubscribe<TArgs>(string message);
        void SendMessage(string message);
        void SendMessage<TArgs>(string message, TArgs args);
    }

    public class MessagingService : IMessagingService
    {
        // One subscription: message name, payload type (null when the message carries none) and
        // the handler, which takes the payload as object.
        private sealed class Subscription
        {
            public string Message;
            public Type PayloadType;
            public Action<IMessagingService, object> Handler;
        }

        private static readonly MessagingService current = new MessagingService();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly object gate = new object();

        public static IMessagingService Current => current;

        /// <summary>Drops every subscription (a phone restart within the same process).</summary>
        public static void Reset()
        {
            lock (current.gate)
                current.subscriptions.Clear();
        }

        public void Subscribe(string message, Action<IMessagingService> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, null, (s, _) => callback(s));
        }

        public void Subscribe<TArgs>(string message, Action<IMessagingService, TArgs> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, typeof(TArgs), (s, payload) => callback(s, (TArgs)payload));
        }

        public void Unsubscribe(string message) => Remove(message, null);

        public void Unsubscribe<TArgs>(string message) => Remove(message, typeof(TArgs));

        public void SendMessage(string message) => Deliver(message, null, null);

        public void SendMessage<TArgs>(string message, TArgs args) => Deliver(message, typeof(TArgs), args);

        private void Add(string message, Type payloadType, Action<IMessagingService, object> handler)
        {
            lock (gate)
                subscriptions.Add(new Subscription { Message = message, PayloadType = payloadType, Handler = handler });
        }

        private void Remove(string message, Type payloadType)
        {
            lock (gate)
                subscriptions.RemoveAll(s => s.Message == message && s.PayloadType == payloadType);
        }

        private void Deliver(string message, Type payloadType, object payload)
        {
            // Copied first: a handler may subscribe or unsubscribe while the message is delivered.
            List<Subscription> targets;
            lock (gate)
                targets = subscriptions.FindAll(s => s.Message == message && s.PayloadType == payloadType);

            foreach (var s in targets)
            {
                // A handler removed by an earlier one in this delivery is not called.
                bool stillSubscribed;
                lock (gate)
                    stillSubscribed = subscriptions.Contains(s);
                if (stillSubscribed)
                    s.Handler(this, payload);
            }
        }
    }
}
