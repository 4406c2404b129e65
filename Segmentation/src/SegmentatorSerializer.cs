using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Segmentation
{
    /// <summary>
    /// Static class that serializes segmentators.
    /// </summary>
    public static class SegmentatorSerializer
    {
        /// <summary>
        /// Function to read serialized segmentator
        /// </summary>
        /// <param name="fileName"> File path of serialized segmentator. </param>
        /// <returns> Serialized segmentator, if it can be read.
        /// Otherwise, returns null. </returns>
        public static SegmentatorSerializable Read(string fileName)
        {
            FileInfo info = new FileInfo(fileName);
            // File.Open is outside the try, so a missing file still throws instead of returning
            // null.
            Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            BinaryFormatter formatter = new BinaryFormatter();
            // Type lookup during deserialization goes through SaveFileBinder.
            formatter.Binder = new SaveFileBinder();

            // Any failure while deserializing, including InvalidCastException from a stream
            // holding another type, yields null instead of an exception. Callers must check for
            // null.
            try
            {
                // Creating serializable class.
                SegmentatorSerializable serializable =
                    (SegmentatorSerializable)formatter.Deserialize(stream);
                stream.Close();
                stream.Dispose();

                // Returning serialized class.
                return serializable;
            }
            catch
            {
                // Unreadable file, closing it and returning nothing.
                stream.Close();
                stream.Dispose();

                return null;
            }
        }

        /// <summary>
        /// Function to save serialized Segmentator.
        /// </summary>
        /// <param name="segmentator"> Serializable Segmentator. </param>
        /// <param name="fileName"> Filepath to store serialized
        /// segmentator. </param>
        public static void Save(SegmentatorSerializable segmentator, string fileName)
        {
            // Storing segmentator.
            Stream stream = File.Open(fileName, FileMode.Create);
            // FileMode.Create above truncates any existing file before writing.
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(stream, segmentator);
            }
            finally
            {
                stream.Close();
                stream.Dispose();
            }
        }
    }
}
