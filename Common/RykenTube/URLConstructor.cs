using System;
using System.Collections.Generic;
using System.Linq;

namespace RykenTube
{
    /// <summary>
    /// A base address with key/value pairs, written "base?key=value&amp;key2=value2" with the values
    /// escaped, so a URLConstructor string can itself be a value of another.
    /// </summary>
    public class URLConstructor
    {
        private readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

        public string BaseAddress { get; set; }

        /// <summary>
        /// Parses a string of the form above; a string without "?" is all base address.
        /// </summary>
        public URLConstructor(string url)
        {
            int question = url.IndexOf('?');
            BaseAddress = question == -1 ? url : url.Substring(0, question);
            if (question == -1)
                return;
            foreach (var pair in url.Substring(question + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals == -1)
                    this[Uri.UnescapeDataString(pair)] = "";
                else
                    this[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }

        /// <summary>
        /// A missing key reads as null; setting a key replaces its value in place.
        /// </summary>
        public string this[string key]
        {
            get { return pairs.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault(); }
            set
            {
                int index = pairs.FindIndex(p => p.Key == key);
                if (index == -1)
                    pairs.Add(new KeyValuePair<string, string>(key, value));
                else
                    pairs[index] = new KeyValuePair<string, string>(key, value);
            }
        }

        public override string ToString()
        {
            if (pairs.Count == 0)
                return BaseAddress;
            return BaseAddress + "?" + string.Join("&", pairs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }
}
