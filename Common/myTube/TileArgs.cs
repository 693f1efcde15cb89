using RykenTube;

namespace myTube
{
    /// <summary>
    /// Arguments that open a page of the app, written as a URLConstructor:
    /// "myTube.VideoPage?ID=...&amp;V=1", with "Con" holding a TypeConstructor where the page
    /// shows a client's list.
    /// </summary>
    public class TileArgs
    {
        private readonly URLConstructor url;

        public TileArgs(string page, string id, int version)
        {
            url = new URLConstructor(page);
            url["ID"] = id;
            url["V"] = version.ToString();
        }

        public TileArgs(string args)
        {
            url = new URLConstructor(args);
        }

        public TypeConstructor Constructor
        {
            get { return url["Con"] == null ? null : TypeConstructor.FromString(url["Con"]); }
        }

        public override string ToString()
        {
            return url.ToString();
        }
    }
}
