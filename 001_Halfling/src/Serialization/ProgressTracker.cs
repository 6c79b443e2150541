/*
 * Tracks nested progress as a stack of ratios, and every method locks the stack. PushRatio opens a
 * sub-task, Increment advances the top one, and PopRatio closes it. GetProgress combines every
 * level into one fraction that never decreases. Once the last ratio is popped, progress becomes 1
 * and stays there.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization {
  public class ProgressTracker {

    public ProgressTracker() { }

    public void PushRatio(int denominator) { this.PushRatio(denominator, 1); }
    /// <summary>
    /// A child of weight w adds w-1 to its parent's denominator, so it fills w of the parent's
    /// steps. Pushing with no ratios on the stack changes nothing else.
    /// </summary>
    public void PushRatio(int denominator, int weight) { lock (ratios) {

      if (ratios.Count > 0) {
        ratios.Peek().Denominator += (weight - 1);
      }

      ratios.Push(new ProgressRatio(0, denominator, weight));
    }}

    public void PopRatio() { lock (ratios) { 
      
      // Stack.Pop throws InvalidOperationException when no ratio is open.
      ratios.Pop();

      if (ratios.Count == 0) {
        progress = 1;
      }
    }}

    public void Increment() { this.Increment(1); }
    public void Increment(int amount) { lock (ratios) { 
    
      // The check happens before adding, so only a ratio that is already full is refused. With no
      // ratios, Peek throws instead.
      if (ratios.Peek().Numerator >= ratios.Peek().Denominator) {
        throw new InvalidOperationException("Numerator incremented over denominator.");
      }

      ratios.Peek().Numerator += amount;
    }}

    public double GetProgress() { lock (ratios) {
      if (progress < 1) {
        double sum = 0;
        double relative = 1;

        // Copying into a new Stack reverses the order, so the loop walks from the outermost ratio
        // to the innermost. For example, push(4), two increments, push(2, weight 2) and one
        // increment give a root of 2/5, so the sum is 0.4 and relative becomes 0.2. The child adds
        // 0.2*1*2/2, giving 0.6.
        foreach (ProgressRatio ratio in new Stack<ProgressRatio>(ratios)) {
          sum += (relative * ((double)ratio.Numerator * ratio.Weight / ratio.Denominator));
          relative = relative / ratio.Denominator * ratio.Weight;
        }
        // Max keeps the reported value from falling when a push enlarges a parent's denominator.
        progress = Math.Max(progress, sum);
      }

      return progress;
    }}

    private double progress = 0;

    private Stack<ProgressRatio> ratios = new Stack<ProgressRatio>();

    private class ProgressRatio {
      public int Numerator;
      public int Denominator;
      public int Weight;

      public ProgressRatio(int numerator, int denominator, int weight) {
        this.Numerator = numerator;
        this.Denominator = denominator;
        this.Weight = weight;
      }
    }


  }
}
