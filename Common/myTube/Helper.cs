using System;

namespace myTube
{
    public static class Helper
    {
        /// <summary>
        /// Raised with each line written, "tag: message".
        /// </summary>
        public static event EventHandler<string> Logged;

        /// <summary>
        /// Writes a log line; the level only tells how detailed the line is.
        /// </summary>
        public static void Write(string tag, string message, int level = 0)
        {
            var line = tag + ": " + message;
            System.Diagnostics.Debug.WriteLine(line);
            Logged?.Invoke(null, line);
        }
    }
}
