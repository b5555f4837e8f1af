/*
 * Picks random elements by sorting the source on a fresh Guid key for each element and taking the
 * first ones.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Utility
{
	static public class LinqRandomsExtensions
	{
		public static IEnumerable<T> Randoms<T>(this IEnumerable<T> source, int count)
		{
			return source.OrderBy(t => Guid.NewGuid()).Take(count);
		}

		public static T Random<T>(this IEnumerable<T> source)
		{
			// First throws on an empty source; RandomOrDefault returns default instead.
			return source.Randoms(1).First();
		}

		public static T RandomOrDefault<T>(this IEnumerable<T> source)
		{
			return source.Randoms(1).FirstOrDefault();
		}

		public static IEnumerable<T> Radomized<T>(this IEnumerable<T> source)
		{
			// Enumerates the source twice, once to count it and once to shuffle it.
			return source.Randoms(source.Count());
		}
	}
}
