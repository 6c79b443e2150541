using System;
using System.Linq;
using Tao.Sdl;

namespace Halfling
{
    /// <summary>
    /// A simple exception class used for handling SDL errors.
    /// </summary>
    class SDLException : InvalidOperationException
    {
        //// Constructors

        /// <summary>
        /// Initializes a new <see cref="SDLException"/> with the specified <see cref="MethodName"/> and
        /// <see cref="ErrorString"/>.
        /// </summary>
        /// <param name="methodName">The name of the method which produced the error.</param>
        /// <param name="errorString">The string returned by a call to <see cref="Sdl.SDL_GetError"/>.</param>
        public SDLException(string methodName, string errorString) :
            base("An SDL error has ocurred at " + methodName + ": " + errorString)
        {
            // Keeps the raw parts apart from the composed message, so callers can match on the
            // failing call without parsing the text.
            MethodName = methodName;
            // The second constructor reads this from SDL_GetError, so it must run right after the
            // failing call, before any other SDL call replaces the error text.
            ErrorString = errorString;
        }

        /// <summary>
        /// Initializes a new <see cref="SDLException"/> with the specified <see cref="MethodName"/>, and fetches
        /// the error string from <see cref="Sdl"/>.
        /// </summary>
        public SDLException(string methodName) : this(methodName, Sdl.SDL_GetError()) {}


        //// Properties

        /// <summary>
        /// The name of the method which produced the error.
        /// </summary>
        public string MethodName { get; private set; }

        /// <summary>
        /// The error string which was returned by a call to <see cref="Sdl.SDL_GetError"/>.
        /// </summary>
        public string ErrorString { get; private set; }
    }
}
