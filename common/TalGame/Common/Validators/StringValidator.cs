using System.Text.RegularExpressions;

namespace TalGame.Common.Validators
{
    /// <summary>
    /// Checks a text input against a length range and, optionally, a pattern every character must
    /// match. Validate throws a <see cref="ValidatorException"/> for the first rule the value
    /// breaks and returns normally otherwise.
    /// </summary>
    public class StringValidator
    {
        private readonly int minLength;
        private readonly int maxLength;
        private readonly Regex allowedCharacters;
        private readonly string allowedCharactersText;

        /// <param name="allowedCharacters">Pattern of one allowed character, e.g. "[a-z]"; null
        /// allows every character.</param>
        /// <param name="allowedCharactersText">How the allowed characters are named in the error
        /// message.</param>
        public StringValidator(int minLength, int maxLength, string allowedCharacters, string allowedCharactersText)
        {
            this.minLength = minLength;
            this.maxLength = maxLength;
            this.allowedCharacters = allowedCharacters != null ? new Regex("^(" + allowedCharacters + ")*$") : null;
            this.allowedCharactersText = allowedCharactersText;
        }

        public void Validate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ValidatorException("it is empty");
            }
            if (value.Length < minLength)
            {
                throw new ValidatorException(string.Format("it needs at least {0} characters", minLength));
            }
            if (value.Length > maxLength)
            {
                throw new ValidatorException(string.Format("it may have at most {0} characters", maxLength));
            }
            if (allowedCharacters != null && !allowedCharacters.IsMatch(value))
            {
                throw new ValidatorException(string.Format("it may only contain {0}", allowedCharactersText));
            }
        }
    }
}
