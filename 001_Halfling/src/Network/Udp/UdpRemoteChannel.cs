/*
 * Gives one remote UDP client a numbered channel with a fixed transmit mode. SendMessage passes
 * each outgoing payload to the owning UdpRemoteClient method that matches that mode, and the
 * client frames it for sending. Incoming payloads come back through processMessage from the
 * client's Handle methods. A payload whose mode matches is offered to the received hook first, and
 * unless the hook clears the flag it is queued for DequeueMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network.Udp
{
    sealed class UdpRemoteChannel : RemoteChannel
    {
        /// <summary>
        /// Payloads accepted by processMessage, kept in arrival order until DequeueMessage removes
        /// them.
        /// </summary>
        private readonly Queue<byte[]> _messages = new Queue<byte[]>();

        private readonly UdpRemoteClient _remote;
        private readonly int _id;
        private readonly TransmitMode _mode;

        public override int QueuedMessageCount
        {
            get { return _messages.Count; }
        }

        public override TransmitMode TransmitMode
        {
            get { return _mode; }
        }

        public override int Priority { get; set; }

        internal UdpRemoteChannel(int id, UdpRemoteClient remote, TransmitMode mode, int priority)
            : base(id, remote)
        {
            _remote = remote;
            _id = id;
            _mode = mode;
            Priority = priority;
        }

        /// <summary>
        /// Checks for null, then checks IsOpen, before dispatching. Each mode maps to exactly one
        /// client method, and any other enum value throws NotSupportedException instead of sending.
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
            switch (_mode)
            {
                case TransmitMode.Untracked:
                    _remote.EnqueueUntrackedMessage(_id, message, Priority);
                    break;

                case TransmitMode.Tracked:
                    _remote.EnqueueTrackedMessage(_id, message, Priority);
                    break;

                case TransmitMode.Latest:
                    _remote.EnqueueLatestMessage(_id, message, Priority);
                    break;

                case TransmitMode.Garaunteed:
                    _remote.EnqueueGaraunteedMessage(_id, message, Priority);
                    break;

                case TransmitMode.Ordered:
                    _remote.EnqueueOrderedMessage(_id, message, Priority);
                    break;

                default:
                    throw new NotSupportedException("Unknown transmit mode: " + _mode);
            }
        }

        /// <summary>
        /// Throws when the queue is empty instead of returning null, so callers check
        /// QueuedMessageCount first. The dequeued event is raised only after the payload has been
        /// removed.
        /// </summary>
        public override byte[] DequeueMessage()
        {
            if (_messages.Count == 0)
            {
                throw new InvalidOperationException("There are no queued messages to receive.");
            }
            byte[] data = _messages.Dequeue();
            InvokeMessageDequeued();
            return data;
        }

        /// <summary>
        /// Drops a payload without notice when its mode differs from the channel's own. For
        /// example, an Ordered payload sent to an Untracked channel never reaches the hook or the
        /// queue.
        /// </summary>
        internal void processMessage(byte[] message, TransmitMode mode)
        {
            if (mode == _mode)
            {
                // The flag starts true, so a payload is queued by default. A handler that sets it
                // to false through the ref keeps the payload out of the queue.
                bool block = true;
                InvokeMessageReceived(message, ref block);
                if (block)
                {
                    _messages.Enqueue(message);
                }
            }
        }
    }
}
