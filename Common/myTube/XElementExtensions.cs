using System.Xml.Linq;

namespace myTube
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Writes the flag as an attribute, "True" or "False".
        /// </summary>
        public static void SetBool(this XElement element, string name, bool value)
        {
            element.SetAttributeValue(name, value);
        }
    }
}
