using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using HomeBox2Client.Properties;

namespace HomeBox2Client
{
	/// <summary>
	/// JSON解析用拡張メソッド達
	/// </summary>
	public static class JTokenExtensions
	{
		/// <summary>
		/// JObjectから指定の値を取得する。
		/// </summary>
		/// <typeparam name="T">返却値の型</typeparam>
		/// <param name="jobj">JObject</param>
		/// <param name="name">JObjectのキー名</param>
		/// <param name="obj">キー名からの取得値</param>
		/// <returns>キー名が指定の値であればTrue、さもなくばＦａｌｓｅ</returns>
		public static bool TryGetValue<T>(this JToken jobj, string name, out T obj)
		{
			// A missing key gives default(T) and false; a value that cannot convert to T throws
			// here.
			var json = jobj[name];
			if (json == null)
			{
				obj = default(T);
				return false;
			}
			obj = json.ToObject<T>();
			return true;
		}
		/// <summary>
		/// 値が存在しない場合にはデフォルト値を発行する拡張メソッド
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="jobj"></param>
		/// <param name="name"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
		public static T TryGetValue<T>(this JToken jobj, string name, T defValue)
		{
			try
			{
				var json = jobj[name];
				if (json == null) return defValue;
				// Enum values are matched by exact member name, for example "Role"; anything else
				// falls back to ToObject.
				if (typeof(T).IsEnum)
				{
					foreach (T e in Enum.GetValues(typeof(T)))
					{
						var propName = e.ToString();
						if (json.ToString() == propName)
						{
							return e;
						}
					}
				}
				return json.ToObject<T>();
			}
			catch
			{
				// Any failure, including a conversion error, gives the default value instead of an
				// exception.
				return defValue;
			}
		}
		/// <summary>
		/// ＪＡｒｒａｙに列挙を一括追加するメソッド
		/// </summary>
		/// <param name="array"></param>
		/// <param name="objs"></param>
		public static void AddRange(this JArray array, System.Collections.IEnumerable objs)
		{
			foreach (var obj in objs)
			{
				array.Add(obj);
			}
		}
		/// <summary>
		/// 列挙をＪＡｒｒａｙに一括追加するメソッド
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public static JArray JArrayFromEnumerable(System.Collections.IEnumerable objs)
		{
			var array = new JArray();
			array.AddRange(objs);
			return array;
		}
		/// <summary>
		/// ＪＳＯＮオブジェクトをマージする。
		/// </summary>
		/// <param name="json"></param>
		/// <param name="marged"></param>
		/// <returns></returns>
		public static JObject Marge(this JObject json, JObject marged)
		{
			// Keys present in both objects make Add throw rather than overwrite.
			JObject margedJson = new JObject(json);
			foreach (var item in marged)
			{
				margedJson.Add(item.Key, item.Value);
			}
			return margedJson;
		}
	}

}
