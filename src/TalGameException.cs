/*
 * Declares a message-only exception type for game-specific errors.
 */
using System;

class TalGameException : Exception
{
    public TalGameException(string message)
		: base(message)
	{
	}
}
