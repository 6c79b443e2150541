/*
 * Drives OpenGL fixed-function rendering through the Tao bindings for a Display, on top of a
 * GLWindow that owns the context. The constructor applies the window settings, falling back to
 * safe values if they fail. It then makes a white texture, records display lists for every
 * texture, color and blend combination, and pushes the whole render state into GL. Display
 * settings changed through the properties are only staged, and the next BeginFrame commits them
 * and resets the window. When the window raises ContextReset, the display lists are rebuilt, every
 * weakly tracked texture and buffer is reloaded, and the state is replayed. Calls must alternate
 * BeginFrame and EndFrame, and work queued from other threads runs at those two points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tao.Sdl;
using System.Drawing;
using BmpImage = System.Drawing.Bitmap;
using BmpColor = System.Drawing.Color;
using System.Drawing.Imaging;
using Tao.OpenGl;
using Matrix = Halfling.Geometry.Dim3.Matrix;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Weak;
using Halfling.Windows;

namespace Halfling.Graphics
{
    /// <summary>
    /// Only one instance may exist at a time: the static flag is set in the constructor and cleared
    /// only by Dispose, so a second construction before the first is disposed throws.
    /// </summary>
    public sealed class GLDisplay : Display
    {
        private static bool _created = false;
        /// <summary>
        /// The window holds the GL context and the display settings; the Set calls on it below are
        /// always followed by ResetContext.
        /// </summary>
        private readonly GLWindow _window;
        internal GLWindow Window { get { return _window; } }
        /// <summary>
        /// The same wrapper object that is added to ContextReset is kept here, so Dispose can
        /// convert and remove that exact instance.
        /// </summary>
        private readonly WeakEventHandler<EventArgs> _windowContextResetHandler;
        /// <summary>
        /// Records each fixed-function setting as a GLDisplayList so the Set methods can replay it
        /// with Run. A display list belongs to the GL context, so OnSdlReset builds a new set after
        /// every context reset instead of reusing this one. Texture units 0 and 1 together compute
        /// the texture function, and unit 1's result is what unit 2 sees as its previous input.
        /// Unit 2 then combines that result with the interpolated vertex color.
        /// </summary>
        private class DisplayLists
        {
            /// <summary>
            /// The texture functions set only the RGB combiner of units 0 and 1. Unit 0 either
            /// takes its own texture or passes its input through, and unit 1 combines that with its
            /// own texture. The alpha combiner is chosen separately by the fields below.
            /// </summary>
            public readonly GLDisplayList SetTextureFunction_Texture;
            public readonly GLDisplayList SetTextureFunction_Texture2;
            public readonly GLDisplayList SetTextureFunction_BlendByFactor;
            public readonly GLDisplayList SetTextureFunction_Add;
            public readonly GLDisplayList SetTextureFunction_SubtractTexture2FromTexture;
            public readonly GLDisplayList SetTextureFunction_SubtractTextureFromTexture2;
            public readonly GLDisplayList SetTextureFunction_Multiply;
            /// <summary>
            /// These are the same seven functions applied to the alpha combiner, so a draw can mix
            /// one function for RGB with another for alpha.
            /// </summary>
            public readonly GLDisplayList SetTextureAlphaFunction_Texture;
            public readonly GLDisplayList SetTextureAlphaFunction_Texture2;
            public readonly GLDisplayList SetTextureAlphaFunction_BlendByFactor;
            public readonly GLDisplayList SetTextureAlphaFunction_Add;
            public readonly GLDisplayList SetTextureAlphaFunction_SubtractTexture2FromTexture;
            public readonly GLDisplayList SetTextureAlphaFunction_SubtractTextureFromTexture2;
            public readonly GLDisplayList SetTextureAlphaFunction_Multiply;
            /// <summary>
            /// The color functions configure only unit 2. Its previous input is the texture
            /// function result from unit 1, and its primary color is the vertex color interpolated
            /// across the primitive.
            /// </summary>
            public readonly GLDisplayList SetColorFunction_TextureFunction;
            public readonly GLDisplayList SetColorFunction_InterpolatedColor;
            public readonly GLDisplayList SetColorFunction_Add;
            public readonly GLDisplayList SetColorFunction_SubtractFromTextureFunction;
            public readonly GLDisplayList SetColorFunction_SubtractFromInterpolatedColor;
            public readonly GLDisplayList SetColorFunction_Multiply;
            public readonly GLDisplayList SetColorAlphaFunction_TextureFunction;
            public readonly GLDisplayList SetColorAlphaFunction_InterpolatedColor;
            public readonly GLDisplayList SetColorAlphaFunction_Add;
            public readonly GLDisplayList SetColorAlphaFunction_SubtractFromTextureFunction;
            public readonly GLDisplayList SetColorAlphaFunction_SubtractFromInterpolatedColor;
            public readonly GLDisplayList SetColorAlphaFunction_Multiply;
            /// <summary>
            /// glTexParameteri changes the texture object bound to the active unit at the moment
            /// the list runs, not a unit-wide setting. Both filters use no mipmaps, so a texture
            /// with a single level is complete under either mode.
            /// </summary>
            public readonly GLDisplayList SetTextureMode_Point;
            public readonly GLDisplayList SetTextureMode_Filtered;
            /// <summary>
            /// The blend modes set how the fragment (source) combines with the pixel already in the
            /// target (destination). GL_BLEND is enabled once in InitSettings and stays on, and
            /// ReplaceNoBlend simply uses factors that ignore the destination.
            /// </summary>
            public readonly GLDisplayList SetTargetBlendMode_BlendAlpha;
            public readonly GLDisplayList SetTargetBlendMode_ReplaceNoBlend;
            public readonly GLDisplayList SetTargetBlendMode_Add;
            public readonly GLDisplayList SetTargetBlendMode_SubtractSourceFromDest;
            public readonly GLDisplayList SetTargetBlendMode_SubtractDestFromSource;
            public readonly GLDisplayList SetTargetBlendMode_Multiply;
            public readonly GLDisplayList SetTargetBlendMode_Minimum;
            public readonly GLDisplayList SetTargetBlendMode_Maximum;
            public DisplayLists()
            {
                // The result is texture 0's color. Unit 0 outputs its own texture, and unit 1
                // passes that through unchanged.
                SetTextureFunction_Texture = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                    }
                );
                // The result is texture 1's color. For unit 0, GL_PREVIOUS is the primary color,
                // which unit 1 then discards in favor of its own texture.
                SetTextureFunction_Texture2 = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                    }
                );
                // Interpolate computes arg0 × arg2 + arg1 × (1 − arg2), so the result is tex1 × c
                // + tex0 × (1 − c), where c is unit 1's environment color set by SetBlendFactor.
                // For example, a factor of 0.25 gives 25% of texture 1 and 75% of texture 0.
                SetTextureFunction_BlendByFactor = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_INTERPOLATE);	// operation: interpolate
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PREVIOUS);	// arg2 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE2_RGB, Gl.GL_CONSTANT);	// factor is environment
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_OPERAND2_RGB, Gl.GL_SRC_COLOR);	// factor uses its color
                    }
                );
                // The result is tex0 + tex1 per channel, clamped to 1 by the combiner. For
                // example, 0.6 + 0.7 gives 1.0.
                SetTextureFunction_Add = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_ADD);	// operation: add
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                // The result is tex0 − tex1, with negative results clamped to 0. For example, 0.3
                // − 0.5 gives 0.
                SetTextureFunction_SubtractTexture2FromTexture = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                // The operands are swapped from the previous function, so the result is tex1 −
                // tex0, clamped at 0.
                SetTextureFunction_SubtractTextureFromTexture2 = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PREVIOUS);	// arg2 is previous
                    }
                );
                // Modulate multiplies the two textures channel by channel. For example, 0.5 × 0.5
                // gives 0.25, so this mode can only darken.
                SetTextureFunction_Multiply = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_MODULATE);	// operation: multiply
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                SetTextureAlphaFunction_Texture = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                    }
                );
                SetTextureAlphaFunction_Texture2 = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                    }
                );
                // The constant alpha operand is left at its GL default of source alpha. The alpha
                // of the blend factor color is therefore the weight here, independent of the RGB
                // weight used for color.
                SetTextureAlphaFunction_BlendByFactor = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_INTERPOLATE);	// operation: interpolate
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PREVIOUS);	// arg2 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE2_ALPHA, Gl.GL_CONSTANT);	// factor is environment
                    }
                );
                SetTextureAlphaFunction_Add = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_ADD);	// operation: add
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                SetTextureAlphaFunction_SubtractTexture2FromTexture = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                SetTextureAlphaFunction_SubtractTextureFromTexture2 = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PREVIOUS);	// arg2 is previous
                    }
                );
                SetTextureAlphaFunction_Multiply = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE0);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_TEXTURE);	// arg1 is texture1
                        Gl.glActiveTexture(Gl.GL_TEXTURE1);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_MODULATE);	// operation: multiply
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_TEXTURE);	// arg2 is texture1
                    }
                );
                // Unit 2 passes the texture function through unchanged, so the vertex color has no
                // effect on the result.
                SetColorFunction_TextureFunction = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                    }
                );
                // Unit 2 ignores the textures and outputs only the interpolated vertex color.
                SetColorFunction_InterpolatedColor = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PRIMARY_COLOR);	// arg1 is primary color
                    }
                );
                // The result is texture result + vertex color, clamped to 1.
                SetColorFunction_Add = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_ADD);	// operation: add
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                // The result is texture result − vertex color, clamped at 0.
                SetColorFunction_SubtractFromTextureFunction = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                // The operands are reversed from the previous function, giving vertex color −
                // texture result, clamped at 0.
                SetColorFunction_SubtractFromInterpolatedColor = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PRIMARY_COLOR);	// arg1 is primary color
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PREVIOUS);	// arg2 is previous
                    }
                );
                // Modulate tints the texture result by the vertex color. With the white texture
                // bound and a white vertex color, the output is 1 × 1 = 1.
                SetColorFunction_Multiply = new GLDisplayList(
                    delegate
                    {
                        // rgb:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_RGB, Gl.GL_MODULATE);	// operation: multiply
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_RGB, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_RGB, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                // The alpha counterparts configure unit 2's alpha combiner with the same six
                // choices, independent of the RGB choice.
                SetColorAlphaFunction_TextureFunction = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                    }
                );
                SetColorAlphaFunction_InterpolatedColor = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_REPLACE);	// replacing output (overwriting)
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PRIMARY_COLOR);	// arg1 is primary color
                    }
                );
                SetColorAlphaFunction_Add = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_ADD);	// operation: add
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                SetColorAlphaFunction_SubtractFromTextureFunction = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                SetColorAlphaFunction_SubtractFromInterpolatedColor = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_SUBTRACT);	// operation: subtract
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PRIMARY_COLOR);	// arg1 is primary color
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PREVIOUS);	// arg2 is previous
                    }
                );
                SetColorAlphaFunction_Multiply = new GLDisplayList(
                    delegate
                    {
                        // a:
                        Gl.glActiveTexture(Gl.GL_TEXTURE2);
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_COMBINE_ALPHA, Gl.GL_MODULATE);	// operation: multiply
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE0_ALPHA, Gl.GL_PREVIOUS);	// arg1 is previous
                        Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_SOURCE1_ALPHA, Gl.GL_PRIMARY_COLOR);	// arg2 is primary color
                    }
                );
                // Nearest filtering picks the single closest texel for both minification and
                // magnification.
                SetTextureMode_Point = new GLDisplayList(
                    delegate
                    {
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
                    }
                );
                // Linear filtering averages the nearest texels for both minification and
                // magnification.
                SetTextureMode_Filtered = new GLDisplayList(
                    delegate
                    {
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                    }
                );
                // The result is src × srcAlpha + dst × (1 − srcAlpha). For example, with alpha
                // 0.25, a white source over a black pixel gives 0.25.
                SetTargetBlendMode_BlendAlpha = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                        Gl.glBlendEquation(Gl.GL_FUNC_ADD);
                    }
                );
                // The result is src × 1 + dst × 0, so the fragment overwrites the pixel.
                SetTargetBlendMode_ReplaceNoBlend = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ZERO);
                        Gl.glBlendEquation(Gl.GL_FUNC_ADD);
                    }
                );
                // The result is src + dst, clamped to 1.
                SetTargetBlendMode_Add = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
                        Gl.glBlendEquation(Gl.GL_FUNC_ADD);
                    }
                );
                // Reverse subtract computes dst − src, clamped at 0. For example, a destination of
                // 0.8 with a source of 0.3 gives 0.5.
                SetTargetBlendMode_SubtractSourceFromDest = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
                        Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);
                    }
                );
                // Subtract computes src − dst, clamped at 0.
                SetTargetBlendMode_SubtractDestFromSource = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
                        Gl.glBlendEquation(Gl.GL_FUNC_SUBTRACT);
                    }
                );
                // The source factor is the destination color and the destination factor is zero,
                // so the result is src × dst. For example, 0.5 × 0.5 gives 0.25.
                SetTargetBlendMode_Multiply = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_DST_COLOR, Gl.GL_ZERO);
                        Gl.glBlendEquation(Gl.GL_FUNC_ADD);
                    }
                );
                // GL ignores the blend factors for the MIN and MAX equations, which compare source
                // and destination directly per channel. The glBlendFunc call here only leaves the
                // factors in a known state.
                SetTargetBlendMode_Minimum = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
                        Gl.glBlendEquation(Gl.GL_MIN);
                    }
                );
                SetTargetBlendMode_Maximum = new GLDisplayList(
                    delegate
                    {
                        Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
                        Gl.glBlendEquation(Gl.GL_MAX);
                    }
                );
            }
        }
        /// <summary>
        /// Every texture and buffer this display creates is listed here so it can be reloaded after
        /// a context reset. The references are weak, so the lists do not keep the objects alive,
        /// and dead entries are pruned during reload. Each access locks the list itself.
        /// </summary>
        private readonly List<WeakReference<GLTexture>> _textures = new List<WeakReference<GLTexture>>();
        private readonly List<WeakReference<GlQuadArray>> _quadBuffers = new List<WeakReference<GlQuadArray>>();
        private readonly List<WeakReference<GlTriArray>> _triBuffers = new List<WeakReference<GlTriArray>>();
        /// <summary>
        /// This field is replaced by OnSdlReset, because lists recorded in a destroyed context can
        /// no longer be run.
        /// </summary>
        private DisplayLists _displayLists;
        /// <summary>
        /// The queue holds work that needs the GL context but was requested from another thread. It
        /// is drained under its own lock by ProcessDelayedLoaders at both BeginFrame and EndFrame.
        /// </summary>
        private readonly Queue<DelayedAction> _delayedActions = new Queue<DelayedAction>();
        /// <summary>
        /// The flag is true only between BeginFrame and EndFrame. The Clear methods require it,
        /// BeginFrame refuses to start while it is set, and SaveScreenShot uses it to choose which
        /// buffer to read.
        /// </summary>
        private bool _canRender = false;
        /// <summary>
        /// Each setting has an applied value and a pending _new value. The public properties read
        /// and write only the pending value, and NeedsReset compares the two pairs at BeginFrame.
        /// </summary>
        private bool _windowed;
        private bool _newWindowed;
        private DisplayMode _fullscreenMode;
        private DisplayMode _newFullscreenMode;
        private bool _verticalSync;
        private bool _newVerticalSync;
        private AntialiasMode _antialiasMode;
        private AntialiasMode _newAntialiasMode;
        /// <summary>
        /// The projection is rebuilt in InitSettings from ScreenSize after every reset, so it
        /// follows the current screen size.
        /// </summary>
        private Matrix _defaultOrthogonalProjection;
        /// <summary>
        /// The counter accumulates during a frame. BeginFrame moves it into _lastTriangleCount and
        /// clears it, so the reported count always covers the last completed frame. Lines count as
        /// one each and quads as two.
        /// </summary>
        private int _triangleCount;
        private int _lastTriangleCount;
        private GLMatrix _curProjectionTransform;
        /// <summary>
        /// The 1×1 opaque white texture is bound wherever no texture is set, so the combiners read
        /// 1.0 from that unit. For example, the Multiply color function then yields exactly the
        /// vertex color. It also gives unit 2 a complete texture, which its combiner stage needs in
        /// order to run.
        /// </summary>
        private readonly GLTexture _whiteTex;
        private bool _disposed;

        /// <summary>
        /// The constructor tries the requested settings first. If any step throws, including an
        /// unavailable fullscreen mode, it retries with fullscreen in the first listed mode, with
        /// no vertical sync and no antialiasing. The retry is not guarded, so a second failure
        /// leaves the constructor. First throws if the window lists no fullscreen modes.
        /// </summary>
        public GLDisplay(GLWindow window, bool windowed, DisplayMode fullscreenMode, bool verticalSync, AntialiasMode antialiasMode)
        {
            if (_created)
                throw new InvalidOperationException("Only one GLDisplay may be created at a time.");
            // The flag is set before any other work, so the static check sees this instance
            // immediately.
            _created = true;
            _window = window;
            try
            {
                _windowed = windowed;
                _newWindowed = windowed;
                _fullscreenMode = fullscreenMode;
                _newFullscreenMode = fullscreenMode;
                _verticalSync = verticalSync;
                _newVerticalSync = verticalSync;
                _antialiasMode = antialiasMode;
                _newAntialiasMode = antialiasMode;
                // All four settings are handed to the window before TestCompatibility and
                // ResetContext, so the context is built with the whole set.
                _window.SetWindowed(_windowed);
                _window.SetFullscreenMode(_fullscreenMode);
                _window.SetVSync(_verticalSync);
                _window.SetAA(_antialiasMode);
                // In fullscreen this throws ArgumentException when the requested mode is not
                // listed, sending control to the fallback before ResetContext runs.
                TestCompatibility();
                _window.ResetContext();
            }
            catch
            {
                // The fallback writes both the applied and pending fields, so NeedsReset reports
                // no change at the first BeginFrame.
                _windowed = false;
                _newWindowed = _windowed;
                _fullscreenMode = _window.AvailableFullscreenModes.First();
                _newFullscreenMode = _fullscreenMode;
                _verticalSync = false;
                _newVerticalSync = false;
                _antialiasMode = AntialiasMode.None;
                _newAntialiasMode = AntialiasMode.None;
                _window.SetWindowed(_windowed);
                _window.SetFullscreenMode(_fullscreenMode);
                _window.SetVSync(_verticalSync);
                _window.SetAA(_antialiasMode);
                TestCompatibility();
                _window.ResetContext();
            }
            // The white texture needs a live context, so it is made after ResetContext. It is
            // registered directly because it does not go through CreateTexture, and being in the
            // list means it is reloaded after each reset.
            _whiteTex = new GLTexture(this, new Size(1, 1));
            _textures.Add(new WeakReference<GLTexture>(_whiteTex));
            _whiteTex[0, 0] = new IntColor(255, 255, 255, 255);
            // InitSettings runs display lists and binds the white texture, so both must exist
            // before it is called.
            _displayLists = new DisplayLists();
            InitSettings();
            // The handler is subscribed last, so a context reset cannot reach OnSdlReset before
            // the display lists and white texture exist.
            _window.ContextReset += (EventHandler<EventArgs>)(_windowContextResetHandler =
                new WeakEventHandler<EventArgs>(OnSdlReset));
        }

        /// <summary>
        /// The handler is unsubscribed and the white texture disposed only for an explicit Dispose.
        /// The static flag, the disposed mark and the render flag are cleared on either path, which
        /// allows a new GLDisplay to be created. A repeated call skips the body but still reaches
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _window.ContextReset -= (EventHandler<EventArgs>)_windowContextResetHandler;
                    _whiteTex.Dispose();
                }
                _created = false;
                _disposed = true;
                _canRender = false;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The getter returns the requested value, not the one in effect, and the setter only
        /// stages it. The change takes effect at the next BeginFrame, and if the window cannot
        /// apply it, Reset may overwrite it with the windowed fallback. AntialiasMode,
        /// FullscreenMode and VerticalSync below work the same way.
        /// </summary>
        public override bool Windowed
        {
            get
            {
                return _newWindowed;
            }
            set
            {
                _newWindowed = value;
            }
        }

        public override AntialiasMode AntialiasMode
        {
            get
            {
                return _newAntialiasMode;
            }
            set
            {
                _newAntialiasMode = value;
            }
        }

        public override DisplayMode FullscreenMode
        {
            get
            {
                return _newFullscreenMode;
            }
            set
            {
                _newFullscreenMode = value;
            }
        }

        public override bool VerticalSync
        {
            get
            {
                return _newVerticalSync;
            }
            set
            {
                _newVerticalSync = value;
            }
        }

        /// <summary>
        /// The branch uses the applied _windowed, not the pending one. In a window, the size is
        /// read from and written to the window at once. In fullscreen, the size comes from the
        /// pending mode, so after setting 1024×768 on an 800×600 screen the getter already returns
        /// 1024×768. The new size is applied only when the next BeginFrame finds a change and
        /// resets.
        /// </summary>
        public override Size ScreenSize
        {
            get
            {
                if (_windowed)
                    return _window.Size;
                return new Size(_newFullscreenMode.Width, _newFullscreenMode.Height);
            }
            set
            {
                if (_windowed)
                    _window.Size = value;
                else
                {
                    _newFullscreenMode.Width = value.Width;
                    _newFullscreenMode.Height = value.Height;
                }
            }
        }


        public override Size AdapterSize
        {
            get { return _window.AdapterSize; }
        }

        /// <summary>
        /// The mode is the one the window reports, which can differ from the pending FullscreenMode
        /// until the next reset.
        /// </summary>
        public override DisplayMode CurrentMode
        {
            get { return _window.CurrentMode; }
        }

        public override int Adapter { get { return 0; } }

        /// <summary>
        /// This is the count from the last completed frame, not the frame in progress.
        /// </summary>
        public override int TriangleCount { get { return _lastTriangleCount; } }

        public override bool CanRender { get { return _canRender; } }

        public override Matrix DefaultOrthogonalProjection { get { return _defaultOrthogonalProjection; } }

        public override int MaxLights { get { return 0; } }

        public override IEnumerable<DisplayMode> AvailableFullscreenModes { get { return _window.AvailableFullscreenModes; } }

        /// <summary>
        /// Immediate mode is used here, so each attribute must be set before its glVertex call,
        /// which emits the vertex with the current attributes. A line adds one to the triangle
        /// count.
        /// </summary>
        public override void Draw(ref Seg seg)
        {
            Gl.glBegin(Gl.GL_LINES);
            GlVert(ref seg.V1);
            GlVert(ref seg.V2);
            Gl.glEnd();
            _triangleCount++;
        }

        /// <summary>
        /// The triangle is converted to its GL layout on the stack, and the client arrays are
        /// pointed straight at that memory. The pointer arithmetic assumes each GLVert holds
        /// position, normal, a four-byte color, then two texture coordinate pairs. Unbinding
        /// GL_ARRAY_BUFFER makes GL treat the pointers as client addresses rather than offsets into
        /// a buffer left bound by a previous array draw. glDrawArrays reads the vertices before
        /// returning, so the stack copy only needs to live for this call.
        /// </summary>
        public unsafe override void Draw(ref Tri tri)
        {
            GLTri t = (GLTri)tri;
            byte* va = (byte*)&t;
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);
            Gl.glVertexPointer(3, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)va);
            Gl.glNormalPointer(Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + sizeof(Vec3)));
            Gl.glColorPointer(4, Gl.GL_UNSIGNED_BYTE, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3)));
            // glClientActiveTexture selects which unit the next glTexCoordPointer configures: unit
            // 0 gets Tex and unit 1 gets Tex2.
            Gl.glClientActiveTexture(Gl.GL_TEXTURE0);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3) + sizeof(GLColor)));
            Gl.glClientActiveTexture(Gl.GL_TEXTURE1);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3) + sizeof(GLColor) + sizeof(Vec2)));
            Gl.glDrawArrays(Gl.GL_TRIANGLES, 0, 3);
            _triangleCount++;
        }

        /// <summary>
        /// This is the same layout as the triangle case but with four vertices drawn as one
        /// GL_QUADS primitive, which adds two to the triangle count.
        /// </summary>
        public unsafe override void Draw(ref Quad quad)
        {
            GLQuad q = (GLQuad)quad;
            byte* va = (byte*)&q;
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);
            Gl.glVertexPointer(3, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)va);
            Gl.glNormalPointer(Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + sizeof(Vec3)));
            Gl.glColorPointer(4, Gl.GL_UNSIGNED_BYTE, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3)));
            Gl.glClientActiveTexture(Gl.GL_TEXTURE0);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3) + sizeof(GLColor)));
            Gl.glClientActiveTexture(Gl.GL_TEXTURE1);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(va + 2 * sizeof(Vec3) + sizeof(GLColor) + sizeof(Vec2)));
            Gl.glDrawArrays(Gl.GL_QUADS, 0, 4);
            _triangleCount += 2;
        }

        /// <summary>
        /// Start and count are given in triangles and converted to vertices. For example, start 2
        /// and count 5 draw vertices 6 through 20. A zero count returns before binding, and the
        /// cast throws if the array was not made by a GLDisplay.
        /// </summary>
        public override void Draw(TriArray tris, int start, int count)
        {
            if (tris == null)
                throw new ArgumentNullException("tris");
            if (count == 0)
                return;
            ((GlTriArray)tris).Bind();
            Gl.glDrawArrays(Gl.GL_TRIANGLES, start * 3, count * 3);
            _triangleCount += count;
        }

        /// <summary>
        /// Start and count are given in quads, at four vertices each. For example, start 3 and
        /// count 2 draw 8 vertices from vertex 12 and add 4 to the triangle count.
        /// </summary>
        public override void Draw(QuadArray quads, int start, int count)
        {
            if (quads == null)
                throw new ArgumentNullException("quads");
            if (count == 0)
                return;
            ((GlQuadArray)quads).Bind();
            Gl.glDrawArrays(Gl.GL_QUADS, start * 4, count * 4);
            _triangleCount += count * 2;
        }

        /// <summary>
        /// Creation and registration happen under the list lock, so ReloadTextures never sees the
        /// list change mid-iteration.
        /// </summary>
        public override Texture CreateTexture(Size size)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            lock (_textures)
            {
                GLTexture tex = new GLTexture(this, size);
                _textures.Add(new WeakReference<GLTexture>(tex));
                return tex;
            }
        }

        /// <summary>
        /// A null or empty filename returns null instead of throwing, and nothing is registered.
        /// Otherwise the texture is built from the file with the given color key and registered for
        /// reload.
        /// </summary>
        public override Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            GLTexture tex;
            if (!string.IsNullOrEmpty(filename))
            {
                lock (_textures)
                {
                    tex = new GLTexture(this, new AbsolutePath(filename), colorKey, processAlpha);
                    _textures.Add(new WeakReference<GLTexture>(tex));
                }
            }
            else
                return null;
            return tex;
        }

        /// <summary>
        /// A null bitmap returns null without registering anything. The color key is converted to
        /// GLColor before the texture is built.
        /// </summary>
        public override Texture CreateTexture(Bitmap bmp, IntColor colorKey, bool processAlpha)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            GLTexture tex;
            if (bmp != null)
            {
                lock (_textures)
                {
                    tex = new GLTexture(this, bmp, (GLColor)colorKey, processAlpha);
                    _textures.Add(new WeakReference<GLTexture>(tex));
                }
            }
            else
                return null;
            return tex;
        }

        public override RenderTarget CreateRenderTarget(Size size)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Buffers are registered weakly, like textures, so ReloadTriBuffers can restore them after
        /// a context reset.
        /// </summary>
        public override TriArray CreateTriBuffer(int size)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            lock (_triBuffers)
            {
                GlTriArray buf = new GlTriArray(size, this);
                _triBuffers.Add(new WeakReference<GlTriArray>(buf));
                return buf;
            }
        }

        public override QuadArray CreateQuadBuffer(int size)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            lock (_quadBuffers)
            {
                GlQuadArray buf = new GlQuadArray(size, this);
                _quadBuffers.Add(new WeakReference<GlQuadArray>(buf));
                return buf;
            }
        }

        /// <summary>
        /// The order matters: FrameBeginning handlers run first, then queued context work, then any
        /// pending display change, and only then is rendering allowed and FrameBegun raised. A
        /// second call before EndFrame throws.
        /// </summary>
        public override void BeginFrame()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            if (_canRender)
                throw new InvalidOperationException("The current frame has already begun.");

            InvokeFrameBeginning();

            ProcessDelayedLoaders();

            if (NeedsReset())
            {
                // The pending values are committed before Reset because Reset reads the applied
                // fields. If the window rejects them, Reset's fallback overwrites both sets, and
                // the next frame sees no difference.
                _windowed = _newWindowed;
                _antialiasMode = _newAntialiasMode;
                _fullscreenMode = _newFullscreenMode;
                _verticalSync = _newVerticalSync;
                Reset();
            }

            // The finished frame's count is saved before clearing, so TriangleCount and
            // GetDebugText report complete frames only.
            _lastTriangleCount = _triangleCount;
            _triangleCount = 0;
            _canRender = true;

            InvokeFrameBegun();
        }

        /// <summary>
        /// Rendering is disallowed before the swap. A SaveScreenShot between frames therefore reads
        /// the back buffer, as its own comment relies on. Queued work then runs after the swap and
        /// before FrameEnded handlers.
        /// </summary>
        public override void EndFrame()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            if (!_canRender)
                throw new InvalidOperationException("The current frame has either not begun or has already ended.");
            InvokeFrameEnding();
            _canRender = false;
            // Display everything.
            _window.SwapBuffers();
            ProcessDelayedLoaders();
            InvokeFrameEnded();
        }

        /// <summary>
        /// Each 0–255 channel is scaled to 0–1 for GL, so 128 becomes about 0.502. glClear honors
        /// the scissor, color, depth and stencil write masks, so the clipper and the writing-enable
        /// states limit what is cleared.
        /// </summary>
        public override void Clear(IntColor color, float depth, int stencil)
        {
            if (_canRender)
            {
                Gl.glClearColor(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
                Gl.glClearDepth(depth);
                Gl.glClearStencil(stencil);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_STENCIL_BUFFER_BIT);
            }
            else
                throw new InvalidOperationException("Cannot clear when the Display is not in a renderable state.");
        }

        /// <summary>
        /// This clears only the color buffer, with the same byte-to-float scaling. Depth and
        /// stencil are left as they were.
        /// </summary>
        public override void ClearColorBuffer(IntColor color)
        {
            if (_canRender)
            {
                Gl.glClearColor(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
            }
            else
                throw new InvalidOperationException("Cannot clear when the Display is not in a renderable state.");
        }

        /// <summary>
        /// This clears only the depth buffer to the given value, subject to the depth write mask.
        /// </summary>
        public override void ClearDepthBuffer(float depth)
        {
            if (_canRender)
            {
                Gl.glClearDepth(depth);
                Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            }
            else
                throw new InvalidOperationException("Cannot clear when the Display is not in a renderable state.");
        }

        /// <summary>
        /// This clears only the stencil buffer to the given value, subject to the stencil write
        /// mask.
        /// </summary>
        public override void ClearStencilBuffer(int stencil)
        {
            if (_canRender)
            {
                Gl.glClearStencil(stencil);
                Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);
            }
            else
                throw new InvalidOperationException("Cannot clear when the Display is not in a renderable state.");
        }

        /// <summary>
        /// The file is written with the name exactly as given, and that name is returned unchanged.
        /// </summary>
        public override unsafe string SaveScreenShot(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            // Between frames the back buffer still holds the frame just swapped to the screen
            // (drivers that swap by copying keep it, and the front buffer of a window often
            // cannot be read back); during a frame only the front buffer holds the shown frame.
            // OpenGL returns rows bottom first, so they are written to the bitmap in reverse;
            // alpha is set opaque, as the screen shows it.
            Size size = ScreenSize;
            // Reading as GL_BGRA unsigned bytes into ints gives each pixel the 0xAARRGGBB value
            // that Format32bppArgb expects on a little-endian machine.
            int[] pixels = new int[size.Width * size.Height];
            Gl.glReadBuffer(_canRender ? Gl.GL_FRONT : Gl.GL_BACK);
            // Rows of four-byte pixels are always a multiple of four bytes, so this alignment adds
            // no padding, and width × height ints hold the image exactly.
            Gl.glPixelStorei(Gl.GL_PACK_ALIGNMENT, 4);
            fixed (int* p = pixels)
                Gl.glReadPixels(0, 0, size.Width, size.Height, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, (IntPtr)p);
            // The read buffer is put back to the back buffer so later reads start from the usual
            // default.
            Gl.glReadBuffer(Gl.GL_BACK);
            using (BmpImage bmp = new BmpImage(size.Width, size.Height, PixelFormat.Format32bppArgb))
            {
                BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int i = 0; i < pixels.Length; i++)
                        pixels[i] |= unchecked((int)0xFF000000);
                    // The bitmap's stride is used for each destination row, so any row padding in
                    // the locked bitmap is respected. For example, on a 600-row screen, bitmap row
                    // 0 receives source row 599, which is the top of the screen.
                    for (int y = 0; y < size.Height; y++)
                        System.Runtime.InteropServices.Marshal.Copy(pixels, (size.Height - 1 - y) * size.Width, data.Scan0 + y * data.Stride, size.Width);
                }
                finally
                {
                    bmp.UnlockBits(data);
                }
                // The format follows the extension; PNG for any other.
                switch (System.IO.Path.GetExtension(filename).ToLowerInvariant())
                {
                    case ".bmp": bmp.Save(filename, ImageFormat.Bmp); break;
                    case ".jpg": case ".jpeg": bmp.Save(filename, ImageFormat.Jpeg); break;
                    case ".gif": bmp.Save(filename, ImageFormat.Gif); break;
                    default: bmp.Save(filename, ImageFormat.Png); break;
                }
            }
            return filename;
        }

        /// <summary>
        /// The mode line comes from the window's actual mode, and the windowed flag is the applied
        /// one rather than the pending one. The output looks like "GLDisplay", then "  Windowed",
        /// the mode, and "  triangles: 120", each indented two spaces on its own line.
        /// </summary>
        public override string GetDebugText()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            StringBuilder buffer = new StringBuilder("");
            DisplayMode mode = CurrentMode;
            buffer.Append(GetType().Name + "\n");
            buffer.Append(_windowed ? "  Windowed\n" : "  Full Screen\n");
            buffer.Append("  " + mode + "\n");
            buffer.Append("  triangles: " + _lastTriangleCount + "\n");
            return buffer.ToString();
        }

        /// <summary>
        /// Registers a texture made other than by CreateTexture (a clone), so that it is reloaded
        /// after a reset like the others.
        /// </summary>
        internal void AddTexture(GLTexture texture)
        {
            lock (_textures)
                _textures.Add(new WeakReference<GLTexture>(texture));
        }

        /// <summary>
        /// GL calls are only valid on the thread where the context is current. On that thread the
        /// action runs at once; from any other thread it waits until the next BeginFrame or
        /// EndFrame drains the queue.
        /// </summary>
        internal void DelayAction(DelayedAction action)
        {
            if (GLWindow.ContextThread == Thread.CurrentThread)
            {
                action();
                return;
            }
            lock (_delayedActions)
                _delayedActions.Enqueue(action);
        }

        /// <summary>
        /// Texture coordinates, color and normal are latched first, because glVertex3f emits the
        /// vertex with whatever attributes are current.
        /// </summary>
        private static void GlVert(ref Vert vert)
        {
            Gl.glMultiTexCoord2f(Gl.GL_TEXTURE0, vert.Tex.X, vert.Tex.Y);
            Gl.glMultiTexCoord2f(Gl.GL_TEXTURE1, vert.Tex2.X, vert.Tex2.Y);
            Gl.glColor4ub(vert.Col.R, vert.Col.G, vert.Col.B, vert.Col.A);
            Gl.glNormal3f(vert.Norm.X, vert.Norm.Y, vert.Norm.Z);
            Gl.glVertex3f(vert.Pos.X, vert.Pos.Y, vert.Pos.Z);
        }

        /// <summary>
        /// In a window the fullscreen mode is not checked. In fullscreen an unlisted mode throws
        /// before the window's own check runs.
        /// </summary>
        private void TestCompatibility()
        {
            if (_windowed)
            {
                _window.TestCompatibility();
                return;
            }
            TestDisplayMode();
            _window.TestCompatibility();
        }

        /// <summary>
        /// The scan returns on the first mode equal to the requested one. If none matches, it
        /// throws ArgumentException naming the mode, which the callers' catch blocks turn into a
        /// fallback.
        /// </summary>
        private void TestDisplayMode()
        {
            foreach (DisplayMode mode in _window.AvailableFullscreenModes)
            {
                if (mode == _fullscreenMode)
                    return;
            }
            throw new ArgumentException("Fullscreen mode '" + _fullscreenMode + "' is not available.");
        }

        /// <summary>
        /// A difference in any one of the four settings triggers a full reset. Writes that leave a
        /// value as it was cause no reset.
        /// </summary>
        private bool NeedsReset()
        {
            return _windowed != _newWindowed
                || _antialiasMode != _newAntialiasMode
                || _fullscreenMode != _newFullscreenMode
                || _verticalSync != _newVerticalSync;
        }

        /// <summary>
        /// This applies the current values, which are already committed. It follows the same order
        /// as the constructor, but falls back to windowed mode.
        /// </summary>
        private void Reset()
        {
            // On failure this falls back to windowed mode with the first fullscreen mode kept as
            // the future fullscreen choice. It also clears vertical sync and antialiasing, and
            // writes the pending fields so the next frame does not retry. The retry is not
            // guarded, so its failure leaves BeginFrame.
            try
            {
                _window.SetWindowed(_windowed);
                _window.SetFullscreenMode(_fullscreenMode);
                _window.SetVSync(_verticalSync);
                _window.SetAA(_antialiasMode);
                TestCompatibility();
                _window.ResetContext();
            }
            catch
            {
                _windowed = true;
                _newWindowed = _windowed;
                _fullscreenMode = _window.AvailableFullscreenModes.First();
                _newFullscreenMode = _fullscreenMode;
                _verticalSync = false;
                _newVerticalSync = false;
                _antialiasMode = AntialiasMode.None;
                _newAntialiasMode = AntialiasMode.None;
                _window.SetWindowed(_windowed);
                _window.SetFullscreenMode(_fullscreenMode);
                _window.SetVSync(_verticalSync);
                _window.SetAA(_antialiasMode);
                TestCompatibility();
                _window.ResetContext();
            }
        }

        /// <summary>
        /// This sets the GL state that never changes with the render state, then replays every
        /// value of State. It runs after construction and after every context reset, because a new
        /// context starts from GL defaults.
        /// </summary>
        private void InitSettings()
        {
            Gl.glShadeModel(Gl.GL_SMOOTH);
            // An alignment of 1 lets texture uploads read rows of any byte length without padding
            // between them.
            Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
            // Clockwise triangles are front faces, and back faces are culled, so triangles wound
            // counter-clockwise on screen are not drawn.
            Gl.glFrontFace(Gl.GL_CW);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glCullFace(Gl.GL_BACK);
            // Depth and stencil testing stay enabled for good. SetDepthTestingEnable and
            // SetStencilFunc turn them off by comparing with GL_ALWAYS instead, so depth writing
            // still follows its own mask.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Fragments with alpha exactly 0 are discarded before blending, so fully transparent
            // texels write neither color, depth nor stencil.
            Gl.glEnable(Gl.GL_ALPHA_TEST);
            Gl.glEnable(Gl.GL_STENCIL_TEST);
            Gl.glAlphaFunc(Gl.GL_GREATER, 0f);
            Gl.glEnable(Gl.GL_BLEND);
            // Each of the three units is put into COMBINE mode. Without it, the COMBINE_RGB and
            // COMBINE_ALPHA settings in the display lists would have no effect.
            Gl.glActiveTexture(Gl.GL_TEXTURE0);
            Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_COMBINE);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glActiveTexture(Gl.GL_TEXTURE1);
            Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_COMBINE);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glActiveTexture(Gl.GL_TEXTURE2);
            Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_COMBINE);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            ((IGLTexture)_whiteTex).Bind();
            // The client arrays that Draw points into are enabled once here. Each unit's texture
            // coordinate array must be enabled under its own client-active unit.
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glClientActiveTexture(Gl.GL_TEXTURE0);
            Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glClientActiveTexture(Gl.GL_TEXTURE1);
            Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            // The viewport covers the full ScreenSize, and the default orthogonal projection is
            // built from the same size, so both follow a resize after reset.
            Gl.glViewport(0, 0, ScreenSize.Width, ScreenSize.Height);

            _defaultOrthogonalProjection = Matrix.ProjectionOrthogonal(ScreenSize.Width, ScreenSize.Height, 1f);

            _curProjectionTransform = new GLMatrix();

            // The textures are bound before SetTextureFunction and the later state calls, because
            // binding also applies the texture mode to each newly bound texture.
            SetTexture(State.Texture);
            SetTexture2(State.Texture2);
            SetTextureFunction(State.TextureFunction);
            SetTextureAlphaFunction(State.TextureAlphaFunction);
            SetColorFunction(State.ColorFunction);
            SetColorAlphaFunction(State.ColorAlphaFunction);
            SetBlendFactor(State.BlendFactor);
            SetTextureMode(State.TextureMode);
            SetLightEnable(State.LightEnable);
            SetAmbientLightColor(State.AmbientLightColor);
            SetWorldTransform(State.WorldTransform);
            SetViewTransform(State.ViewTransform);
            // The projection is stored before the clipper and projection are applied, so it
            // matches State from the start.
            _curProjectionTransform.SetTo(State.ProjectionTransform);
            SetClipper(State.Clipper);
            SetProjectionTransform(State.ProjectionTransform);
            SetRenderTarget(State.RenderTarget);
            SetTargetBlendMode(State.TargetBlendMode);
            SetColorWritingEnable(State.ColorWritingEnable);
            SetDepthWritingEnable(State.DepthWritingEnable);
            SetDepthTestingEnable(State.DepthTestingEnable);
            SetStencilWritingEnable(State.StencilWritingEnable);
            SetStencilFunc(State.StencilTestingEnable, State.StencilReference, State.StencilComparison, State.StencilTestMask);
            SetStencilWriteMask(State.StencilWriteMask);
            // Every light slot in State is replayed through the same handler that reacts to single
            // light changes.
            for (int i = 0; i < State.Lights.Count; i++)
                OnLightChanged(i, State.Lights[i]);
        }

        /// <summary>
        /// The display lists are rebuilt first, because InitSettings runs them. Textures and
        /// buffers are reloaded before InitSettings binds textures. DisplayModeChanged is raised
        /// last, once the new context is fully set up.
        /// </summary>
        private void OnSdlReset(object sender, EventArgs e)
        {
            _displayLists = new DisplayLists();
            ReloadTextures();
            ReloadQuadBuffers();
            ReloadTriBuffers();
            InitSettings();
            InvokeDisplayModeChanged();
        }

        private void ReloadTextures()
        {
            List<WeakReference<GLTexture>> toBePruned = new List<WeakReference<GLTexture>>();
            lock (_textures)
            {
                foreach (WeakReference<GLTexture> weakTexture in _textures)
                {
                    GLTexture texture = weakTexture.Target;
                    if (texture != null)
                        texture.OnSdlReset();
                    else
                        toBePruned.Add(weakTexture);
                }
                // Dead references are collected during the loop and removed afterwards, because
                // removing from a List inside its own foreach throws. The lock is held across both
                // loops. The two buffer lists below use the same pattern.
                foreach (WeakReference<GLTexture> weakTexture in toBePruned)
                    _textures.Remove(weakTexture);
            }
        }

        private void ReloadQuadBuffers()
        {
            List<WeakReference<GlQuadArray>> toBePruned = new List<WeakReference<GlQuadArray>>();
            lock (_quadBuffers)
            {
                foreach (WeakReference<GlQuadArray> weakBuffer in _quadBuffers)
                {
                    GlQuadArray buffer = weakBuffer.Target;
                    if (buffer != null)
                        buffer.OnSdlReset();
                    else
                        toBePruned.Add(weakBuffer);
                }
                foreach (WeakReference<GlQuadArray> weakBuffer in toBePruned)
                    _quadBuffers.Remove(weakBuffer);
            }
        }

        private void ReloadTriBuffers()
        {
            List<WeakReference<GlTriArray>> toBePruned = new List<WeakReference<GlTriArray>>();
            lock (_triBuffers)
            {
                foreach (WeakReference<GlTriArray> weakBuffer in _triBuffers)
                {
                    GlTriArray buffer = weakBuffer.Target;
                    if (buffer != null)
                        buffer.OnSdlReset();
                    else
                        toBePruned.Add(weakBuffer);
                }
                foreach (WeakReference<GlTriArray> weakBuffer in toBePruned)
                    _triBuffers.Remove(weakBuffer);
            }
        }

        /// <summary>
        /// Each property maps to the Set method that pushes it into GL. An unknown property throws
        /// NotSupportedException.
        /// </summary>
        protected override void OnStateChanged(RenderStateProperty changedProperty)
        {
            switch (changedProperty)
            {
                case RenderStateProperty.Texture:
                    SetTexture(State.Texture);
                    break;
                case RenderStateProperty.Texture2:
                    SetTexture2(State.Texture2);
                    break;
                case RenderStateProperty.TextureFunction:
                    SetTextureFunction(State.TextureFunction);
                    break;
                case RenderStateProperty.TextureAlphaFunction:
                    SetTextureAlphaFunction(State.TextureAlphaFunction);
                    break;
                case RenderStateProperty.ColorFunction:
                    SetColorFunction(State.ColorFunction);
                    break;
                case RenderStateProperty.ColorAlphaFunction:
                    SetColorAlphaFunction(State.ColorAlphaFunction);
                    break;
                case RenderStateProperty.BlendFactor:
                    SetBlendFactor(State.BlendFactor);
                    break;
                case RenderStateProperty.TextureMode:
                    SetTextureMode(State.TextureMode);
                    break;
                case RenderStateProperty.LightEnable:
                    SetLightEnable(State.LightEnable);
                    break;
                case RenderStateProperty.AmbientLightColor:
                    SetAmbientLightColor(State.AmbientLightColor);
                    break;
                case RenderStateProperty.WorldTransform:
                    SetWorldTransform(State.WorldTransform);
                    break;
                case RenderStateProperty.ViewTransform:
                    SetViewTransform(State.ViewTransform);
                    break;
                case RenderStateProperty.ProjectionTransform:
                    SetProjectionTransform(State.ProjectionTransform);
                    break;
                case RenderStateProperty.Clipper:
                    SetClipper(State.Clipper);
                    break;
                case RenderStateProperty.RenderTarget:
                    SetRenderTarget(State.RenderTarget);
                    break;
                case RenderStateProperty.TargetBlendMode:
                    SetTargetBlendMode(State.TargetBlendMode);
                    break;
                case RenderStateProperty.ColorWritingEnable:
                    SetColorWritingEnable(State.ColorWritingEnable);
                    break;
                case RenderStateProperty.DepthWritingEnable:
                    SetDepthWritingEnable(State.DepthWritingEnable);
                    break;
                case RenderStateProperty.DepthTestingEnable:
                    SetDepthTestingEnable(State.DepthTestingEnable);
                    break;
                case RenderStateProperty.StencilWritingEnable:
                    SetStencilWritingEnable(State.StencilWritingEnable);
                    break;
                // GL takes the test function, reference value and test mask in a single
                // glStencilFunc call. For that reason, any of these four properties changing
                // re-sends all of them together.
                case RenderStateProperty.StencilTestingEnable:
                    SetStencilFunc(State.StencilTestingEnable, State.StencilReference, State.StencilComparison, State.StencilTestMask);
                    break;
                case RenderStateProperty.StencilReference:
                    SetStencilFunc(State.StencilTestingEnable, State.StencilReference, State.StencilComparison, State.StencilTestMask);
                    break;
                case RenderStateProperty.StencilComparison:
                    SetStencilFunc(State.StencilTestingEnable, State.StencilReference, State.StencilComparison, State.StencilTestMask);
                    break;
                case RenderStateProperty.StencilWriteMask:
                    SetStencilWriteMask(State.StencilWriteMask);
                    break;
                case RenderStateProperty.StencilTestMask:
                    SetStencilFunc(State.StencilTestingEnable, State.StencilReference, State.StencilComparison, State.StencilTestMask);
                    break;
                default:
                    throw new NotSupportedException("Unknown RenderStateProperty '" + changedProperty + "'.");
            }
        }

        protected override void OnLightChanged(int index, Light light)
        {
            if (light != null)
            {
                if (index >= MaxLights)
                    throw new ApplicationException("The current display device supports no more than " + MaxLights + " lights.");

                if (light is Light.Directional)
                {
                    Light.Directional directional = (Light.Directional)light;
                }
                else if (light is Light.Point)
                {
                    Light.Point point = (Light.Point)light;
                }
                else if (light is Light.Spot)
                {
                    Light.Spot spot = (Light.Spot)light;
                }
            }
            else
            {
                int i = index;
                int maxLights = MaxLights;
            }
        }

        /// <summary>
        /// Filtering is a property of each texture object, so a newly bound texture gets the
        /// current texture mode right away. When the texture is null, the white texture fills unit
        /// 0 and multiplies or passes through as 1.0.
        /// </summary>
        private void SetTexture(Texture texture)
        {
            Gl.glActiveTexture(Gl.GL_TEXTURE0);
            if (texture != null)
            {
                ((IGLTexture)texture).Bind();
                SetTextureModeForCurrentUnit(State.TextureMode);
            }
            else
                ((IGLTexture)_whiteTex).Bind();
        }

        /// <summary>
        /// This is the same as SetTexture, but for unit 1, whose texture is Texture2.
        /// </summary>
        private void SetTexture2(Texture texture2)
        {
            Gl.glActiveTexture(Gl.GL_TEXTURE1);
            if (texture2 != null)
            {
                ((IGLTexture)texture2).Bind();
                SetTextureModeForCurrentUnit(State.TextureMode);
            }
            else
                ((IGLTexture)_whiteTex).Bind();
        }

        /// <summary>
        /// The lists switch the active unit and leave it at unit 1. Any method that needs a
        /// particular unit sets it itself rather than relying on what was last active. An unknown
        /// value throws.
        /// </summary>
        private void SetTextureFunction(TextureFunction texFunc)
        {
            switch (texFunc)
            {
                case TextureFunction.Texture:
                    _displayLists.SetTextureFunction_Texture.Run();
                    break;
                case TextureFunction.Texture2:
                    _displayLists.SetTextureFunction_Texture2.Run();
                    break;
                case TextureFunction.BlendByFactor:
                    _displayLists.SetTextureFunction_BlendByFactor.Run();
                    break;
                case TextureFunction.Add:
                    _displayLists.SetTextureFunction_Add.Run();
                    break;
                case TextureFunction.SubtractTexture2FromTexture:
                    _displayLists.SetTextureFunction_SubtractTexture2FromTexture.Run();
                    break;
                case TextureFunction.SubtractTextureFromTexture2:
                    _displayLists.SetTextureFunction_SubtractTextureFromTexture2.Run();
                    break;
                case TextureFunction.Multiply:
                    _displayLists.SetTextureFunction_Multiply.Run();
                    break;
                default:
                    throw new NotSupportedException("Unknown TextureFunction '" + texFunc + "'.");
            }
        }

        /// <summary>
        /// This selects the alpha combiner lists, independent of the RGB choice made by
        /// SetTextureFunction.
        /// </summary>
        private void SetTextureAlphaFunction(TextureFunction texAlphaFunc)
        {
            switch (texAlphaFunc)
            {
                case TextureFunction.Texture:
                    _displayLists.SetTextureAlphaFunction_Texture.Run();
                    break;
                case TextureFunction.Texture2:
                    _displayLists.SetTextureAlphaFunction_Texture2.Run();
                    break;
                case TextureFunction.BlendByFactor:
                    _displayLists.SetTextureAlphaFunction_BlendByFactor.Run();
                    break;
                case TextureFunction.Add:
                    _displayLists.SetTextureAlphaFunction_Add.Run();
                    break;
                case TextureFunction.SubtractTexture2FromTexture:
                    _displayLists.SetTextureAlphaFunction_SubtractTexture2FromTexture.Run();
                    break;
                case TextureFunction.SubtractTextureFromTexture2:
                    _displayLists.SetTextureAlphaFunction_SubtractTextureFromTexture2.Run();
                    break;
                case TextureFunction.Multiply:
                    _displayLists.SetTextureAlphaFunction_Multiply.Run();
                    break;
                default:
                    throw new NotSupportedException("Unknown TextureFunction '" + texAlphaFunc + "'.");
            }
        }

        /// <summary>
        /// The color function lists touch only unit 2 and combine the texture result with the
        /// vertex color.
        /// </summary>
        private void SetColorFunction(ColorFunction colorFunc)
        {
            switch (colorFunc)
            {
                case ColorFunction.TextureFunction:
                    _displayLists.SetColorFunction_TextureFunction.Run();
                    break;
                case ColorFunction.InterpolatedColor:
                    _displayLists.SetColorFunction_InterpolatedColor.Run();
                    break;
                case ColorFunction.Add:
                    _displayLists.SetColorFunction_Add.Run();
                    break;
                case ColorFunction.SubtractFromTextureFunction:
                    _displayLists.SetColorFunction_SubtractFromTextureFunction.Run();
                    break;
                case ColorFunction.SubtractFromInterpolatedColor:
                    _displayLists.SetColorFunction_SubtractFromInterpolatedColor.Run();
                    break;
                case ColorFunction.Multiply:
                    _displayLists.SetColorFunction_Multiply.Run();
                    break;
                default:
                    throw new NotSupportedException("Unknown ColorFunction '" + colorFunc + "'.");
            }
        }

        /// <summary>
        /// This selects unit 2's alpha combiner lists, independent of the RGB choice made by
        /// SetColorFunction.
        /// </summary>
        private void SetColorAlphaFunction(ColorFunction colorAlphaFunc)
        {
            switch (colorAlphaFunc)
            {
                case ColorFunction.TextureFunction:
                    _displayLists.SetColorAlphaFunction_TextureFunction.Run();
                    break;
                case ColorFunction.InterpolatedColor:
                    _displayLists.SetColorAlphaFunction_InterpolatedColor.Run();
                    break;
                case ColorFunction.Add:
                    _displayLists.SetColorAlphaFunction_Add.Run();
                    break;
                case ColorFunction.SubtractFromTextureFunction:
                    _displayLists.SetColorAlphaFunction_SubtractFromTextureFunction.Run();
                    break;
                case ColorFunction.SubtractFromInterpolatedColor:
                    _displayLists.SetColorAlphaFunction_SubtractFromInterpolatedColor.Run();
                    break;
                case ColorFunction.Multiply:
                    _displayLists.SetColorAlphaFunction_Multiply.Run();
                    break;
                default:
                    throw new NotSupportedException("Unknown ColorFunction '" + colorAlphaFunc + "'.");
            }
        }

        /// <summary>
        /// The blend factor is unit 1's environment color, which the BlendByFactor lists read as
        /// their constant weight. glTexEnvfv reads the stack value during the call, so its address
        /// does not need to outlive this method.
        /// </summary>
        private unsafe void SetBlendFactor(IntColor blendFactor)
        {
            Gl.glActiveTexture(Gl.GL_TEXTURE1);
            GLFloatColor fCol = new GLFloatColor(blendFactor);
            Gl.glTexEnvfv(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_COLOR, (IntPtr)(&fCol));
        }

        /// <summary>
        /// This changes the filtering of the textures currently bound on units 0 and 1. Textures
        /// bound later pick up the mode in SetTexture and SetTexture2.
        /// </summary>
        private void SetTextureMode(TextureMode textureMode)
        {
            Gl.glActiveTexture(Gl.GL_TEXTURE0);
            SetTextureModeForCurrentUnit(textureMode);
            Gl.glActiveTexture(Gl.GL_TEXTURE1);
            SetTextureModeForCurrentUnit(textureMode);
        }

        private void SetTextureModeForCurrentUnit(TextureMode textureMode)
        {
            switch (textureMode)
            {
                case TextureMode.Point:
                    _displayLists.SetTextureMode_Point.Run();
                    break;
                case TextureMode.Filtered:
                    _displayLists.SetTextureMode_Filtered.Run();
                    break;
                default:
                    throw new NotSupportedException("Unknown texture mode '" + textureMode + "'.");
            }
        }

        private void SetLightEnable(bool lightEnable)
        {

        }

        private void SetAmbientLightColor(IntColor ambientLightColor)
        {

        }

        /// <summary>
        /// GL keeps one modelview matrix, so changing either world or view rebuilds view × world
        /// from State. Because GL multiplies on the right, vertices are transformed by the world
        /// matrix first and then by the view matrix.
        /// </summary>
        private unsafe void SetWorldTransform(Matrix worldTransform)
        {
            GLMatrix viewGl = new GLMatrix(State.ViewTransform);
            GLMatrix worldGl = new GLMatrix(worldTransform);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadMatrixf((IntPtr)(&viewGl));
            Gl.glMultMatrixf((IntPtr)(&worldGl));
        }

        /// <summary>
        /// This builds the same product as SetWorldTransform, taking the new view and the stored
        /// world transform.
        /// </summary>
        private unsafe void SetViewTransform(Matrix viewTransform)
        {
            GLMatrix viewGl = new GLMatrix(viewTransform);
            GLMatrix worldGl = new GLMatrix(State.WorldTransform);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadMatrixf((IntPtr)(&viewGl));
            Gl.glMultMatrixf((IntPtr)(&worldGl));
        }

        /// <summary>
        /// The result is T(0,0,−1) × S(1,1,2) × projection, which maps the projection's depth range
        /// of 0 to 1 onto GL's −1 to 1 as 2z − 1. For example, a depth of 0 becomes −1, 0.5 becomes
        /// 0, and 1 stays 1.
        /// </summary>
        private unsafe void SetProjectionTransform(Matrix projectionTransform)
        {
            GLMatrix projGl = new GLMatrix(projectionTransform);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glTranslatef(0, 0, -1);
            Gl.glScalef(1, 1, 2);
            Gl.glMultMatrixf((IntPtr)(&projGl));
        }

        /// <summary>
        /// The clip rectangle is intersected with the screen, and no overlap becomes a zero
        /// rectangle, so nothing draws. GL's scissor origin is at the bottom left, so y is flipped.
        /// For example, on a 600-high screen, a clip whose Bottom is 70 and height is 50 gets a
        /// scissor starting at y 530.
        /// </summary>
        private void SetClipper(IntRect? clipper)
        {
            if (clipper != null)
            {
                IntRect screenRect = new IntRect(new Point(0, 0), ScreenSize);
                IntRect realClip = screenRect.FindIntersection(clipper.Value) ?? IntRect.Zero;
                Gl.glEnable(Gl.GL_SCISSOR_TEST);
                Gl.glScissor(realClip.X, ScreenSize.Height - realClip.Bottom, realClip.Width, realClip.Height);
            }
            else
                Gl.glDisable(Gl.GL_SCISSOR_TEST);
        }

        private void SetRenderTarget(RenderTarget renderTarget)
        {
            SetClipper(State.Clipper);
        }

        /// <summary>
        /// Each mode runs its prerecorded blend function and equation pair. An unknown mode throws
        /// NotSupportedException.
        /// </summary>
        private void SetTargetBlendMode(TargetBlendMode targetBlendMode)
        {
            switch (targetBlendMode)
            {
                case TargetBlendMode.BlendAlpha:
                    _displayLists.SetTargetBlendMode_BlendAlpha.Run();
                    break;
                case TargetBlendMode.ReplaceNoBlend:
                    _displayLists.SetTargetBlendMode_ReplaceNoBlend.Run();
                    break;
                case TargetBlendMode.Add:
                    _displayLists.SetTargetBlendMode_Add.Run();
                    break;
                case TargetBlendMode.SubtractSourceFromDest:
                    _displayLists.SetTargetBlendMode_SubtractSourceFromDest.Run();
                    break;
                case TargetBlendMode.SubtractDestFromSource:
                    _displayLists.SetTargetBlendMode_SubtractDestFromSource.Run();
                    break;
                case TargetBlendMode.Multiply:
                    _displayLists.SetTargetBlendMode_Multiply.Run();
                    break;
                case TargetBlendMode.Minimum:
                    _displayLists.SetTargetBlendMode_Minimum.Run();
                    break;
                case TargetBlendMode.Maximum:
                    _displayLists.SetTargetBlendMode_Maximum.Run();
                    break;
                default:
                    throw new NotSupportedException("Target blend mode '" + targetBlendMode + "' not supported.");
            }
        }

        /// <summary>
        /// The same flag is applied to all four channels, so color and alpha writes are always
        /// switched together.
        /// </summary>
        private void SetColorWritingEnable(bool colorWritingEnable)
        {
            Gl.glColorMask(colorWritingEnable, colorWritingEnable, colorWritingEnable, colorWritingEnable);
        }

        private void SetDepthWritingEnable(bool depthWritingEnable)
        {
            Gl.glDepthMask(depthWritingEnable);
        }

        /// <summary>
        /// LEQUAL lets a fragment at exactly the stored depth pass, so a second pass over the same
        /// geometry still draws. Turning the test off uses ALWAYS while GL_DEPTH_TEST stays
        /// enabled, so depth writes still follow the depth mask.
        /// </summary>
        private void SetDepthTestingEnable(bool depthTestingEnable)
        {
            Gl.glDepthFunc(depthTestingEnable ? Gl.GL_LEQUAL : Gl.GL_ALWAYS);
        }

        /// <summary>
        /// The third operation applies when both stencil and depth tests pass. With writing on,
        /// such fragments store the stencil reference value, limited by the write mask, and stencil
        /// or depth failures keep the old value.
        /// </summary>
        private void SetStencilWritingEnable(bool stencilWritingEnable)
        {
            if (stencilWritingEnable)
                Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_REPLACE);
            else
                Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);
        }

        /// <summary>
        /// GL compares (reference &amp; mask) against (stored &amp; mask). For example, with
        /// reference 1 and Equal, only pixels whose masked stencil is 1 pass. With testing off,
        /// ALWAYS still receives the reference, so REPLACE writes keep storing it. Only these six
        /// comparisons are mapped, and any other value throws.
        /// </summary>
        private void SetStencilFunc(bool stencilTestingEnable, int stencilReference, StencilComparison stencilComparison, int stencilTestMask)
        {
            if (stencilTestingEnable)
            {
                int comp;
                switch (stencilComparison)
                {
                    case StencilComparison.Equal: comp = Gl.GL_EQUAL; break;
                    case StencilComparison.Less: comp = Gl.GL_LESS; break;
                    case StencilComparison.LessEqual: comp = Gl.GL_LEQUAL; break;
                    case StencilComparison.Greater: comp = Gl.GL_GREATER; break;
                    case StencilComparison.NotEqual: comp = Gl.GL_NOTEQUAL; break;
                    case StencilComparison.GreaterEqual: comp = Gl.GL_GEQUAL; break;
                    default: throw new NotSupportedException("Stencil comparison '" + stencilComparison + "' not supported.");
                }
                Gl.glStencilFunc(comp, stencilReference, stencilTestMask);
            }
            else
                Gl.glStencilFunc(Gl.GL_ALWAYS, stencilReference, stencilTestMask);
        }

        /// <summary>
        /// Only the bits set in the mask can be changed by stencil writes and by
        /// ClearStencilBuffer.
        /// </summary>
        private void SetStencilWriteMask(int stencilWriteMask)
        {
            Gl.glStencilMask(stencilWriteMask);
        }

        /// <summary>
        /// Actions run in the order they were queued, while the lock is held. Another thread
        /// calling DelayAction during the drain waits until the queue is empty. Because the loop
        /// rechecks Count, anything the draining thread itself queues meanwhile also runs in this
        /// pass.
        /// </summary>
        private void ProcessDelayedLoaders()
        {
            lock (_delayedActions)
                while (_delayedActions.Count > 0)
                    _delayedActions.Dequeue()();
        }

    }
}
