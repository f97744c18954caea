using System;

namespace TalGame.Common.Validators
{
    /// <summary>
    /// Thrown by a validator for a value it refuses; Message says why, in a form that can be shown
    /// to the player.
    /// </summary>
    public class ValidatorException : Exception
    {
        public ValidatorException(string message)
            : base(message)
        {
        }
    }
}
