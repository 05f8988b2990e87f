/*
 * Exposes GMap.NET's MemoryCache through IIFWTileCache by calling its non-public tile methods
 * through reflection. The static constructor resolves the internal RawTile type and the three
 * methods once. Each call then builds a RawTile from provider, point and zoom as the key, and
 * tileUri is ignored.
 */
using System;
using System.Reflection;
using GMap.NET;
using GMap.NET.CacheProviders;

namespace SellaNex.Maps.Controls.GreatMaps.Cache
{
	public class IFWMemoryTileCache : MemoryCache, IIFWTileCache
	{
		private const string s_strGetTileFromMemoryCacheMethodName = "GetTileFromMemoryCache";
		private const string s_strAddTileToMemoryCacheMethodName = "AddTileToMemoryCache";
		private const string s_strRemoveOverloadMethodName = "RemoveOverload";
		/// <summary>
		/// Internal GMap.NET type used as the cache key, looked up in the assembly that defines
		/// MemoryCache.
		/// </summary>
		private const string s_strRawTileTypeName = "GMap.NET.Internals.RawTile";

		private static readonly MethodInfo s_refReflectedGetTileFromMemoryCache;
		private static readonly MethodInfo s_refReflectedAddTileToMemoryCache;
		private static readonly MethodInfo s_refReflectedRemoveOverload;
		private static readonly Type s_refRawTileType;

		static IFWMemoryTileCache()
		{
			var pMemoryCacheType = typeof(MemoryCache);
			s_refRawTileType = pMemoryCacheType.Assembly.GetType(s_strRawTileTypeName);
			s_refReflectedGetTileFromMemoryCache = pMemoryCacheType.GetMethod(s_strGetTileFromMemoryCacheMethodName, BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);
			s_refReflectedAddTileToMemoryCache = pMemoryCacheType.GetMethod(s_strAddTileToMemoryCacheMethodName, BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);
			s_refReflectedRemoveOverload = pMemoryCacheType.GetMethod(s_strRemoveOverloadMethodName, BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);
		}

		/// <summary>
		/// Any failure, including a type or method the lookup did not find, is swallowed and the
		/// tile is simply not cached.
		/// </summary>
		public void AddTileToMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom, byte[] data)
		{
			try
			{
				var pRawTile = Activator.CreateInstance(s_refRawTileType, providerId, new GPoint(x, y), zoom);
				s_refReflectedAddTileToMemoryCache.Invoke(this, new object[] {pRawTile, data});
			}
			catch
			{
			}
		}

		/// <summary>
		/// A miss gives null through the cast; exceptions are written to debug output and also give
		/// null.
		/// </summary>
		public byte[] GetTileFromMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom)
		{
			try
			{
				var pRawTile = Activator.CreateInstance(s_refRawTileType, providerId, new GPoint(x, y), zoom);
				var pCachedTile = s_refReflectedGetTileFromMemoryCache.Invoke(this, new object[] {pRawTile});
				return (byte[])pCachedTile;
			}
			catch (Exception pError)
			{
				System.Diagnostics.Debug.WriteLine(pError);
			}

			return null;
		}

		/// <summary>
		/// Delegates trimming to the base cache's non-public method and ignores any error.
		/// </summary>
		public void RemoveOverload()
		{
			try
			{
				s_refReflectedRemoveOverload.Invoke(this, null);
			}
			catch
			{
			}
		}
	}
}
