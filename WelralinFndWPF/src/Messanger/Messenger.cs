/*
 * Keeps a list of registrations under a lock; each holds a recipient, an exact message type and a
 * delegate. Send copies the matching registrations under the lock and invokes them outside it, so
 * a handler may register or unregister during delivery without changing the current send. Matching
 * compares types exactly, so a handler registered for a base type receives no derived messages.
 * Unregister removes every registration whose recipient is the same reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelralinFndWPF.Messanger
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Unregister(object recipient);
    }

    /// <summary>
    /// Delivers a message to every action registered for exactly its type. Messenger.Instance is
    /// the process-wide messenger; a view model may also own one. Uses no WPF type.
    /// </summary>
    public class Messenger : IMessenger
    {
        /// <summary>
        /// With its default mode, Lazy builds the shared instance only once, even when several
        /// threads read it first.
        /// </summary>
        private static readonly Lazy<Messenger> _instance = new Lazy<Messenger>(() => new Messenger());
        private readonly object _lock = new object();
        private readonly List<Registration> _registrations = new List<Registration>();

        public static Messenger Instance => _instance.Value;

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            // Registering the same recipient and action twice adds two entries, so the action runs
            // twice on each send.
            lock (_lock) _registrations.Add(new Registration(recipient, typeof(TMessage), action));
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Registration> targets;
            lock (_lock) targets = _registrations.Where(r => r.MessageType == typeof(TMessage)).ToList();
            foreach (var target in targets)
                ((Action<TMessage>)target.Action)(message);
        }

        public void Unregister(object recipient)
        {
            lock (_lock) _registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient));
        }

        public void ResetAll()
        {
            lock (_lock) _registrations.Clear();
        }

        private sealed class Registration
        {
            public Registration(object recipient, Type messageType, Delegate action)
            {
                Recipient = recipient;
                MessageType = messageType;
                Action = action;
            }

            public object Recipient { get; }
            public Type MessageType { get; }
            public Delegate Action { get; }
        }
    }
}
