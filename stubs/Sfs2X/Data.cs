// Replacement for the SmartFoxServer 2X client's data objects: typed keys and values, JSON, and the
// binary form that the client replacement and the server stand-in send each other.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        void PutUtfString(string key, string value);
        void PutInt(string key, int value);
        void PutFloat(string key, float value);
        void PutBool(string key, bool value);
        void PutByteArray(string key, ByteArray value);
        void PutSFSObject(string key, ISFSObject value);
        string GetUtfString(string key);
        int GetInt(string key);
        float GetFloat(string key);
        bool GetBool(string key);
        ByteArray GetByteArray(string key);
        ISFSObject GetSFSObject(string key);
        string[] GetKeys();
        bool ContainsKey(string key);
        string ToJson();
    }

    public class SFSObject : ISFSObject
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public void PutUtfString(string key, string value) => data[key] = value;
        public void PutInt(string key, int value) => data[key] = value;
        public void PutFloat(string key, float value) => data[key] = value;
        public void PutBool(string key, bool value) => data[key] = value;
        public void PutByteArray(string key, ByteArray value) => data[key] = value;
        public void PutSFSObject(string key, ISFSObject value) => data[key] = value;

        // A missing key gives null, or 0 and false; numbers convert, as JSON does not keep int and float apart.
        public string GetUtfString(string key) => data.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key) => data.TryGetValue(key, out var v) && v is IConvertible ? Convert.ToInt32(v) : 0;
        public float GetFloat(string key) => data.TryGetValue(key, out var v) && v is IConvertible ? Convert.ToSingle(v) : 0;
        public bool GetBool(string key) => data.TryGetValue(key, out var v) && v is bool b && b;
        public ByteArray GetByteArray(string key) => data.TryGetValue(key, out var v) ? v as ByteArray : null;
        public ISFSObject GetSFSObject(string key) => data.TryGetValue(key, out var v) ? v as ISFSObject : null;
        public string[] GetKeys() => data.Keys.ToArray();
        public bool ContainsKey(string key) => data.ContainsKey(key);

        public string ToJson()
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream)) Write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (var p in data)
            {
                w.WritePropertyName(p.Key);
                switch (p.Value)
                {
                    case string s: w.WriteStringValue(s); break;
                    case int i: w.WriteNumberValue(i); break;
                    case float f: w.WriteNumberValue(f); break;
                    case bool b: w.WriteBooleanValue(b); break;
                    case ByteArray a: w.WriteBase64StringValue(a.Bytes); break;
                    case SFSObject o: o.Write(w); break;
                    default: w.WriteNullValue(); break;
                }
            }
            w.WriteEndObject();
        }

        public static SFSObject NewFromJsonData(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return FromJson(doc.RootElement);
        }

        static SFSObject FromJson(JsonElement e)
        {
            var obj = new SFSObject();
            foreach (var p in e.EnumerateObject())
            {
                var v = p.Value;
                obj.data[p.Name] = v.ValueKind switch
                {
                    JsonValueKind.String => v.GetString(),
                    JsonValueKind.Number => v.TryGetInt32(out int i) ? i : (object)v.GetSingle(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Object => FromJson(v),
                    _ => null,
                };
            }
            return obj;
        }

        /// <summary>The binary form, each value with its type.</summary>
        public byte[] ToBinary()
        {
            using var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream)) Write(w);
            return stream.ToArray();
        }

        void Write(BinaryWriter w)
        {
            w.Write(data.Count);
            foreach (var p in data)
            {
                w.Write(p.Key);
                switch (p.Value)
                {
                    case string s: w.Write((byte)1); w.Write(s); break;
                    case int i: w.Write((byte)2); w.Write(i); break;
                    case float f: w.Write((byte)3); w.Write(f); break;
                    case bool b: w.Write((byte)4); w.Write(b); break;
                    case ByteArray a: w.Write((byte)5); w.Write(a.Bytes.Length); w.Write(a.Bytes); break;
                    case SFSObject o: w.Write((byte)6); o.Write(w); break;
                    default: w.Write((byte)0); break;
                }
            }
        }

        public static SFSObject NewFromBinaryData(byte[] bytes)
        {
            using var r = new BinaryReader(new MemoryStream(bytes));
            return Read(r);
        }

        static SFSObject Read(BinaryReader r)
        {
            var obj = new SFSObject();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = r.ReadString();
                obj.data[key] = r.ReadByte() switch
                {
                    1 => r.ReadString(),
                    2 => r.ReadInt32(),
                    3 => r.ReadSingle(),
                    4 => r.ReadBoolean(),
                    5 => new ByteArray(r.ReadBytes(r.ReadInt32())),
                    6 => Read(r),
                    _ => (object)null,
                };
            }
            return obj;
        }
    }
}

namespace Sfs2X.Util
{
    public class ByteArray
    {
        public byte[] Bytes { get; private set; }
        public ByteArray(byte[] bytes) { Bytes = bytes ?? new byte[0]; }
    }

    public class ConfigData
    {
        public string Host = "127.0.0.1";
        public int Port = 9933;
        public string Zone;
    }

    /// <summary>One message on the wire: its length, then the object's binary form.</summary>
    public static class Wire
    {
        public static void Write(Stream stream, Entities.Data.SFSObject message)
        {
            var bytes = message.ToBinary();
            lock (stream)
            {
                stream.Write(BitConverter.GetBytes(bytes.Length));
                stream.Write(bytes);
            }
        }

        /// <summary>The next message, or null when the other side has gone.</summary>
        public static Entities.Data.SFSObject Read(Stream stream)
        {
            var head = new byte[4];
            if (!Fill(stream, head)) return null;
            var body = new byte[BitConverter.ToInt32(head)];
            return Fill(stream, body) ? Entities.Data.SFSObject.NewFromBinaryData(body) : null;
        }

        static bool Fill(Stream stream, byte[] buffer)
        {
            try
            {
                stream.ReadExactly(buffer);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
