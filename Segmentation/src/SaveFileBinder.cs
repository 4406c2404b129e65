using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using Bubbler;
using Coloring;
using Sketcher;

namespace Segmentation
{
    /// <summary>
    /// Lets PyramidSerializer and SegmentatorSerializer read back only the types that a saved
    /// pyramid or segmentator is made of. Any other type named in a file ends in a
    /// SerializationException before it is made.
    /// </summary>
    sealed class SaveFileBinder : SerializationBinder
    {
        private static readonly Type[] allowed = new Type[] {
            typeof(SegmentatorSerializable), typeof(PyramidSerializable), typeof(GroupSerializable),
            typeof(SketchSerializable), typeof(HysteresisSerializable), typeof(LineSerializable),
            typeof(ColorerSerializable), typeof(Colorer.FillType), typeof(BubbleSerializable),
            typeof(Shape.Letter), typeof(ArrayList), typeof(string), typeof(Point), typeof(Color),
            typeof(Bitmap), typeof(Font), typeof(FontStyle), typeof(GraphicsUnit) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, and IsAllowed rejects null.
            Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (!IsAllowed(type))
                throw new SerializationException("Unexpected type in save file: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type == null)
                return false;
            // Arrays are checked by their element type, so int[] and ushort[] pass.
            while (type.IsArray)
                type = type.GetElementType();
            return type.IsPrimitive || Array.IndexOf(allowed, type) >= 0;
        }
    }
}
