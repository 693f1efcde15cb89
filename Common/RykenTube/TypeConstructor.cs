using System;

namespace RykenTube
{
    /// <summary>
    /// Names a client type of this library and the string properties to set on it, written as a
    /// URLConstructor: "RykenTube.RSSUploadsClient?UserId=UC...".
    /// </summary>
    public class TypeConstructor
    {
        private readonly URLConstructor url;

        public TypeConstructor(Type type)
        {
            url = new URLConstructor(type.FullName);
        }

        private TypeConstructor(URLConstructor url)
        {
            this.url = url;
        }

        public string this[string property]
        {
            get { return url[property]; }
            set { url[property] = value; }
        }

        public static TypeConstructor FromString(string str)
        {
            return new TypeConstructor(new URLConstructor(str));
        }

        /// <summary>
        /// Creates the named type and sets its properties; an unknown type gives null.
        /// </summary>
        public object Construct()
        {
            var type = typeof(TypeConstructor).Assembly.GetType(url.BaseAddress);
            if (type == null)
                return null;
            var instance = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                var value = url[property.Name];
                if (value != null && property.PropertyType == typeof(string) && property.CanWrite)
                    property.SetValue(instance, value);
            }
            return instance;
        }

        public override string ToString()
        {
            return url.ToString();
        }
    }
}
