/*
 * Writes a DataSerializable to a file with BinaryFormatter and reads one back from a file or a
 * stream. Both readers install typeconvertor as the binder. The binder maps the TutorialWriter
 * type name onto this assembly's DataSerializable, and it throws for any type outside a short list
 * before that type is returned to the formatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Drawing;
using System.Reflection;
namespace Tutorial
{
    //converts datasrializables into streams or from streams for writing files or reading files
    public static class DataSerializer
    {
        public static DataSerializable Read(Stream stream)
        {
            BinaryFormatter b = new BinaryFormatter();
            b.Binder = new typeconvertor();
            // The finally block closes the caller's stream even when deserialization throws, so
            // the stream can't be reused after the call.
            try
            {
                DataSerializable data = (DataSerializable)b.Deserialize(stream);
                return data;
            }
            finally
            {
                stream.Close();
                stream.Dispose();
            }
        }
        public static DataSerializable Read(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            BinaryFormatter b = new BinaryFormatter();
            b.Binder = new typeconvertor();
            try
            {
                DataSerializable data = (DataSerializable)b.Deserialize(stream);
                return data;
            }
            finally
            {
                stream.Close();
                stream.Dispose();
            }
        }
        
        public static void Save(DataSerializable data, string fileName)
        {
            Stream stream = File.Open(fileName, FileMode.Create);
            BinaryFormatter b = new BinaryFormatter();
            // Save installs no binder, so the file records this assembly's own type name.
            b.Serialize(stream, data);
            stream.Close();
            stream.Dispose();

        }
    }
    sealed class typeconvertor : SerializationBinder
    {
        //since tutoriallwriter and this program are in fact the same, they need a type converter when serializing or deserializing the DataSerializable class
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only this exact pair of assembly and type names is rewritten; any other name is
            // resolved as given.
            if (assemblyName == "TutorialWriter, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null" && typeName == "TutorialWriter.DataSerializable")
            {
                assemblyName = Assembly.GetExecutingAssembly().FullName;
                typeName = "Tutorial.DataSerializable";
            }
            // Type.GetType returns null for a name it can't resolve, and IsAllowed turns that into
            // a SerializationException.
            Type currentType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (!IsAllowed(currentType))
                throw new SerializationException("Unexpected type in data file: " + typeName);
            return currentType;
        }

        //only the types a recorded session is made of may be read back
        private static bool IsAllowed(Type type)
        {
            if (type == null)
                return false;
            // Arrays are unwrapped to their element type, so e.g. Point[] and int[] pass while
            // object[] does not.
            while (type.IsArray)
                type = type.GetElementType();
            return type == typeof(DataSerializable)
                || type == typeof(Point)
                || type == typeof(Rectangle)
                || type == typeof(string)
                || type.IsPrimitive;
        }
    }
}
