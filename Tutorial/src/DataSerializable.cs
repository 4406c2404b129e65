/*
 * Holds one recorded session as parallel arrays, one entry per sample: time, pointer position,
 * click flags, a prompt number and a rectangle. It is marked serializable for DataSerializer, and
 * a second constructor builds it from space-separated text lines instead.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;

namespace Tutorial
{
    //used to hold a clasroom daata before writing to a file or reading from a file.
    [Serializable]
    public class DataSerializable
    {
        public int[] times;
        public short[] prompts;
        public Rectangle[] rectangles;
        public Point[] coords;
        public bool[] lclicks;
        public bool[] rclicks;
        public DataSerializable() { }

        //reads a serializable from a stream reader - the format is fairy unimportant at this point.
        public DataSerializable(StreamReader streamReader)
        {
            // The arrays are sized by line count, so a trailing newline leaves a last entry with
            // default values; blank lines are skipped and keep those defaults.
            string[] contents = streamReader.ReadToEnd().Split('\n');
            times = new int[contents.Length];
            rectangles = new Rectangle[contents.Length];
            coords = new Point[contents.Length];
            lclicks = new bool[contents.Length];
            rclicks = new bool[contents.Length];
            prompts = new short[contents.Length];
            for (int i = 0; i < contents.Length; i++)
            {
                if ((contents[i] != null) && (contents[i] != ""))
                {
                    // The fields are time, x, y, click code, prompt and optionally x, y, width,
                    // height; e.g. "120 40 60 1 3" gives lclicks true, rclicks false and an empty
                    // rectangle.
                    string[] curr = contents[i].Split(' ');
                    times[i] = (int.Parse(curr[0]));
                    coords[i] = new Point(int.Parse(curr[1]), int.Parse(curr[2]));
                    if (curr[3] == "1")
                    {
                        lclicks[i] = true;
                    } else
                        lclicks[i] = false;
                    if (curr[3] == "2")
                    {
                        rclicks[i] = true;
                    } else
                    {
                        rclicks[i] = false;
                    }
                    prompts[i] = (short.Parse(curr[4]));
                    if (curr.Length >= 9)
                        rectangles[i] = new Rectangle(int.Parse(curr[5]), int.Parse(curr[6]), int.Parse(curr[7]), int.Parse(curr[8]));
                    else
                        rectangles[i] = new Rectangle(0, 0, 0, 0);
                }
            }
        }
    }
}
