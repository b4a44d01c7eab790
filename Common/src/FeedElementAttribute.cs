/*
 * Names, on a property, the feed element the property's value is mapped from.
 */
using System;

namespace Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class FeedElementAttribute : Attribute
    {
        public FeedElementAttribute(string elementName)
        {
            ElementName = elementName;
        }

        public string ElementName { get; private set; }
    }
}
