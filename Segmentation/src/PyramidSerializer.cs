using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Segmentation
{
    /// <summary>
    /// Static class that serializes pyramids.
    /// </summary>
    public static class PyramidSerializer
    {
        /// <summary>
        /// Function to read serialized pyramid
        /// </summary>
        /// <param name="fileName"> File path of serialized pyramid. </param>
        /// <returns> Serialized pyramid. </returns>
        public static PyramidSerializable Read(string fileName)
        {
            FileInfo info = new FileInfo(fileName);
            // File.Open sits before the try, so a missing or locked file throws here and there is
            // no stream to close.
            Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            BinaryFormatter formatter = new BinaryFormatter();
            // Type lookup during deserialization goes through SaveFileBinder.
            formatter.Binder = new SaveFileBinder();

            // Failures propagate to the caller, unlike SegmentatorSerializer.Read. The finally
            // block only guarantees the stream is closed.
            try
            {
                // Creating serializable class.
                PyramidSerializable serializable = (PyramidSerializable)formatter.Deserialize(stream);

                // Returning serialized class.
                return serializable;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Function to save serialized pyramid.
        /// </summary>
        /// <param name="pyr"> Serializable pyramid. </param>
        /// <param name="fileName"> Filepath to store serialized
        /// pyramid. </param>
        public static void Save(PyramidSerializable pyr, string fileName)
        {
            // Storing pyramid.
            Stream stream = File.Open(fileName, FileMode.Create);
            // FileMode.Create above truncates any existing file before serialization starts.
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(stream, pyr);
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
