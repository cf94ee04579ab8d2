// Stand-in for the accounting host's API (Sage.Common.Messaging): the process-wide message
// service. The stand-in's business objects publish to it (a sales order given its number, a batch
// item committed) and the subscribers' handlers run in the order they subscribed. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Common.Messaging
{
    public delegate Response MessageHandler(object sender, MessageArgs eventArgs);

    public class MessageArgs : EventArgs { }

    public class ResponseArgs
    {
        public static readonly ResponseArgs Empty = new ResponseArgs();
    }

    public class Response
    {
        public Response(ResponseArgs args) { Args = args; }
        public ResponseArgs Args { get; private set; }
    }

    /// <summary>Names one kind of message.</summary>
    public class MessageSource
    {
        internal MessageSource(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class MessageService
    {
        private static readonly MessageService instance = new MessageService();
        private readonly List<KeyValuePair<MessageSource, MessageHandler>> subscribers = new List<KeyValuePair<MessageSource, MessageHandler>>();

        public static MessageService GetInstance() { return instance; }

        public void Subscribe(MessageSource source, MessageHandler handler)
        {
            subscribers.Add(new KeyValuePair<MessageSource, MessageHandler>(source, handler));
        }

        public void Unsubscribe(MessageSource source, MessageHandler handler)
        {
            subscribers.RemoveAll(s => s.Key == source && s.Value == handler);
        }

        /// <summary>Sends a message to each subscriber of its source and returns their responses.</summary>
        internal List<Response> Publish(MessageSource source, object sender)
        {
            return subscribers.Where(s => s.Key == source).ToList().Select(s => s.Value(sender, new MessageArgs())).ToList();
        }
    }
}
