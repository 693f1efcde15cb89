namespace RykenTube
{
    public class UserInfo
    {
        /// <summary>
        /// Channel ids start with "UC"; this gives the id without it, so "UC" + the result is the
        /// channel id whichever form was given.
        /// </summary>
        public static string RemoveUCFromID(string id)
        {
            return id.StartsWith("UC") ? id.Substring(2) : id;
        }
    }
}
