namespace Halfling.Graphics
{
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Serialization;
	using Halfling.Timing;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	
	/// <summary>
	/// Represents and animated sprite. This class is an enumerable collection of
	/// the sprite objects that represent the frames of the animation.
	/// </summary>
	[AutoSerializable]
	[DeserializeOnce]
	public class AnimatedSprite : IEnumerable<Sprite>
	{
		private Sprite[] p_frames;
		
		/// <summary>
		/// A null frames array is rejected; an empty array is accepted but makes GetFrame divide by
		/// zero length.
		/// </summary>
		public AnimatedSprite( Sprite[] frames, Time interval )
		{
			if( frames == null )
			{
				throw new ArgumentNullException( "frames" );
			}
			
			this.Frames   = frames;
			this.Interval = interval;
		}
		
		/// <summary>
		/// An array of sprites representing the frames of this animation.
		/// </summary>
		[Serial]
		public Sprite[] Frames
		{
			get { return this.p_frames; }
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				this.p_frames = value;
			}
		}
		
		/// <summary>
		/// The interval between frames.
		/// </summary>
		[Serial]
		public Time Interval
		{
			get; set;
		}
		
		/// <summary>
		/// How long the animation lasts. This is equal to the number of Frames
		/// times Interval seconds.
		/// </summary>
		public Time TimeLength
		{
			// With 4 frames at an interval of 0.25 seconds, the length is 1 second.
			get { return this.Frames.Length * this.Interval; }
			// Setting the length spreads it evenly over the frames; 2 seconds over 4 frames gives
			// an interval of 0.5 seconds.
			set { this.Interval = value / this.Frames.Length; }
		}

		#region IEnumerable<Sprite> Members

		public IEnumerator<Sprite> GetEnumerator()
		{
			return ( (IEnumerable<Sprite>)this.Frames ).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
		
		/// <summary>
		/// Returns the frame index for the given time.
		/// </summary>
		public int GetFrame( Time time )
		{
			//this prevents dividing by zero
			if( this.Interval == Time.Zero )
				return 0;
			
			// The frame index wraps, so the animation loops; with an interval of 0.25 and 4
			// frames, time 1.3 gives 5 % 4 = 1.
			return (int)( time / this.Interval ) % this.Frames.Length;
		}
		
		/// <summary>
		/// Gets the sprite to use for the given time.
		/// </summary>
		public Sprite GetSprite( Time time )
		{
			return this.Frames[this.GetFrame( time )];
		}
	}
}
