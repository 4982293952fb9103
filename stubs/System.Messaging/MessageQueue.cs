// Stand-in for System.Messaging (MSMQ), which exists only on .NET Framework under Windows.
// It holds the members RalraTec's Msmq calls and keeps each queue's messages in memory, by path.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace System.Messaging
{
    public enum QueueAccessMode
    {
        Send = 2,
        Peek = 32,
        Receive = 1,
        SendAndReceive = 3
    }

    public class Message
    {
        public Stream BodyStream { get; set; } = new MemoryStream();
    }

    public class MessageQueue : IDisposable
    {
        private static readonly ConcurrentDictionary<string, BlockingCollection<Message>> Queues = new ConcurrentDictionary<string, BlockingCollection<Message>>();
        private readonly BlockingCollection<Message> queue;

        /// <summary>
        /// Unlike MSMQ, this stub ignores the access mode and keeps queues only in this process's
        /// memory. MSMQ enforces the mode and keeps its queues in its Windows service.
        /// </summary>
        public MessageQueue(string path, QueueAccessMode accessMode)
        {
            Path = path;
            queue = Queues.GetOrAdd(path, _ => new BlockingCollection<Message>());
        }

        public string Path { get; }

        public void Send(Message message)
        {
            message.BodyStream.Position = 0;
            queue.Add(message);
        }

        public Message Receive(TimeSpan timeout)
        {
            if (!queue.TryTake(out var message, timeout))
                throw new MessageQueueException("Timeout for the requested operation has expired.");
            return message;
        }

        public void Purge()
        {
            while (queue.TryTake(out _)) { }
        }

        public void Close() { }

        public void Dispose() { }
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message) : base(message) { }
    }
}
