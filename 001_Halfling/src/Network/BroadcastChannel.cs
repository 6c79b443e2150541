namespace Halfling.Network
{
    using System;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// A channel which can send broadcast messages, notifying to all listeners.
    /// </summary>
    /// <remarks>
    /// This object and all its properties are not thread safe.
    /// </remarks>
    public abstract class BroadcastChannel : Channel
    {
        /// <summary>
        /// Gets or sets the port to broadcast to and listen to on this channel.
        /// </summary>
        public abstract int Port
        {
            get;
            set;
        }

        /// <summary>
        /// Gets an incoming message along with its source.
        /// </summary>
        /// <returns>The received Message object.</returns>
        public abstract ReceivedBroadcastMessage ReceiveBroadcastMessage();

        /// <summary>
        /// Occurs when a message is received on the channel.
        /// </summary>
        public event EventHandler<BroadcastMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Gets the unique ID of this channel, so as to differentiate it from all other channels on the broadcaster.
        /// </summary>
        public int UniqueID
        {
            get;
            private set;
        }

        /// <inheritdoc />
        public override TransmitMode TransmitMode
        {
            get
            {
                return Network.TransmitMode.Untracked;  // note that this is not an accurate defn of untracked, this rather means it is not being tracked at this time.
            }
        }

        /// <inheritdoc />
        public override bool IsOpen
        {
            get
            {
                // The open state is held by the Broadcaster and keyed by UniqueID, not stored on
                // this object.
                return this.Broadcaster.IsChannelOpen(this.UniqueID);
            }
        }

        /// <summary>
        /// Gets the broadcaster this channel is operating for.
        /// </summary>
        public Broadcaster Broadcaster
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastChannel"/> class.
        /// </summary>
        /// <param name="id">The unique identity of this channel.</param>
        /// <param name="broadcaster">The broadcaster this channel will operate under.</param>
        protected BroadcastChannel(int id, Broadcaster broadcaster)
            : base(broadcaster.Messenger)
        {
            // broadcaster must be non-null, because the base constructor call reads
            // broadcaster.Messenger before this body runs.
            this.UniqueID = id;
            this.Broadcaster = broadcaster;
        }

        /// <inheritdoc />
        public override void Close()
        {
            // Closing goes through the Broadcaster, which tracks channels by UniqueID.
            this.Broadcaster.CloseChannel(this.UniqueID);
        }

        /// <inheritdoc />
        public override byte[] DequeueMessage()
        {
            // The source endpoint and ID are dropped, and only the payload is returned.
            return this.ReceiveBroadcastMessage().Data;
        }

        /// <summary>
        /// Invokes the MessageReceived event.
        /// </summary>
        /// <param name="message">The message read from the channel.</param>
        /// <param name="sourceID">The source of the message.</param>
        /// <param name="sourceEP">The source EndPoint of the message.</param>
        /// <param name="enqueue">
        /// True if this message should be enqueued for reading later.
        /// This parameter is modified as part of the result.
        /// </param>
        protected void InvokeMessageReceived(byte[] message, int sourceID, IPEndPoint sourceEP, ref bool enqueue)
        {
            // A message whose source ID matches this messenger's own ID is ignored before any
            // handler runs, and enqueue keeps the value passed in.
            if (sourceID == this.Messenger.UniqueID)
            {
                return;
            }

            // The three-argument overload runs first, and enqueue as it leaves that call is the
            // starting value that event handlers see.
            this.InvokeMessageReceived(message, sourceID, ref enqueue);

            // All handlers share one args object, so enqueue takes whatever args.Enqueue holds
            // after the last handler.
            if (this.MessageReceived != null)
            {
                BroadcastMessageReceivedEventArgs args = new BroadcastMessageReceivedEventArgs(message, sourceID, sourceEP, enqueue);
                this.MessageReceived(this, args);
                enqueue = args.Enqueue;
            }
        }
    }

    /// <summary>
    /// Represents a message received from a broadcast.
    /// </summary>
    public class ReceivedBroadcastMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivedBroadcastMessage"/> class.
        /// </summary>
        /// <param name="sourceEP">The source end point.</param>
        /// <param name="sourceID">The source identity.</param>
        /// <param name="data">The data of the message.</param>
        public ReceivedBroadcastMessage(IPEndPoint sourceEP, int sourceID, byte[] data)
        {
            this.SourceEP = sourceEP;
            this.SourceID = sourceID;
            this.Data = data;
        }

        /// <summary>
        /// Gets the source end point of the message.
        /// </summary>
        public IPEndPoint SourceEP
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source unique identity of the message.
        /// </summary>
        public int SourceID
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the data of the message.
        /// </summary>
        public byte[] Data
        {
            get;
            private set;
        }
    }
}
