/*
 * A UDP broadcast channel. Outgoing messages are handed to the owning UdpBroadcaster with the
 * channel's current Port and Priority. Incoming ones arrive through ProcessMessage, where
 * MessageReceived handlers decide whether each message is kept in a local queue for
 * ReceiveBroadcastMessage.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Network.Udp
{
    sealed class UdpBroadcastChannel : BroadcastChannel
    {
        readonly UdpBroadcaster _broadcaster;
        readonly Queue<ReceivedBroadcastMessage> _messages = new Queue<ReceivedBroadcastMessage>();

        internal UdpBroadcastChannel(int id, UdpBroadcaster broadcaster, int port, int priority)
            : base(id, broadcaster)
        {
            _broadcaster = broadcaster;
            Port = port;
            Priority = priority;
        }

        public override int QueuedMessageCount
        {
            get { return _messages.Count; }
        }

        public override int Port { get; set; }

        public override int Priority { get; set; }

        /// <summary>
        /// A null message is rejected before the open check, so it raises ArgumentNullException
        /// even on a closed channel.
        /// </summary>
        public override void SendMessage(byte[] message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (!IsOpen)
            {
                throw new InvalidOperationException("Cannot send messages from an unopened channel.");
            }
            // Port and Priority are read at send time, so changing them affects only later sends.
            _broadcaster.EnqueueBroadcastMessage(UniqueID, message, Port, Priority);
        }

        public override ReceivedBroadcastMessage ReceiveBroadcastMessage()
        {
            // Queue.Dequeue throws InvalidOperationException when the queue is empty, so callers
            // should check QueuedMessageCount first.
            var mes = _messages.Dequeue();
            InvokeMessageDequeued();
            return mes;
        }

        internal void ProcessMessage(ReceivedBroadcastMessage message)
        {
            bool enqueue = true;
            // Handlers may set enqueue to false to consume the message; it is then never queued or
            // counted.
            InvokeMessageReceived(message.Data, message.SourceID, message.SourceEP, ref enqueue);
            if (enqueue)
            {
                _messages.Enqueue(message);
            }
        }
    }
}
