/*
 * Reads JSON from a UTF-8 file or from a string with date parsing turned off, and builds a JArray
 * from any sequence.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace HomeBox2Client
{
	/// <summary>
	/// ＪＳＯＮトークンに関する色々なメソッド集
	/// </summary>
	public static class JTokenHelper
	{
		/// <summary>
		/// ファイルをＪＳＯＮオブジェクトとして読み込む
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns></returns>
		public static JToken JObjectFromFile(string fileName)
		{
			// ReadAllText throws if the file cannot be read, and nothing here catches that.
			var data = System.IO.File.ReadAllText(fileName, Encoding.UTF8);
			return ParseNoDateParse(data);
		}

		/// <summary>
		/// 日付として認識しない設定でJSON文字列を解析する
		/// </summary>
		/// <param name="json">JSONデータ</param>
		/// <returns></returns>
		public static JToken ParseNoDateParse(string json)
		{
			// With DateParseHandling.None, strings that look like dates stay strings instead of
			// becoming DateTime values.
			return (JToken)JsonConvert.DeserializeObject(
					   json,
					   new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }
				   );
		}
		/// <summary>
		/// 列挙をＪＡｒｒａｙに変換する
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public static JArray JArrayFromEnumerable(System.Collections.IEnumerable objs)
		{
			var array = new JArray();
			// AddRange is the JArray extension that adds each element in enumeration order.
			array.AddRange(objs);
			return array;
		}
	}
}
