using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SPACommon
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// A serializable copy; null stays null.
        /// </summary>
        public static SerializableDictionary<TKey, TValue> ToSerializableDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? null : new SerializableDictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// The share of total the value is, as a fraction (0.5 for half); 0 when total is 0.
        /// </summary>
        public static decimal Percent(this decimal value, int total)
        {
            return total == 0 ? 0 : value / total;
        }

        /// <summary>
        /// The type, message and stack of the exception and of each inner one.
        /// </summary>
        public static string ToFormattedExceptionString(this Exception exception)
        {
            StringBuilder text = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                text.AppendLine(e.GetType().FullName + ": " + e.Message);
                text.AppendLine(e.StackTrace);
            }
            return text.ToString();
        }

        public static void Upsert<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
