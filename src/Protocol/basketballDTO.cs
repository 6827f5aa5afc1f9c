// The game protocol: the protobuf-net model that reads and writes the messages (over protobuf-net's runtime model).
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.IO;

namespace soccer
{
    public static class basketballDTO
    {
        private static readonly RuntimeTypeModel model = RuntimeTypeModel.Default;

        public static void Serialize(Stream dest, object value)
        {
            model.Serialize(dest, value);
        }

        public static object Deserialize(Stream source, object value, Type type)
        {
            return model.Deserialize(source, value, type);
        }

        public static void SerializeWithLengthPrefix(Stream dest, object value, Type type, PrefixStyle style, int fieldNumber)
        {
            model.SerializeWithLengthPrefix(dest, value, type, style, fieldNumber);
        }

        public static object DeserializeWithLengthPrefix(Stream source, object value, Type type, PrefixStyle style, int fieldNumber)
        {
            return model.DeserializeWithLengthPrefix(source, value, type, style, fieldNumber);
        }
    }
}
