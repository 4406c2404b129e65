/*
 * Records one reversible edit to the groups held by a Pyramid, and applies or reverts it. For
 * types 0, 1 and 3, Do voids every group listed in oldGroups and then updates every group in
 * newGroups; Undo does the opposite. For type 2, Do saves the group's current channel values in
 * oldColor before writing newColor, and Undo writes oldColor back. The done flag shows whether the
 * edit is currently applied.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Segmentation
{
    public class Record
    {
        public bool done = false;
        public int groupId;
        public int level;
        public Color newColor;
        public ArrayList newGroups;
        public Color oldColor;
        public ArrayList oldGroups;
        private Pyramid pyr;
        public int type;

        /// <summary>
        /// Builds a recolouring record with type fixed at 2. oldColor stays unset until Do fills
        /// it, so Undo only restores a real colour after Do has run.
        /// </summary>
        public Record(Pyramid pyr, int groupId, int level, Color newColor)
        {
            this.pyr = pyr;
            this.groupId = groupId;
            this.newColor = newColor;

            this.type = 2;

            this.level = level;
        }

        /// <summary>
        /// Builds a record that swaps sets of group indices in pyr.groups. groupId is set to -1
        /// because only the type 2 path reads it.
        /// </summary>
        public Record(Pyramid pyr, int type, int level, ArrayList oldGroups, ArrayList newGroups)
        {
            this.pyr = pyr;
            this.oldGroups = oldGroups;
            this.newGroups = newGroups;
            this.type = type;

            this.level = level;
            this.groupId = -1;
        }

        /// <summary>
        /// Clears both index lists and drops the pyramid link. After this, Do and Undo cannot run
        /// for any type, because both read pyr.
        /// </summary>
        public void Dispose()
        {
            if (oldGroups != null)
            {
                oldGroups.Clear();
                oldGroups = null;
            }

            if (newGroups != null)
            {
                newGroups.Clear();
                newGroups = null;
            }

            pyr = null;
        }

        public void Do(bool redo)
        {
            if (type == 0 || type == 1 || type == 3)
            {
                for (int j = 0; j < oldGroups.Count; j++)
                {
                    int n = (int) oldGroups[j];
                    ((Group) pyr.groups[n]).Void();
                }

                for (int j = 0; j < newGroups.Count; j++)
                {
                    int n = (int) newGroups[j];
                    ((Group) pyr.groups[n]).Update();
                }
            }
            else if (type == 2)
            {
                Group g = (Group) pyr.groups[groupId];

                // Each channel is rounded to the nearest integer before Color.FromArgb, which
                // throws ArgumentException if a rounded value falls outside 0 to 255.
                oldColor = Color.FromArgb((int) Math.Round(g.groupValue0), (int) Math.Round(g.groupValue1),
                    (int) Math.Round(g.groupValue2));
                g.groupValue0 = newColor.R;
                g.groupValue1 = newColor.G;
                g.groupValue2 = newColor.B;
            }

            done = true;
        }

        public void Undo()
        {
            if (type == 0 || type == 1 || type == 3)
            {
                for (int j = 0; j < newGroups.Count; j++)
                {
                    int n = (int) newGroups[j];
                    ((Group) pyr.groups[n]).Void();
                }

                for (int j = 0; j < oldGroups.Count; j++)
                {
                    int n = (int) oldGroups[j];
                    ((Group) pyr.groups[n]).Update();
                }
            }
            else if (type == 2)
            {
                Group g = (Group) pyr.groups[groupId];
                g.groupValue0 = oldColor.R;
                g.groupValue1 = oldColor.G;
                g.groupValue2 = oldColor.B;
            }

            done = false;
        }
    }
}
