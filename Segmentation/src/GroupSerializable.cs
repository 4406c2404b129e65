using System;
using System.Collections;

namespace Segmentation
{
    /// <summary>
    /// Group serializable class.
    /// </summary>
    [Serializable]
    public class GroupSerializable
    {
        // Public fields

        public float groupValue0;
        public float groupValue1;
        public float groupValue2;
        public ArrayList nodes; // Nodes in group

        /// <summary>
        /// Constructor for serializable class.
        /// </summary>
        /// <param name="group"> Group class. </param>
        /// <param name="id"> Id for Group. </param>
        public GroupSerializable(Group group, int id)
        {
            // The node list is cloned, so later changes to the group's own list do not alter what
            // is serialized. The node objects themselves are still shared.
            nodes = (ArrayList)group.nodes.Clone();
            groupValue0 = group.groupValue0;
            groupValue1 = group.groupValue1;
            groupValue2 = group.groupValue2;
        }
    }
}
