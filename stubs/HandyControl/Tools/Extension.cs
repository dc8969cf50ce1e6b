// Stand-in for HandyControl.Tools.Extension: ForEach over any sequence (the program calls it on
// ObservableCollections).
using System;
using System.Collections.Generic;

namespace HandyControl.Tools.Extension
{
    public static class CollectionExtension
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
