using System;
using Tao.OpenAl;

namespace Halfling.Audio
{
	/// <summary>
	/// Raised when alcGetError reports an error for a device after an OpenAL context call.
	/// </summary>
	internal class ALCException : InvalidOperationException
	{
		public String MethodName { get; private set; }
		public Int32 ErrorCode { get; private set; }

		public ALCException(String methodName, Int32 errorCode)
			: base("An OpenAL context error has occured at " + methodName + ": " + errorCode)
		{
			this.MethodName = methodName;
			this.ErrorCode = errorCode;
		}

		/// <summary>
		/// Reads and clears the device's pending error, so it must run right after the call.
		/// </summary>
		public static void ThrowIfError(String methodName, IntPtr device)
		{
			Int32 error = Alc.alcGetError(device);

			if (error != Alc.ALC_NO_ERROR)
				throw new ALCException(methodName, error);
		}
	}
}
