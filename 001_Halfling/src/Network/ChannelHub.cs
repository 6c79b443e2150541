using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// Represents a collection of channels used for aggregation and forwarding of messages from multiple sources.
	/// </summary>
	public class ChannelHub : ChannelGroup
	{
		/// <summary>Initializes an instance of the ChannelHub class.</summary>
		public ChannelHub()
		{
			// New hubs relay messages by default.
			ForwardMessages = true;
		}

		/// <summary>Initializes an instance of the ChannelHub class.</summary>
		/// <param name="channels">The collection of channels to include in the hub.</param>
		public ChannelHub( IEnumerable<IChannel> channels )
			: base( channels )
		{
			ForwardMessages = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to forward messages to output channels.
		/// </summary>
		public bool ForwardMessages { get; set; }

		/// <summary>
		/// Invoked when output channel receives a message transmits it to all channels, excluding the channel that received the message.
		/// </summary>
		protected override void OnMessageReceived( object sender, MessageReceivedEventArgs e )
		{
			// Messages are relayed to every other channel before base processing, so forwarding
			// happens even if a handler later sets Enqueue to false.
			var sourceChannel = sender as IChannel;

			if( ForwardMessages )
			{
				foreach( var channel in this )
				{
					// The source is skipped by reference, so a message is not echoed back on the
					// channel it came from.
					if( channel != sourceChannel )
					{
						channel.SendMessage( e.Data );
					}
				}
			}
			
			// After relaying, the message is queued and raised like in any group.
			base.OnMessageReceived( sourceChannel, e );
		}
	}
}
