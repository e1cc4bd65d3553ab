/*
 * Copies a NameValueCollection into a dictionary and skips null keys; a key with several values
 * gets them comma-joined.
 */
using System.Collections.Specialized;

namespace hamyar.Extenstions;

public static class NameValueCollectionExtensions
{
    public static IDictionary<string, object> ToDictionary(this NameValueCollection collection)
    {
        return collection.AllKeys.Where(key => key != null).ToDictionary(key => key!, key => (object)collection[key]!);
    }
}
