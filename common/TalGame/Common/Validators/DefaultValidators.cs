namespace TalGame.Common.Validators
{
    /// <summary>
    /// The rules for account data, shared by the client's forms and the services that check the
    /// same data again.
    /// </summary>
    public static class DefaultValidators
    {
        /// <summary>
        /// Account names have 3 to 20 characters: latin letters, digits, '_', '-' and '.'.
        /// </summary>
        public static readonly StringValidator AccountName = new StringValidator(3, 20, "[A-Za-z0-9_.-]", "letters, digits, '_', '-' and '.'");

        /// <summary>
        /// Passwords have 6 to 128 characters of any kind.
        /// </summary>
        public static readonly StringValidator Password = new StringValidator(6, 128, null, null);
    }
}
