using System;
using System.Collections.Generic;

namespace Halfling.Vcr
{
	/// <summary>
	/// Used to record scripting actions and undo/redo them
	/// </summary>
	public class Vcr : IEnumerable<VcrAction>
	{
		public event EventHandler<EventArgs> FirstActionPerformed;
		public event EventHandler<EventArgs> LastActionPerformed;

		/// <summary>
		/// Create a new recorder with MaxActions as its capacity. If there are more, the recorder will just
		/// remove the oldest ones
		/// </summary>
		public Vcr(int MaxActions)
			: this(MaxActions, true)
		{ }

		LinkedList<VcrAction> actions = new LinkedList<VcrAction>();

		private Vcr(int maxActions, bool createLinked)
		{
			MaxActions = maxActions;
			unsuppressor = new Unsuppressor(this);
			if (createLinked)
			{
				// The paired recorder gets the same capacity.
				LinkedVcr = new Vcr(maxActions,false);
				// Link back so each recorder can reach the other from inside an action.
				LinkedVcr.LinkedVcr = this;
			}
		}

		public void AddActionFirst(VcrAction action)
		{
			if(action == null) {
				return;
			}
			// While any SuppressRecording scope is open, additions are dropped rather than queued.
			if(suppressCount > 0) {
				return;
			}
			// add it to the beginning
			actions.AddFirst(action);

			// check its count
			while (actions.Count > MaxActions)
				actions.RemoveLast();
		}

		public void AddActionLast(VcrAction action)
		{
			if(action == null) {
				return;
			}
			if(suppressCount > 0) {
				return;
			}
			
			// add it to the end
			actions.AddLast(action);

			// check its count
			while (actions.Count > MaxActions)
				actions.RemoveFirst();
		}

		/// <summary>
		/// Returns the first action, or null if there are none
		/// </summary>
		public VcrAction PeekFirstAction()
		{
			if (actions.First != null)
				return actions.First.Value;
			else
				return null;
		}

		/// <summary>
		/// Returns the last action, or null if there are none
		/// </summary>
		public VcrAction PeekLastAction()
		{
			if (actions.Last != null)
				return actions.Last.Value;
			else
				return null;
		}

		/// <summary>
		/// Does the first action and removes it. If there are no actions, it just returns.
		/// </summary>
		/// <returns>
		/// Returns true if an action was performed, false otherwise
		/// </returns>
		public bool DoFirstAction()
		{
			if (actions.Count == 0)
				return false;

			var action = actions.First.Value;
			// Removed before running so an action that records into this recorder does not see or
			// replay itself.
			actions.RemoveFirst();
			// VcrAction is invoked with this recorder, letting it reach LinkedVcr to record the
			// opposite action.
			action(this);

			// raise the action done event
			if (FirstActionPerformed != null)
			{
				FirstActionPerformed(this, EventArgs.Empty);
			}

			return true;
		}

		/// <summary>
		/// Does the last action and removes it. If there are no actions, it just returns.
		/// </summary>
		/// <returns>
		/// Returns true if an action was performed, false otherwise
		/// </returns>
		public bool DoLastAction()
		{
			if (actions.Count == 0)
				return false;

			var action = actions.Last.Value;
			actions.RemoveLast();
			action(this);

			// raise the action done event
			if (LastActionPerformed != null)
			{
				LastActionPerformed(this, EventArgs.Empty);
			}

			return true;
		}

		public void Clear()
		{
			actions.Clear();
		}

		#region IEnumerable<VcrAction> Members

		public IEnumerator<VcrAction> GetEnumerator()
		{
			return actions.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		int suppressCount=0;
		class Unsuppressor:IDisposable
		{
			public Unsuppressor(Vcr vcr)
			{
				this.vcr = vcr;
			}

			Vcr vcr;
			#region IDisposable Members

			public void Dispose()
			{
				vcr.UnsuppressRecording();
			}

			#endregion
		}

		Unsuppressor unsuppressor;
		public IDisposable SuppressRecording()
		{
			suppressCount++;
			// The same handle is shared by all calls, so disposing it twice unsuppresses twice.
			return unsuppressor;
		}

		public void UnsuppressRecording()
		{
			suppressCount--;
		}

		/// <summary>
		/// Walks from last to first lazily; changing the list while iterating affects what is
		/// yielded.
		/// </summary>
		public IEnumerable<VcrAction> Reversed
		{
			get
			{
				if (actions.Count > 0)
				{
					LinkedListNode<VcrAction> node = actions.Last;
					while (node != null)
					{
						yield return node.Value;
						node = node.Previous;
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of recorded actions (so far).
		/// </summary>
		public int ActionCount
		{
			get
			{
				return actions.Count;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of actions whose data is stored in this
		/// VCR instance.
		/// </summary>
		public int MaxActions
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a linked VCR. Linked VCRs can be used to store and run opposite actions. For example
		/// if this is the undo VCR, you can set the linked VCR to the redo VCR. The linked VCR will be set so
		/// it's linked to this VCR.
		/// </summary>
		public Vcr LinkedVcr
		{
			get;
			set;
		}


	}
}
