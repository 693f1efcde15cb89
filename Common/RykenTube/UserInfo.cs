namespace RykenTube
{
    public class UserInfo
    {
        /// <summary>
        /// The access token the sign-in service granted.
        /// </summary>
        public string AccessToken { get; set; }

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
