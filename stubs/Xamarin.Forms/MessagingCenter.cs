// Stand-in for Xamarin.Forms: MessagingCenter (subscriptions keyed by message, sender type and argument type; plain references).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class MessagingCenter
    {
        sealed class Sub { public object Subscriber; public object Source; public Action<object, object> Callback; }

        static readonly Dictionary<(string, Type, Type), List<Sub>> s_subs = new Dictionary<(string, Type, Type), List<Sub>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => InnerSend(message, typeof(TSender), null, sender, null);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            // Only the message is checked in this stub, so a null sender is accepted, whereas
            // Xamarin.Forms throws ArgumentNullException for it.
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Sub> subs;
            lock (s_subs) { if (!s_subs.TryGetValue((message, senderType, argType), out var l)) return; subs = l.ToList(); }
            foreach (var s in subs)
            {
                lock (s_subs) if (!s_subs.TryGetValue((message, senderType, argType), out var l) || !l.Contains(s)) continue;
                if (s.Source == null || ReferenceEquals(s.Source, sender)) s.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            // The callback is not checked in this stub, so a null callback fails only when a
            // matching message is sent, whereas Xamarin.Forms rejects it here.
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (s_subs)
            {
                var key = (message, senderType, argType);
                if (!s_subs.TryGetValue(key, out var l)) s_subs[key] = l = new List<Sub>();
                l.Add(new Sub { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            lock (s_subs)
                if (s_subs.TryGetValue((message, senderType, argType), out var l)) l.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
        }
    }
}
