using System.Linq;
using System.Threading.Tasks;

namespace RykenTube
{
    /// <summary>
    /// A client that loads a list of T from the site. Its string properties are what tells two
    /// clients apart and what its TypeConstructor carries.
    /// </summary>
    public abstract class YouTubeClient<T>
    {
        public abstract Task<T[]> GetFeed();

        protected Task<string> GetString(string url)
        {
            return YouTube.WebClient.GetStringAsync(url);
        }

        public TypeConstructor GetTypeConstructor()
        {
            var constructor = new TypeConstructor(GetType());
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                constructor[property.Name] = (string)property.GetValue(this);
            return constructor;
        }

        public bool IsEqualTo(YouTubeClient<T> other)
        {
            return other != null && GetTypeConstructor().ToString() == other.GetTypeConstructor().ToString();
        }
    }

    /// <summary>
    /// A client whose list is videos.
    /// </summary>
    public abstract class VideoListClient : YouTubeClient<YouTubeEntry>
    {
    }
}
