/*
 * Turns objects into bytes or Base64 text with BinaryFormatter and back again, and offers two
 * string cutters that consume part of a ref string around a key. A null object gives a null
 * result, and each decoder expects input made by its matching encoder.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

public class valvatecCryptography 
{ 
	public static byte[] ObjectToByteArray(object obj)
	{
		if (obj == null)
			return null;
		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		bf.Serialize(ms, obj);
		return ms.ToArray();
	}

	public static string ObjectToBinary(object obj)
	{
		if (obj == null)
			return null;

		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		bf.Serialize(ms, obj);

		string data = string.Empty;
		// Base64 turns the serialized bytes into text that can be stored as a string.
		data = Convert.ToBase64String(ms.ToArray());
		return data;
	}

	public static object ByteArrayToObject(byte[] arrBytes)
	{
		MemoryStream memStream = new MemoryStream();
		BinaryFormatter binForm = new BinaryFormatter();
		memStream.Write(arrBytes, 0, arrBytes.Length);
		// The position is rewound because writing left it at the end, where deserializing would
		// find no data.
		memStream.Seek(0, SeekOrigin.Begin);
		object obj = (object)binForm.Deserialize(memStream);

		return obj;
	}
		
	public static object BinaryToObject(string _string)
	{
		byte[] buffer		= Convert.FromBase64String(_string);
		MemoryStream stream	= new MemoryStream();
		BinaryFormatter bf	= new BinaryFormatter();

		stream.Write(buffer, 0, buffer.Length);
		stream.Seek(0, SeekOrigin.Begin);

		object result		= bf.Deserialize(stream);

		return result;
	}

	public static string CutStrBeforeKey(ref string strText, string strKey)
	{
		// 剪切strKey之前的字符
		string strResult = string.Empty;

		int tIndex = strText.IndexOf(strKey);
		// Example: text "a=b" with key "=" returns "a" and leaves "b". With the key absent, the
		// whole text is returned and strText is emptied.
		if(tIndex < 0)
		{
			strResult = strText;
			strText = string.Empty;
		}
		else
		{
			strResult = strText.Substring(0, tIndex);
			strText = strText.Remove(0, tIndex + strKey.Length);
		}

		return strResult;
	}
	public static string CutStrAfterKey(ref string strText, string strKey)
	{
		// 剪切strKey之后的字符
		string strResult = string.Empty;

		// Example: text "a=b" with key "=" returns "b" and leaves "a". With the key absent,
		// strText is left unchanged.
		int tIndex = strText.IndexOf(strKey);
		if(tIndex < 0)
		{
			// 找不到strKey，返回空
			return string.Empty;
		}

		int tLength1 = strKey.Length;
		int tLength2 = strText.Length;
		// The start skips the key itself, and the length runs to the end of the text.
		strResult = strText.Substring(tIndex + tLength1, tLength2 - tIndex - tLength1);
		// Removes the key together with everything after it, so only the part before the key
		// remains.
		strText = strText.Remove(tIndex, tLength2 - tIndex);

		return strResult;
	}
}
