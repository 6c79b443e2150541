/*
 * Collects draw requests during a frame and plays them back in depth order. Each Add wraps its
 * arguments in a pooled RenderableSprite and appends it to the bucket for its DepthLevel.
 * RenderAndClear walks the buckets from the lowest depth value up, drawing each bucket's entries
 * in the order they were added and returning each wrapper to its pool. Buckets grow but never
 * shrink, and wrappers are reused across frames, so a steady frame adds no new buckets or wrappers
 * once capacity is reached.
 */
using System.Collections.Generic;
using Halfling.Application.Bases;
using Halfling.Graphics;

namespace TankyTank.Game {
	class SpriteRenderer {
		private App app;

		/// <summary>
		/// A bucket starts at 200 slots and is multiplied by 4 whenever it fills: 200, then 800,
		/// then 3200.
		/// </summary>
		const int initSpriteBucketSize = 200;
		const int spriteBucketSizeFactor = 4;
		/// <summary>
		/// Holds one bucket for every DepthLevel from MinValue to MaxValue inclusive, indexed by
		/// depth minus MinValue. A depth outside that range would index past the array.
		/// </summary>
		RenderableSprite[][] spriteDepthBuckets = new RenderableSprite[(int)DepthLevel.MaxValue - (int)DepthLevel.MinValue + 1][];
		/// <summary>
		/// Counts the filled slots in each bucket; the slots from this index onward are null.
		/// </summary>
		int[] curSpriteIndices = new int[(int)DepthLevel.MaxValue - (int)DepthLevel.MinValue + 1];

		public SpriteRenderer(App app) {
			this.app = app;

			for (int i = 0; i < spriteDepthBuckets.Length; i++) {
				spriteDepthBuckets[i] = new RenderableSprite[initSpriteBucketSize];
				curSpriteIndices[i] = 0;
			}
		}

		public void Add(Quad quad, ISprite sprite, DepthLevel depth) {
			addSprite(depth, QuadSprite.New(ref quad, sprite));
		}

		public void Add(Tri tri, ISprite sprite, DepthLevel depth) {
			addSprite(depth, TriSprite.New(ref tri, sprite));
		}

		/// <summary>
		/// The QuadArray is held by reference, so its contents are read when RenderAndClear draws
		/// it, not when Add is called.
		/// </summary>
		public void Add(QuadArray buf, int start, int count, ISprite sprite, DepthLevel depth) {
			addSprite(depth, QuadArraySprite.New(buf, start, count, sprite));
		}

		/// <summary>
		/// No sprite state is applied before the delegate runs, so the delegate sets whatever
		/// display state it needs.
		/// </summary>
		public void Add(RenderDelegate render, DepthLevel depth) {
			addSprite(depth, DelegateSprite.New(render));
		}

		/// <summary>
		/// Each slot is nulled as it is drawn, so a bucket never holds a wrapper that is already
		/// back in its pool.
		/// </summary>
		public void RenderAndClear() {
			for (int i = 0; i < spriteDepthBuckets.Length; i++) {
				for (int j = 0; j < curSpriteIndices[i]; j++) {
					spriteDepthBuckets[i][j].DrawAndRelease(app.Display);
					spriteDepthBuckets[i][j] = null;
				}
				curSpriteIndices[i] = 0;
			}
		}


		void addSprite(DepthLevel depth, RenderableSprite renderableSprite) {
			int i = (int)depth - (int)DepthLevel.MinValue;
			// The bucket grows on the first add past capacity: the 201st sprite at one depth
			// replaces the 200-slot array with an 800-slot copy.
			if (spriteDepthBuckets[i].Length <= curSpriteIndices[i]) {
				var newArr = spriteDepthBuckets[i];
				spriteDepthBuckets[i] = new RenderableSprite[newArr.Length * spriteBucketSizeFactor];
				newArr.CopyTo(spriteDepthBuckets[i], 0);
			}
			spriteDepthBuckets[i][curSpriteIndices[i]] = renderableSprite;
			curSpriteIndices[i]++;
		}

		
		/// <summary>
		/// A wrapper returns itself to its pool when drawn, so it must not be drawn twice or kept
		/// after RenderAndClear.
		/// </summary>
		abstract class  RenderableSprite {
			public abstract void DrawAndRelease(Display dis);
		}

		class QuadSprite : RenderableSprite {
			/// <summary>
			/// The pool is static, so every SpriteRenderer shares it.
			/// </summary>
			static readonly Queue<QuadSprite> pool = new Queue<QuadSprite>();

			public static QuadSprite New(ref Quad quad, ISprite sprite) {
				QuadSprite s;
				if (pool.Count == 0) {
					s = new QuadSprite();
				} else {
					s = pool.Dequeue();
				}

				s.quad = quad;
				s.sprite = sprite;
				return s;
			}

			Quad quad;
			ISprite sprite;
			private QuadSprite() {
			}

			public override void DrawAndRelease(Display dis) {
				dis.State.SetTo(sprite);
				dis.Draw(ref quad);

				// Only the reference field is cleared; the quad value is simply overwritten when
				// the wrapper is reused.
				this.sprite = null;
				pool.Enqueue(this);
			}
		}
		class TriSprite : RenderableSprite {
			static readonly Queue<TriSprite> pool = new Queue<TriSprite>();

			public static TriSprite New(ref Tri tri, ISprite sprite) {
				TriSprite s;
				if (pool.Count == 0) {
					s = new TriSprite();
				} else {
					s = pool.Dequeue();
				}

				s.tri = tri;
				s.sprite = sprite;
				return s;
			}

			Tri tri;
			ISprite sprite;
			private TriSprite() {
			}

			public override void DrawAndRelease(Display dis) {
				dis.State.SetTo(sprite);
				dis.Draw(ref tri);

				this.sprite = null;
				pool.Enqueue(this);
			}
		}
		class QuadArraySprite : RenderableSprite {
			static readonly Queue<QuadArraySprite> pool = new Queue<QuadArraySprite>();

			public static QuadArraySprite New(QuadArray buf, int start, int count, ISprite sprite) {
				QuadArraySprite s;
				if (pool.Count == 0) {
					s = new QuadArraySprite();
				} else {
					s = pool.Dequeue();
				}

				s.buf = buf;
				s.start = start;
				s.count = count;
				s.sprite = sprite;
				return s;
			}

			QuadArray buf;
			int start, count; 
			ISprite sprite;
			private QuadArraySprite() {
			}

			public override void DrawAndRelease(Display dis) {
				dis.State.SetTo(sprite);
				dis.Draw(buf, start, count);

				this.buf = null;
				this.sprite = null;
				pool.Enqueue(this);
			}
		}
		class DelegateSprite : RenderableSprite {
			static readonly Queue<DelegateSprite> pool = new Queue<DelegateSprite>();

			public static DelegateSprite New(RenderDelegate del) {
				DelegateSprite s;
				if (pool.Count == 0) {
					s = new DelegateSprite();
				} else {
					s = pool.Dequeue();
				}

				s.del= del;
				return s;
			}

			RenderDelegate del;
			private DelegateSprite() {
			}

			public override void DrawAndRelease(Display dis) {
				del(dis);

				this.del = null;
				pool.Enqueue(this);
			}
		}
	}
}
