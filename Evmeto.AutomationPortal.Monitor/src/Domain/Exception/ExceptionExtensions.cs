namespace Evmeto.AutomationPortal.Monitor.Domain.Exception
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        ///     Retrieves a message chain for the specified exception by concatenating the messages of the exception and its inner
        ///     exceptions.
        /// </summary>
        /// <param name="ex">See <see cref="System.Exception" /></param>
        /// <returns>A chain of messages from the provided exception and its inner exceptions</returns>
        public static string GetMessageChain(this System.Exception ex)
        {
            var messageBuilder = new System.Text.StringBuilder();

            messageBuilder.Append(ex.Message);

            var exceptionMessages = new List<string> {ex.Message};

            while (ex.InnerException != null)
            {
                exceptionMessages.Add(ex.InnerException.Message);
                ex = ex.InnerException;
            }

            // A message is skipped if it already occurs as a substring of the text built so far,
            // so repeated or wrapped messages appear once. Example: outer "Save failed: timeout"
            // with inner "timeout" gives just "Save failed: timeout".
            foreach (var message in exceptionMessages.Distinct())
            {
                if (!messageBuilder.ToString().Contains(message))
                {
                    messageBuilder.Append($" {message}");
                }
            }

            return messageBuilder.ToString();
        }
    }
}
