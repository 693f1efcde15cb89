using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Web.Http.Filters;

namespace RykenTube
{
    /// <summary>
    /// A client that loads a list of T from the site. Its string properties are what tells two
    /// clients apart and what its TypeConstructor carries.
    /// </summary>
    public abstract class YouTubeClient<T>
    {
        private Windows.Web.Http.HttpClient windowsWebClient;

        public abstract Task<T[]> GetFeed();

        /// <summary>
        /// Makes this client's requests through the Windows web client, built with the filter
        /// from YouTube.GetFilterMethod.
        /// </summary>
        public void UseWindowsWebClient()
        {
            windowsWebClient = new Windows.Web.Http.HttpClient(YouTube.GetFilterMethod?.Invoke() ?? new HttpBaseProtocolFilter());
            if (YouTube.WebClient.DefaultRequestHeaders.Authorization != null)
                windowsWebClient.DefaultRequestHeaders.Add("Authorization", YouTube.WebClient.DefaultRequestHeaders.Authorization.ToString());
        }

        protected Task<string> GetString(string url)
        {
            if (windowsWebClient != null)
                return windowsWebClient.GetStringAsync(new Uri(url));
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
