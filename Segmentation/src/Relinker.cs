/*
 * Refines the parent links between one pyramid level and the level above it. Relink moves level
 * nodes to a neighbouring parent when that parent scores better. First, Articulation flags in
 * edgeSib every node whose removal would split the connected child set of its parent. Then Relink
 * makes up to ten passes, calling Reparent on each unflagged node that does not hold its parent's
 * whole area. Reparent gathers candidate parents from adjacent nodes and picks the lowest Score.
 * It then rewires the child and sibling lists, moves the area, recomputes the flags for both
 * parents and recomputes their area-weighted mean colours. The tree and candidate buffers are
 * scratch space that doubles in size whenever a search outgrows it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Segmentation
{
    public class Relinker
    {
        /// <summary>
        /// Scratch list of distinct candidate parents gathered by Reparent. Its length is
        /// maxCandidates.
        /// </summary>
        private int[] candidates;
        public int edgeLength = 0;
        private int edgeOffset;
        private int edgeOffsetNext;
        private int edgeSpan;
        private int height;
        private int maxCandidates = 100;

        private int maxTreeSize = 100;
        private int pixelOffset;
        private int pixelOffsetNext;
        private int pixelOffsetNext2;
        private int pixelSpan;
        private int pixelSpanNext;
        public Pyramid pyramid;
        public Pyramid referencePyramid;
        /// <summary>
        /// Parallel scratch arrays for the depth-first search in Articulation. tree holds node ids
        /// in visit order, treeParent holds the visit index of each node's search parent, and
        /// treeLow holds the lowest visit index reachable through back edges.
        /// </summary>
        private int[] tree;
        private int[] treeLow;
        private int[] treeParent;
        private int width;

        public Relinker(Builder builder)
        {
            pyramid = builder.pyramid;
            referencePyramid = builder.referencePyramid;

            width = pyramid.width;
            height = pyramid.height;
            edgeLength = pyramid.edgeLength;

            tree = new int[maxTreeSize];
            treeParent = new int[maxTreeSize];
            treeLow = new int[maxTreeSize];

            candidates = new int[maxCandidates];
        }

        /// <summary>
        /// Resets the flags for every node of the current level, then runs the search for every
        /// parent on the next level. When a parent's child set outgrows the buffers, the buffers
        /// grow and n-- repeats that same parent.
        /// </summary>
        private void Articulation()
        {
            for (int n = 0; n < pixelSpan; n++) pyramid.edgeSib[edgeOffset + n] = 0;
            for (int n = pixelOffsetNext; n < pixelOffsetNext2; n++)
                if (!Articulation(n))
                {
                    ExpandTree();
                    n--;
                }
        }

        /// <summary>
        /// Searches the children of parentNode depth first, following only edges whose other end
        /// has the same parent. It marks cut vertices with the lowest-index bookkeeping sketched
        /// below. It returns false, leaving flags partly written, when the visit count nears the
        /// buffer size. A parent with no child (-1) returns true without doing anything.
        /// </summary>
        private bool Articulation(int parentNode)
        {
            int root = pyramid.pixelChild[parentNode];
            if (root != -1)
            {
                int i = 0, j = 0, k = 0, f = 2 * edgeOffset, e = edgeOffset, h = 0;
                Stack stack = new Stack();
                stack.Push(new Point(root, -1));

                // A node can be pushed more than once before it is visited. The linear search
                // below skips any node already placed in tree.
                while (stack.Count > 0)
                {
                    if (h >= maxTreeSize - 1) return false;
                    Point coord = (Point) stack.Pop();
                    root = coord.X;
                    bool found = false;
                    for (int n = 0; n < h; n++)
                        if (tree[n] == root)
                        {
                            found = true;
                            break;
                        }

                    if (!found)
                    {
                        int parent = coord.Y;

                        // i, j and k always equal h here, so all three arrays are written at the
                        // new node's visit index h, and k - 1 refers to it below.
                        tree[i] = root;
                        treeParent[j] = parent;
                        treeLow[k] = h;
                        i++;
                        j++;
                        k++;
                        f = 2 * pyramid.edgeMap[root];

                        // Outgoing edges of root are stored as consecutive (from, to) pairs
                        // starting at 2 * edgeMap[root]. The scan stops at the first pair whose
                        // first entry is not root. Self-pairs are skipped.
                        while (f < 2 * edgeOffsetNext && pyramid.edgePair[f] == root)
                        {
                            if (pyramid.edgePair[f] != pyramid.edgePair[f + 1])
                            {
                                int child = pyramid.edgePair[f + 1];
                                int childIndex = -1;
                                if (pyramid.pixelParent[child] == parentNode)
                                {
                                    for (int n = 0; n < h; n++)
                                        if (tree[n] == child)
                                        {
                                            childIndex = n;
                                            break;
                                        }

                                    // An unvisited neighbour becomes a search child of this node.
                                    // A visited neighbour other than the search parent is a back
                                    // edge: it lowers treeLow for this node and for every ancestor
                                    // up to that neighbour.
                                    if (childIndex == -1 && (parent == -1 || child != tree[parent]))
                                    {
                                        stack.Push(new Point(child, h));
                                    }
                                    else if (parent == -1 || child != tree[parent])
                                    {
                                        treeLow[k - 1] = childIndex;
                                        for (int n = parent; n != childIndex; n = treeParent[n])
                                            if (treeLow[n] > childIndex)
                                                treeLow[n] = childIndex;
                                    }
                                }
                            }

                            f += 2;
                        }

                        // Incoming edges of root are listed in edgeReverse between
                        // edgeReverseMap[root] and edgeReverseMap[root + 1]. For these edges the
                        // neighbour is the first entry of the pair.
                        e = pyramid.edgeReverseMap[root];
                        while (e < pyramid.edgeReverseMap[root + 1])
                        {
                            f = 2 * pyramid.edgeReverse[e];
                            int child = pyramid.edgePair[f];

                            int childIndex = -1;
                            if (pyramid.pixelParent[child] == parentNode)
                            {
                                for (int n = 0; n < h; n++)
                                    if (tree[n] == child)
                                    {
                                        childIndex = n;
                                        break;
                                    }

                                if (childIndex == -1 && (parent == -1 || child != tree[parent]))
                                {
                                    stack.Push(new Point(child, h));
                                }
                                else if (parent == -1 || child != tree[parent])
                                {
                                    treeLow[k - 1] = childIndex;
                                    for (int n = parent; n != childIndex; n = treeParent[n])
                                        if (treeLow[n] > childIndex)
                                            treeLow[n] = childIndex;
                                }
                            }

                            e++;
                        }

                        h++;
                    }
                }

                // A non-root node whose search parent cannot reach above itself (low >= parent's
                // index) makes that parent a cut vertex. The root is a cut vertex only when it has
                // two or more search children. Flags are stored at edgeOffset + (node -
                // pixelOffset).
                int c = 0;
                for (int n = 1; n < h; n++)
                    if (treeParent[n] == 0)
                    {
                        c++;
                    }
                    else if (treeLow[n] >= treeParent[n])
                    {
                        int t = tree[treeParent[n]];
                        pyramid.edgeSib[edgeOffset + t - pixelOffset] = 1;
                    }

                if (c >= 2)
                {
                    int t = tree[0];
                    pyramid.edgeSib[edgeOffset + t - pixelOffset] = 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Mean absolute difference over three consecutive channel values. For example, (10,20,30)
        /// against (40,20,0) gives (30+0+30)/3 = 20.
        /// </summary>
        private double ColorDistance(int indPixelValue1, int indPixelValue2)
        {
            int r = pyramid.pixelValue[indPixelValue1] - pyramid.pixelValue[indPixelValue2];
            int g = pyramid.pixelValue[indPixelValue1 + 1] - pyramid.pixelValue[indPixelValue2 + 1];
            int b = pyramid.pixelValue[indPixelValue1 + 2] - pyramid.pixelValue[indPixelValue2 + 2];

            if (r < 0) r *= -1;
            if (g < 0) g *= -1;
            if (b < 0) b *= -1;

            double d = (r + g + b) / 3d;

            return d;
        }

        public void Dispose()
        {
            tree = null;
            treeParent = null;
            treeLow = null;
            candidates = null;

            referencePyramid = null;
            pyramid = null;
        }

        /// <summary>
        /// The old contents are discarded. Callers restart the search for the same parent after
        /// growing the buffers, so nothing needs copying.
        /// </summary>
        private void ExpandTree()
        {
            maxTreeSize *= 2;
            tree = new int[maxTreeSize];
            treeParent = new int[maxTreeSize];
            treeLow = new int[maxTreeSize];
        }

        /// <summary>
        /// Reads the node ranges of this level and the next from pixelLevelOffset. It needs the two
        /// levels above this one to exist. It returns false without changes when this level has
        /// more nodes than there are edgeSib slots from edgeOffset to edgeLength, since the flags
        /// are indexed from edgeOffset.
        /// </summary>
        public bool Relink(int level)
        {
            pixelOffset = pyramid.pixelLevelOffset[level];
            pixelOffsetNext = pyramid.pixelLevelOffset[level + 1];
            pixelOffsetNext2 = pyramid.pixelLevelOffset[level + 2];
            pixelSpan = pixelOffsetNext - pixelOffset;
            pixelSpanNext = pixelOffsetNext2 - pixelOffsetNext;
            edgeOffset = pyramid.edgeLevelOffset[level];
            edgeOffsetNext = pyramid.edgeLevelOffset[level + 1];
            edgeSpan = edgeOffsetNext - edgeOffset;
            if (pixelOffsetNext - pixelOffset > edgeLength - edgeOffset)
                return false;

            Articulation();

            // Passes stop early after one in which no node moved. A node is skipped when it is
            // flagged as a cut vertex or when its area equals its parent's area.
            bool swapped = true;
            for (int k = 0; k < 10 & swapped; k++)
            {
                swapped = false;
                for (int n = pixelOffset; n < pixelOffsetNext; n++)
                    if (pyramid.edgeSib[edgeOffset - pixelOffset + n] != 1
                        && pyramid.pixelArea[n] != pyramid.pixelArea[pyramid.pixelParent[n]]
                        && Reparent(n, false))
                        swapped = true;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the node was moved. When the candidate list fills, the method
        /// restarts itself with a doubled buffer and redoes the whole gather.
        /// </summary>
        private bool Reparent(int node, bool expandCandidates)
        {
            int n, j, m;
            double score, candidateScore;

            if (expandCandidates)
            {
                maxCandidates *= 2;
                candidates = new int[maxCandidates];
            }

            int oldParent = pyramid.pixelParent[node];
            int parent = 0, tcount = 0, n2 = 0;
            // Candidates are the current parents of neighbours reached through outgoing and then
            // incoming edges. The old parent and duplicates are left out.
            for (int i = 2 * pyramid.edgeMap[node]; i < 2 * edgeOffsetNext && pyramid.edgePair[i] == node; i += 2)
                if (pyramid.edgePair[i] != pyramid.edgePair[i + 1])
                {
                    int c = pyramid.edgePair[i + 1];
                    int p = pyramid.pixelParent[c];
                    if (p != oldParent)
                    {
                        bool found = false;

                        for (int m2 = 0; m2 < tcount; m2++)
                            if (candidates[m2] == p)
                            {
                                found = true;
                                break;
                            }

                        if (!found)
                        {
                            candidates[n2] = p;
                            tcount++;
                            if (tcount >= maxCandidates) return Reparent(node, true);
                            n2++;
                        }
                    }
                }

            for (int a = pyramid.edgeReverseMap[node]; a < pyramid.edgeReverseMap[node + 1]; a++)
            {
                n = 2 * pyramid.edgeReverse[a];
                int c = pyramid.edgePair[n];
                int p = pyramid.pixelParent[c];
                if (p != oldParent)
                {
                    bool found = false;

                    for (int m2 = 0; m2 < tcount; m2++)
                        if (candidates[m2] == p)
                        {
                            found = true;
                            break;
                        }

                    if (!found)
                    {
                        candidates[n2] = p;
                        n2++;
                        tcount++;
                        if (tcount >= maxCandidates) return Reparent(node, true);
                    }
                }
            }

            // A node whose neighbours all share its parent has nowhere to move.
            if (tcount <= 0) return false;

            parent = oldParent;
            score = Score(node, oldParent);
            n2 = 0;
            // Lower scores are better. A candidate wins only if it is strictly below the best so
            // far, so ties keep the old parent or the earlier candidate.
            for (int n3 = 0; n3 < tcount; n3++)
            {
                int c = candidates[n2];
                candidateScore = Score(node, c);
                if (candidateScore < score)
                {
                    parent = c;
                    score = candidateScore;
                }

                n2++;
            }

            if (parent == oldParent) return false;

            // The node is pushed to the head of its new parent's child list. It is then unlinked
            // from the old list, either by advancing the head or by walking to its predecessor.
            int oldFirstChild = pyramid.pixelChild[oldParent];
            int oldSibling = pyramid.pixelSib[node];
            j = 0;
            pyramid.pixelParent[node] = parent;

            int newSibling = pyramid.pixelChild[parent];
            pyramid.pixelChild[parent] = node;
            pyramid.pixelSib[node] = newSibling;

            if (oldFirstChild == node) pyramid.pixelChild[oldParent] = oldSibling;
            else
            {
                for (j = oldFirstChild; j != -1 && pyramid.pixelSib[j] != node; j = pyramid.pixelSib[j]) ;
                pyramid.pixelSib[j] = oldSibling;
            }

            pyramid.pixelArea[oldParent] -= pyramid.pixelArea[node];
            pyramid.pixelArea[parent] += pyramid.pixelArea[node];

            // Flags are cleared for both parents' children before the searches below write them
            // again.
            for (j = pyramid.pixelChild[oldParent]; j != -1; j = pyramid.pixelSib[j])
                pyramid.edgeSib[edgeOffset - pixelOffset + j] = 0;
            for (j = pyramid.pixelChild[parent]; j != -1; j = pyramid.pixelSib[j])
                pyramid.edgeSib[edgeOffset - pixelOffset + j] = 0;

            // As in Articulation(), a child set that outgrows the tree buffers doubles them and
            // is searched again.
            while (!Articulation(oldParent)) ExpandTree();
            while (!Articulation(parent)) ExpandTree();

            // Each parent's colour becomes the area-weighted mean of its children. For example, a
            // child of value 100 and area 3 plus a child of value 40 and area 1 give (300 + 40) /
            // 4 = 85. ulong sums keep large areas from overflowing.
            ulong tr = 0, tg = 0, tb = 0;

            for (j = pyramid.pixelChild[oldParent]; j != -1; j = pyramid.pixelSib[j])
            {
                tr += (ulong) pyramid.pixelValue[3 * j] * (ulong) pyramid.pixelArea[j];
                tg += (ulong) pyramid.pixelValue[3 * j + 1] * (ulong) pyramid.pixelArea[j];
                tb += (ulong) pyramid.pixelValue[3 * j + 2] * (ulong) pyramid.pixelArea[j];
            }

            // The skip rule in Relink keeps oldParent with some area after the move, so this
            // division never sees zero from that path.
            m = pyramid.pixelArea[oldParent];
            pyramid.pixelValue[3 * oldParent] = (ushort) (tr / (ulong) m);
            pyramid.pixelValue[3 * oldParent + 1] = (ushort) (tg / (ulong) m);
            pyramid.pixelValue[3 * oldParent + 2] = (ushort) (tb / (ulong) m);

            tr = 0;
            tg = 0;
            tb = 0;
            for (j = pyramid.pixelChild[parent]; j != -1; j = pyramid.pixelSib[j])
            {
                tr += (ulong) pyramid.pixelValue[3 * j] * (ulong) pyramid.pixelArea[j];
                tg += (ulong) pyramid.pixelValue[3 * j + 1] * (ulong) pyramid.pixelArea[j];
                tb += (ulong) pyramid.pixelValue[3 * j + 2] * (ulong) pyramid.pixelArea[j];
            }

            m = pyramid.pixelArea[parent];
            pyramid.pixelValue[3 * parent] = (ushort) (tr / (ulong) m);
            pyramid.pixelValue[3 * parent + 1] = (ushort) (tg / (ulong) m);
            pyramid.pixelValue[3 * parent + 2] = (ushort) (tb / (ulong) m);

            return true;
        }

        /// <summary>
        /// Blends, with equal weight, the area-weighted mean value of the node's edges toward the
        /// parent's children and the colour distance to the parent. For example, edges of value 10
        /// and 20, each with area 2, and a colour distance of 5 give 0.5*15 + 0.5*5 = 10.
        /// </summary>
        private double Score(int node, int parent)
        {
            double wa = 0.5;
            double a = 0;
            double c = 0;
            int area = 0;

            c = ColorDistance(3 * node, 3 * parent);

            int i = 2 * pyramid.edgeMap[node];
            while (i < 2 * edgeOffsetNext && pyramid.edgePair[i] == node)
            {
                if (pyramid.edgePair[i] != pyramid.edgePair[i + 1])
                {
                    int child = pyramid.edgePair[i + 1];
                    if (pyramid.pixelParent[child] == parent)
                    {
                        a += pyramid.edgeValue[i / 2] * pyramid.edgeArea[i / 2];
                        area += pyramid.edgeArea[i / 2];
                    }
                }

                i += 2;
            }

            for (i = pyramid.edgeReverseMap[node]; i < pyramid.edgeReverseMap[node + 1]; i++)
            {
                int n = 2 * pyramid.edgeReverse[i];

                int child = pyramid.edgePair[n];
                if (pyramid.pixelParent[child] == parent)
                {
                    a += pyramid.edgeValue[n / 2] * pyramid.edgeArea[n / 2];
                    area += pyramid.edgeArea[n / 2];
                }
            }

            // If no edge reaches a child of parent, area is 0 and a becomes NaN in double
            // arithmetic. A NaN score fails every < comparison in Reparent.
            a /= area;
            double result = wa * a + (1 - wa) * c;

            return result;
        }
    }
}
