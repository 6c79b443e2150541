/*
 * Exception for a failed OpenAL call. It records the call's name and the error code, and
 * ThrowIfError reads alGetError, which also clears the pending error, after a call.
 */
using System;
using Tao.OpenAl;

namespace Halfling.Audio
{
	internal class ALException : InvalidOperationException
	{
		public String MethodName { get; private set; }
		public Int32 ErrorCode { get; private set; }

		public ALException(String methodName, Int32 errorCode)
			: base("An OpenAL error has occured at " + methodName + ": " + errorCode)
		{
			this.MethodName = methodName;
			this.ErrorCode = errorCode;
		}

		public ALException(String methodName) : this(methodName, Al.alGetError()) { }

		public static void ThrowIfError(String methodName)
		{
			Int32 error = Al.alGetError();

			if (error != Al.AL_NO_ERROR)
				throw new ALException(methodName, error);
		}
	}
}
