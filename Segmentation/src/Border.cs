/*
 * Builds the outline of one pixel group as closed loops of boundary pieces, then sorts those loops
 * into outer boundaries and holes. Compute walks every edge stored for the group's pixels through
 * the pyramid's edge tree. Base-level edges whose two pixels lie in different groups go into one
 * Block per neighbouring group; the border with the larger group id creates a pair's block and the
 * other border reuses that same object. The blocks' pieces are chained end to start into
 * assemblies, and gaps are bridged along the image frame with RectPath, which follows the same
 * clockwise walk (Y growing downward) that RectDist measures. Each assembly's total turning sets
 * its external flag, and a full-frame loop is appended when the holes cannot be placed inside an
 * external loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Segmentation
{
    /// <summary>
    /// Holds the per-group results of Compute; the Borders collection supplies the shared pyramid,
    /// the frame size and the list in which other borders are looked up by group id.
    /// </summary>
    public class Border
    {
        /// <summary>
        /// Closed loops built by Compute, each a chain of pieces; the last entry may be the
        /// full-frame loop added when holes do not fit inside any external loop.
        /// </summary>
        public ArrayList assemblies; // <Assembly>
        /// <summary>
        /// Maps a neighbouring group id to the index of its block in blocks. A key being present
        /// stops a second block from being made or borrowed for the same neighbour during one
        /// Compute.
        /// </summary>
        public Hashtable blockIds;
        /// <summary>
        /// Blocks shared with neighbouring groups. Blocks made here get groupId as the third
        /// constructor argument; the rest are the very objects held in a higher-numbered
        /// neighbour's list, so both borders see the same block.
        /// </summary>
        private ArrayList blocks; // <Block>
        /// <summary>
        /// Compute indexes borders.borders by group id, so this border's position in that list must
        /// equal groupId.
        /// </summary>
        private Borders borders;
        /// <summary>
        /// Set to the count of borders.borders at construction, so it matches this border's index
        /// only if the border is appended right after it is made. Compute uses it to fetch the
        /// group's pixels and to tell which end of an edge belongs to this group.
        /// </summary>
        public int groupId;
        /// <summary>
        /// Together with width this bounds the frame: a point with X equal to 0 or width, or Y
        /// equal to 0 or height, counts as lying on it.
        /// </summary>
        private int height;
        /// <summary>
        /// Sum of pixel counts of the block pieces placed into assemblies; frame bridges and the
        /// full-frame loop are not counted.
        /// </summary>
        public int length;
        private Pyramid pyramid;
        private int width;

        /// <summary>
        /// Copies the pyramid and frame size from the collection and starts empty; nothing is
        /// derived until Compute runs.
        /// </summary>
        public Border(Borders borders)
        {
            this.borders = borders;
            pyramid = borders.pyramid;
            groupId = borders.borders.Count;
            width = borders.width;
            height = borders.height;
            blocks = new ArrayList();
            assemblies = new ArrayList();
            blockIds = new Hashtable();
            length = 0;
        }

        /// <summary>
        /// Rebuilds blocks, blockIds, assemblies and length from scratch. A block owned by a
        /// higher-numbered neighbour is only found if that neighbour's border has already run
        /// Compute, so the result depends on the order in which borders are computed.
        /// </summary>
        public void Compute()
        {
            // The previous blocks are kept so that pieces for an unchanged pair of groups can be
            // reused below instead of recomputed.
            ArrayList processedBlocks = (ArrayList)blocks.Clone();
            blocks = new ArrayList();
            assemblies = new ArrayList();
            blockIds = new Hashtable();
            length = 0;

            // group.nodes holds pixel indices; each one is used to index the pyramid's per-pixel
            // edge tables.
            Group group = (Group)pyramid.groups[groupId];
            // Edge ids below this offset are base-level edges with real pixel pairs; ids at or
            // above it are coarser edges that are only expanded through edgeChild and edgeSib.
            int lastLevelEdgeId = pyramid.edgeLevelOffset[1];
            for (int i = 0; i < group.nodes.Count; ++i)
            {
                int iPixel = (int)group.nodes[i];
                // edgePair stores two pixel indices per edge, so edge k occupies slots 2k and
                // 2k+1. edgeMap gives the first edge starting at this pixel, and the loop walks
                // consecutive edges while their start is still this pixel, stopping at the end of
                // the array.
                int id = 2 * pyramid.edgeMap[iPixel];
                while (id < 2 * pyramid.edgeLength && pyramid.edgePair[id] == iPixel)
                {
                    // An edge whose two ends are the same pixel is skipped.
                    if (pyramid.edgePair[id] != pyramid.edgePair[id + 1])
                    {
                        int vectorId = id / 2;
                        // Depth-first walk of the edge tree below vectorId, using an explicit
                        // stack instead of recursion.
                        Stack edges = new Stack();
                        edges.Push(vectorId);
                        while (edges.Count > 0)
                        {
                            int edge = (int)edges.Pop();
                            // A base-level edge is classified by the groups of its two pixels.
                            if (edge < lastLevelEdgeId)
                            {
                                int start = pyramid.edgePair[2 * edge];
                                int end = pyramid.edgePair[2 * edge + 1];
                                int leftId = pyramid.pixelGroup[start];
                                int rightId = pyramid.pixelGroup[end];

                                // Both pixels in one group means no boundary here; the continue
                                // also skips the sibling push further down.
                                if (leftId == rightId)
                                {
                                    continue;
                                }
                                // The start pixel is in this group, so the block is keyed by the
                                // other group. Vectors are added only for a lower-numbered
                                // neighbour, and AddVector always receives that group's pixel
                                // first, so both borders of a pair share one orientation. Example:
                                // this group 7 and neighbour 3 with start in 7 and end in 3 gives
                                // AddVector(end, start), putting group 3's pixel first.
                                if (leftId == groupId)
                                {
                                    // An existing block takes the vector only when the neighbour
                                    // id is lower. A borrowed block, where the neighbour id is
                                    // higher, is left as its owning border filled it.
                                    if (blockIds.Contains(rightId))
                                    {
                                        if (rightId < leftId)
                                        {
                                            int blockId = (int)blockIds[rightId];
                                            ((Block)blocks[blockId]).AddVector(end, start, width);
                                        }
                                    }
                                    else
                                    {
                                        if (rightId < leftId)
                                        {
                                            // The first argument is blocks.Count, the index the
                                            // block is about to take; blockIds stores block.id,
                                            // and the loop over blockIds.Values later indexes
                                            // blocks with it.
                                            Block block = new Block(blocks.Count, rightId, groupId, width);
                                            blocks.Add(block);
                                            blockIds.Add(rightId, block.id);
                                            block.AddVector(end, start, width);
                                        }
                                        else
                                        {
                                            // The neighbour has the higher id, so it owns the
                                            // block. Its list is searched for the block whose
                                            // leftGroupId is this group, and that object is
                                            // shared. If none is found, nothing is recorded, and a
                                            // later edge to the same neighbour searches again.
                                            Border rightBorder = (Border)borders.borders[rightId];
                                            for (int j = 0; j < rightBorder.blocks.Count; ++j)
                                            {
                                                Block block = (Block)rightBorder.blocks[j];
                                                if (block.leftGroupId == leftId)
                                                {
                                                    blockIds.Add(rightId, blocks.Count);
                                                    blocks.Add(block);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The start pixel is not in this group, so the block is keyed
                                    // by leftId. When leftId is the lower id, the vector goes in
                                    // as (start, end), so the lower-numbered group's pixel again
                                    // comes first.
                                    if (blockIds.Contains(leftId))
                                    {
                                        if (leftId < rightId)
                                        {
                                            int blockId = (int)blockIds[leftId];
                                            ((Block)blocks[blockId]).AddVector(start, end, width);
                                        }
                                    }
                                    else
                                    {
                                        if (leftId < rightId)
                                        {
                                            Block block = new Block(blocks.Count, leftId, groupId, width);
                                            blocks.Add(block);
                                            blockIds.Add(leftId, block.id);
                                            block.AddVector(start, end, width);
                                        }
                                        else
                                        {
                                            // The start group has the higher id and owns the
                                            // block; the match is on rightId as the block's
                                            // leftGroupId.
                                            Border leftBorder = (Border)borders.borders[leftId];
                                            for (int j = 0; j < leftBorder.blocks.Count; ++j)
                                            {
                                                Block block = (Block)leftBorder.blocks[j];
                                                if (block.leftGroupId == rightId)
                                                {
                                                    blockIds.Add(leftId, blocks.Count);
                                                    blocks.Add(block);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // The root edge's own siblings are not followed, so the walk stays
                                // inside the subtree of vectorId.
                                int edgeNext = pyramid.edgeSib[edge];
                                if (edgeNext != -1 && edge != vectorId)
                                {
                                    edges.Push(edgeNext);
                                }

                            }
                            else if (edge != vectorId && pyramid.edgeSib[edge] != -1)
                            {
                                // A coarse edge that is not the root: continue along its sibling
                                // chain and descend to its child. The child is pushed last, so it
                                // is popped first.
                                int edgeNext = pyramid.edgeSib[edge];
                                edges.Push(edgeNext);
                                int edgeDown = pyramid.edgeChild[edge];
                                edges.Push(edgeDown);
                            }
                            else
                            {
                                // The root, or a coarse edge with no sibling: only descend.
                                int edgeDown = pyramid.edgeChild[edge];
                                edges.Push(edgeDown);
                            }
                        }
                    }
                    // Next edge: two slots further in edgePair.
                    id += 2;
                }
                // The slice of edgeReverse between edgeReverseMap[p] and edgeReverseMap[p + 1]
                // holds further edge ids recorded for pixel p, so the map needs one entry more
                // than there are pixels. Each of these edges is walked exactly as above, but
                // without the same-pixel check.
                int lastEdge = pyramid.edgeReverseMap[iPixel];

                while (lastEdge < pyramid.edgeReverseMap[iPixel + 1])
                {
                    // last is a slot index into edgePair, so halving it gives back the edge id.
                    int last = 2 * pyramid.edgeReverse[lastEdge];
                    int vectorId = last / 2;
                    Stack edges = new Stack();
                    edges.Push(vectorId);
                    while (edges.Count > 0)
                    {
                        int edge = (int)edges.Pop();
                        if (edge < lastLevelEdgeId)
                        {
                            int start = pyramid.edgePair[2 * edge];
                            int end = pyramid.edgePair[2 * edge + 1];
                            int leftId = pyramid.pixelGroup[start];
                            int rightId = pyramid.pixelGroup[end];
                            if (leftId == rightId)
                            {
                                continue;
                            }
                            // Same classification as in the first loop: the block is keyed by the
                            // other group, and the lower-numbered group's pixel is passed first.
                            if (leftId == groupId)
                            {
                                if (blockIds.Contains(rightId))
                                {
                                    if (rightId < leftId)
                                    {
                                        int blockId = (int)blockIds[rightId];
                                        ((Block)blocks[blockId]).AddVector(end, start, width);
                                    }
                                }
                                else
                                {
                                    if (rightId < leftId)
                                    {
                                        Block block = new Block(blocks.Count, rightId, groupId, width);
                                        blocks.Add(block);
                                        blockIds.Add(rightId, block.id);
                                        block.AddVector(end, start, width);
                                    }
                                    else
                                    {
                                        Border rightBorder = (Border)borders.borders[rightId];
                                        for (int j = 0; j < rightBorder.blocks.Count; ++j)
                                        {
                                            Block block = (Block)rightBorder.blocks[j];
                                            if (block.leftGroupId == leftId)
                                            {
                                                blockIds.Add(rightId, blocks.Count);
                                                blocks.Add(block);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (blockIds.Contains(leftId))
                                {
                                    if (leftId < rightId)
                                    {
                                        int blockId = (int)blockIds[leftId];
                                        ((Block)blocks[blockId]).AddVector(start, end, width);
                                    }
                                }
                                else
                                {
                                    if (leftId < rightId)
                                    {
                                        Block block = new Block(blocks.Count, leftId, groupId, width);
                                        blocks.Add(block);
                                        blockIds.Add(leftId, block.id);
                                        block.AddVector(start, end, width);
                                    }
                                    else
                                    {
                                        Border leftBorder = (Border)borders.borders[leftId];
                                        for (int j = 0; j < leftBorder.blocks.Count; ++j)
                                        {
                                            Block block = (Block)leftBorder.blocks[j];
                                            if (block.leftGroupId == rightId)
                                            {
                                                blockIds.Add(leftId, blocks.Count);
                                                blocks.Add(block);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // As above, the root's siblings are not followed.
                            int edgeNext = pyramid.edgeSib[edge];
                            if (edgeNext != -1 && edge != vectorId)
                            {
                                edges.Push(edgeNext);
                            }

                        }
                        else if (edge != vectorId && pyramid.edgeSib[edge] != -1)
                        {
                            int edgeNext = pyramid.edgeSib[edge];
                            edges.Push(edgeNext);
                            int edgeDown = pyramid.edgeChild[edge];
                            edges.Push(edgeDown);
                        }
                        else
                        {
                            int edgeDown = pyramid.edgeChild[edge];
                            edges.Push(edgeDown);
                        }
                    }

                    ++lastEdge;
                }
            }
            // Gathers the pieces of every block. The order follows the Hashtable's enumeration of
            // blockIds.Values, not neighbour id order, and the order of the assemblies follows
            // from it.
            ArrayList list = new ArrayList();
            foreach (object objBlockId in blockIds.Values)
            {
                Block block = (Block)blocks[(int)objBlockId];
                // Only blocks made by this border are computed here; borrowed blocks contribute
                // whatever pieces their owning border gave them.
                if (block.rightGroupId == groupId)
                {
                    // Pieces from the previous run are reused when a block has the same left and
                    // right group ids.
                    if (processedBlocks.Count != 0)
                    {
                        for (int j = 0; j < processedBlocks.Count; ++j)
                        {
                            Block pB = (Block)processedBlocks[j];
                            if (block.leftGroupId == pB.leftGroupId && block.rightGroupId == pB.rightGroupId)
                            {
                                block.pieces = pB.pieces;
                                break;
                            }
                        }
                    }
                    // Block.Compute runs only when nothing was reused or the reused list was
                    // empty.
                    if (block.pieces.Count == 0)
                    {
                        block.Compute();
                    }
                }
                list.AddRange(block.pieces);
            }
            // Each pass builds one closed assembly by chaining pieces end to start until the chain
            // returns to its first point.
            while (list.Count > 0)
            {
                // The id is the assembly's index in assemblies.
                Assembly assembly = new Assembly(groupId);
                assembly.id = assemblies.Count;
                assemblies.Add(assembly);

                // The first remaining piece seeds the assembly; its pixel count goes into both the
                // assembly's length and the border's length.
                assembly.pieces.Add(list[0]);
                list.RemoveAt(0);
                Piece piece = (Piece)assembly.pieces[0];
                assembly.length += piece.pixels.GetLength(0);
                length += piece.pixels.GetLength(0);

                Point start, end;
                // A piece runs as stored when its rightGroupId is this group and is reversed
                // otherwise, so every piece is traversed the same way round this group.
                if (piece.rightGroupId == groupId)
                {
                    start = piece.pixels[0];
                    end = piece.pixels[piece.pixels.GetLength(0) - 1];
                }
                else
                {
                    start = piece.pixels[piece.pixels.GetLength(0) - 1];
                    end = piece.pixels[0];
                }
                // The loop ends only when end meets start. Each pass may add a frame bridge and
                // then any pieces that begin at end.
                while (end != start)
                {
                    // When end lies on the frame, the chain is bridged along the frame to the
                    // nearest candidate. dist starts one past the perimeter 2*(width+height), so
                    // any candidate on the frame wins the first comparison.
                    if (end.X == 0 || end.X == width || end.Y == 0 || end.Y == height)
                    {
                        int dist = 2 * (width + height) + 1;
                        Point nextPt = new Point(-1, -1);
                        // Closing the loop at start competes with the starts of the remaining
                        // pieces. Because the test is strict, a tie keeps the earlier candidate.
                        if (start.X == 0 || start.X == width || start.Y == 0 || start.Y == height)
                        {
                            int d = RectDist(end, start, width, height);
                            if (d < dist)
                            {
                                nextPt = start;
                                dist = d;
                            }
                        }
                        for (int i = 0; i < list.Count; ++i)
                        {
                            piece = (Piece)list[i];
                            Point a, b;
                            if (piece.rightGroupId == groupId)
                            {
                                a = piece.pixels[0];
                                b = piece.pixels[piece.pixels.GetLength(0) - 1];
                            }
                            else
                            {
                                a = piece.pixels[piece.pixels.GetLength(0) - 1];
                                b = piece.pixels[0];
                            }
                            if (a.X == 0 || a.X == width || a.Y == 0 || a.Y == height)
                            {
                                int d = RectDist(end, a, width, height);
                                if (d < dist)
                                {
                                    nextPt = a;
                                    dist = d;
                                }
                            }
                        }
                        // The bridge is built with -1 and this group's id as its group arguments.
                        // Its pixels are not added to length, and its last point becomes the new
                        // end.
                        piece = new Piece(0, -1, groupId, RectPath(end, nextPt, width, height));
                        assembly.pieces.Add(piece);
                        end = piece.pixels[piece.pixels.GetLength(0) - 1];
                    }
                    // Appends any remaining piece whose start equals end and moves end to that
                    // piece's far point. A match removes the piece at i while the loop goes on to
                    // i + 1, so the element shifted into slot i waits for the next pass of the
                    // outer loop.
                    for (int i = 0; i < list.Count; ++i)
                    {
                        piece = (Piece)list[i];
                        Point a, b;
                        if (piece.rightGroupId == groupId)
                        {
                            a = piece.pixels[0];
                            b = piece.pixels[piece.pixels.GetLength(0) - 1];
                        }
                        else
                        {
                            a = piece.pixels[piece.pixels.GetLength(0) - 1];
                            b = piece.pixels[0];
                        }
                        if (a == end)
                        {
                            assembly.pieces.Add(piece);
                            assembly.length += piece.pixels.GetLength(0);
                            length += piece.pixels.GetLength(0);
                            end = b;
                            list.RemoveAt(i);
                        }
                    }
                }
            }
            // Each assembly's orientation comes from its summed turning. Each piece adds its own
            // angle, with the sign set by its direction, and Angle adds the turn at every joint,
            // from the last two points of one piece to the second point of the next.
            for (int i = 0; i < assemblies.Count; ++i)
            {
                Assembly assembly = (Assembly)assemblies[i];
                int angle = 0;
                Piece prevPiece = (Piece)assembly.pieces[0];
                Point a, b, f;
                // f is the second point of the first piece in traversal order and is kept to close
                // the final joint; a and b are the last two points in traversal order.
                if (prevPiece.rightGroupId == groupId)
                {
                    angle += prevPiece.angle;
                    f = prevPiece.pixels[1];
                    a = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 2];
                    b = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 1];
                }
                else
                {
                    angle -= prevPiece.angle;
                    f = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 2];
                    b = prevPiece.pixels[0];
                    a = prevPiece.pixels[1];
                }
                for (int j = 1; j < assembly.pieces.Count; ++j)
                {
                    prevPiece = (Piece)assembly.pieces[j];
                    if (prevPiece.rightGroupId == groupId)
                    {
                        angle += prevPiece.angle;
                        Point c = prevPiece.pixels[1];
                        angle += prevPiece.Angle(a, b, c);
                        a = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 2];
                        b = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 1];
                    }
                    else
                    {
                        angle -= prevPiece.angle;
                        Point c = prevPiece.pixels[prevPiece.pixels.GetLength(0) - 2];
                        angle += prevPiece.Angle(a, b, c);
                        b = prevPiece.pixels[0];
                        a = prevPiece.pixels[1];
                    }
                }
                // Closing joint from the last piece back to the first, measured with f.
                angle += prevPiece.Angle(a, b, f);
                // A positive total marks the loop as external; zero or a negative total marks it
                // as a hole.
                if (angle > 0)
                {
                    assembly.external = true;
                }
                else
                {
                    assembly.external = false;
                }
                // A loop made of one piece is rotated so that it starts at the pixel with the
                // smallest X + Y*width, the first in row-major order. The piece is treated as
                // closed, with its last point equal to its first. Example: [P0,P1,P2,P3,P0] with
                // first = 2 becomes [P2,P3,P0,P1,P2].
                if (assembly.pieces.Count == 1)
                {
                    int first = 0;
                    // Starting at j = 1 with a strict comparison keeps the earliest index among
                    // equal positions.
                    for (int j = 1; j < prevPiece.pixels.GetLength(0); ++j)
                    {
                        if (prevPiece.pixels[j].X + prevPiece.pixels[j].Y * width < prevPiece.pixels[first].X + prevPiece.pixels[first].Y * width)
                        {
                            first = j;
                        }
                    }
                    // The clone is only a buffer of the same length. The two copies below fill
                    // every slot except the last, and the count len - first - 1 leaves out the
                    // duplicated closing point.
                    Point[] reversedArray = (Point[])prevPiece.pixels.Clone();
                    Array.Copy(prevPiece.pixels, first, reversedArray, 0, prevPiece.pixels.GetLength(0) - first - 1);
                    Array.Copy(prevPiece.pixels, 0, reversedArray, prevPiece.pixels.GetLength(0) - first - 1, first);
                    // The closing point is restored so that the loop again ends where it starts.
                    reversedArray[reversedArray.GetLength(0) - 1] = reversedArray[0];
                    // The result is written back into the piece's own array, not into a new one.
                    Array.Copy(reversedArray, 0, prevPiece.pixels, 0, reversedArray.GetLength(0));
                }
            }
            // check if all internal assemblies are withing any of the external ones
            bool holesInside = true;
            // Bounding box of each external assembly. The first pixel gives a zero-size rectangle.
            // A later pixel to the left or above moves X or Y and grows Width or Height; one to
            // the right or below sets Width or Height to reach it. Example: (4,2) then (1,5) gives
            // X=1, Width=3, Y=2, Height=3.
            ArrayList mainRects = new ArrayList();
            for (int i = 0; i < assemblies.Count; ++i)
            {
                Assembly assembly = (Assembly)assemblies[i];
                if (assembly.external)
                {
                    Rectangle rc = new Rectangle();
                    for (int j = 0; j < assembly.pieces.Count; ++j)
                    {
                        Piece piece = (Piece)assembly.pieces[j];
                        for (int k = 0; k < piece.pixels.Length; ++k)
                        {
                            if (j == 0 && k == 0)
                            {
                                rc = new Rectangle(piece.pixels[k], new Size(0, 0));
                            }
                            else
                            {
                                if (piece.pixels[k].X < rc.Left)
                                {
                                    rc.Width += rc.X - piece.pixels[k].X;
                                    rc.X = piece.pixels[k].X;
                                }
                                else if (piece.pixels[k].X > rc.Right)
                                {
                                    rc.Width = piece.pixels[k].X - rc.X;
                                }
                                if (piece.pixels[k].Y < rc.Top)
                                {
                                    rc.Height += rc.Y - piece.pixels[k].Y;
                                    rc.Y = piece.pixels[k].Y;
                                }
                                else if (piece.pixels[k].Y > rc.Bottom)
                                {
                                    rc.Height = piece.pixels[k].Y - rc.Y;
                                }
                            }
                        }
                    }
                    mainRects.Add(rc);
                }
            }
            // With no external assembly there is nothing to hold the holes, so the frame loop is
            // added below.
            if (mainRects.Count == 0)
            {
                holesInside = false;
            }
            else
            {
                // Every pixel of every hole must fall inside at least one external bounding box; a
                // single miss clears holesInside.
                for (int i = 0; i < assemblies.Count; ++i)
                {
                    Assembly assembly = (Assembly)assemblies[i];
                    if (!assembly.external)
                    {
                        for (int j = 0; j < assembly.pieces.Count && holesInside; ++j)
                        {
                            Piece piece = (Piece)assembly.pieces[j];
                            for (int k = 0; k < piece.pixels.Length && holesInside; ++k)
                            {
                                bool found = false;
                                for (int x = 0; x < mainRects.Count; ++x)
                                {
                                    Rectangle rc = (Rectangle)mainRects[x];
                                    if (rc.Contains(piece.pixels[k]))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    holesInside = false;
                                    // This exits only the pixel loop. The piece loop also stops
                                    // because it tests holesInside, and later assemblies skip their
                                    // inner loops.
                                    break;   // Precondition failed
                                }
                            }
                        }
                    }
                }
            }
            // Adds the whole image frame, traced clockwise from (0,0) and closed back at (0,0), as
            // an extra external assembly. It is not counted in length, and no id is assigned here.
            if (!holesInside)
            {
                Assembly assembly = new Assembly(groupId);
                ArrayList pixels = new ArrayList();
                pixels.Add(new Point(0, 0));
                pixels.Add(new Point(width, 0));
                pixels.Add(new Point(width, height));
                pixels.Add(new Point(0, height));
                pixels.Add(new Point(0, 0));
                Piece piece = new Piece(0, -1, groupId, pixels);
                assembly.pieces.Add(piece);
                assembly.external = true;
                assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Distance from pt1 to pt2 along the frame in one fixed direction: up the left side, right
        /// along the top, down the right side and left along the bottom. A point's side is the
        /// first of X == 0, Y == 0, X == width, Y == height that holds, so corners follow that
        /// order. Example: width 10, height 5, pt1 (0,3) and pt2 (4,5) give 3 + 20 + 5 - 4 = 24,
        /// that is 3 up, 10 across, 5 down and 6 back. A pt1 off the frame returns 0.
        /// </summary>
        private int RectDist(Point pt1, Point pt2, int width, int height)
        {
            int dist = 0;
            if (pt1.X == 0)
            {
                if (pt2.X == 0)
                {
                    // Same side: the direct gap if pt2 lies ahead in the walking direction,
                    // otherwise the perimeter minus the gap. Equal points give 0.
                    if (pt1.Y >= pt2.Y)
                    {
                        dist = pt1.Y - pt2.Y;
                    }
                    else
                    {
                        dist = 2 * (width + height) + pt1.Y - pt2.Y;
                    }
                }
                else if (pt2.Y == 0)
                {
                    dist = pt1.Y + pt2.X;
                }
                else if (pt2.X == width)
                {
                    dist = pt1.Y + width + pt2.Y;
                }
                else if (pt2.Y == height)
                {
                    dist = pt1.Y + 2 * width + height - pt2.X;
                }
            }
            else if (pt1.Y == 0)
            {
                if (pt2.X == 0)
                {
                    // Top to left: the rest of the top, the right side, the bottom, then up the
                    // left side to pt2.
                    dist = 2 * width - pt1.X + 2 * height - pt2.Y;
                }
                else if (pt2.Y == 0)
                {
                    if (pt2.X >= pt1.X)
                    {
                        dist = pt2.X - pt1.X;
                    }
                    else
                    {
                        dist = 2 * (width + height) + pt2.X - pt1.X;
                    }
                }
                else if (pt2.X == width)
                {
                    dist = (width - pt1.X) + pt2.Y;
                }
                else if (pt2.Y == height)
                {
                    dist = width - pt1.X + height + width - pt2.X;
                }
            }
            else if (pt1.X == width)
            {
                if (pt2.X == 0)
                {
                    // Right to left: down to the bottom corner, across the bottom, then up the
                    // left side.
                    dist = (height - pt1.Y) + width + height - pt2.Y;
                }
                else if (pt2.Y == 0)
                {
                    dist = 2 * height - pt1.Y + width + pt2.X;
                }
                else if (pt2.X == width)
                {
                    if (pt2.Y >= pt1.Y)
                    {
                        dist = pt2.Y - pt1.Y;
                    }
                    else
                    {
                        dist = 2 * (width + height) + pt2.Y - pt1.Y;
                    }
                }
                else if (pt2.Y == height)
                {
                    dist = height - pt1.Y + width - pt2.X;
                }
            }
            else if (pt1.Y == height)
            {
                if (pt2.X == 0)
                {
                    // Bottom to left: back to the corner at X 0, then up by height - pt2.Y.
                    dist = pt1.X + height - pt2.Y;
                }
                else if (pt2.Y == 0)
                {
                    dist = pt1.X + height + pt2.X;
                }
                else if (pt2.X == width)
                {
                    dist = pt1.X + height + width + pt2.Y;
                }
                else if (pt2.Y == height)
                {
                    if (pt1.X >= pt2.X)
                    {
                        dist = pt1.X - pt2.X;
                    }
                    else
                    {
                        dist = 2 * (width + height) + pt1.X - pt2.X;
                    }
                }
            }
            return dist;
        }

        /// <summary>
        /// Builds a frame path in the same direction as RectDist: pt1, each corner passed on the
        /// way, then pt2. Example: width 10, height 5, pt1 (0,3) and pt2 (4,5) give
        /// (0,3),(0,0),(10,0),(10,5),(4,5).
        /// </summary>
        private ArrayList RectPath(Point pt1, Point pt2, int width, int height)
        {
            ArrayList pixels = new ArrayList();
            pixels.Add(pt1);
            if (pt1.X == 0)
            {
                if (pt2.X == 0)
                {
                    // pt2 behind pt1 on the same side means going all the way round through four
                    // corners. Equal points give just pt1 and pt2.
                    if (pt1.Y < pt2.Y)
                    {
                        pixels.Add(new Point(0, 0));
                        pixels.Add(new Point(width, 0));
                        pixels.Add(new Point(width, height));
                        pixels.Add(new Point(0, height));
                    }
                }
                else if (pt2.Y == 0)
                {
                    pixels.Add(new Point(0, 0));
                }
                else if (pt2.X == width)
                {
                    pixels.Add(new Point(0, 0));
                    pixels.Add(new Point(width, 0));
                }
                else if (pt2.Y == height)
                {
                    pixels.Add(new Point(0, 0));
                    pixels.Add(new Point(width, 0));
                    pixels.Add(new Point(width, height));
                }
            }
            else if (pt1.Y == 0)
            {
                if (pt2.X == 0)
                {
                    pixels.Add(new Point(width, 0));
                    pixels.Add(new Point(width, height));
                    pixels.Add(new Point(0, height));
                }
                else if (pt2.Y == 0)
                {
                    // On the top side, pt2 to the left of pt1 is behind the walking direction, so
                    // all four corners are visited.
                    if (pt2.X < pt1.X)
                    {
                        pixels.Add(new Point(width, 0));
                        pixels.Add(new Point(width, height));
                        pixels.Add(new Point(0, height));
                        pixels.Add(new Point(0, 0));
                    }
                }
                else if (pt2.X == width)
                {
                    pixels.Add(new Point(width, 0));
                }
                else if (pt2.Y == height)
                {
                    pixels.Add(new Point(width, 0));
                    pixels.Add(new Point(width, height));
                }
            }
            else if (pt1.X == width)
            {
                if (pt2.X == 0)
                {
                    pixels.Add(new Point(width, height));
                    pixels.Add(new Point(0, height));
                }
                else if (pt2.Y == 0)
                {
                    pixels.Add(new Point(width, height));
                    pixels.Add(new Point(0, height));
                    pixels.Add(new Point(0, 0));
                }
                else if (pt2.X == width)
                {
                    if (pt2.Y < pt1.Y)
                    {
                        pixels.Add(new Point(width, height));
                        pixels.Add(new Point(0, height));
                        pixels.Add(new Point(0, 0));
                        pixels.Add(new Point(width, 0));
                    }
                }
                else if (pt2.Y == height)
                {
                    pixels.Add(new Point(width, height));
                }
            }
            else if (pt1.Y == height)
            {
                if (pt2.X == 0)
                {
                    pixels.Add(new Point(0, height));
                }
                else if (pt2.Y == 0)
                {
                    pixels.Add(new Point(0, height));
                    pixels.Add(new Point(0, 0));
                }
                else if (pt2.X == width)
                {
                    pixels.Add(new Point(0, height));
                    pixels.Add(new Point(0, 0));
                    pixels.Add(new Point(width, 0));
                }
                else if (pt2.Y == height)
                {
                    if (pt1.X < pt2.X)
                    {
                        pixels.Add(new Point(0, height));
                        pixels.Add(new Point(0, 0));
                        pixels.Add(new Point(width, 0));
                        pixels.Add(new Point(width, height));
                    }
                }
            }
            // pt2 always comes last, so Compute can read the bridge's final point as the new end
            // of the chain.
            pixels.Add(pt2);
            return pixels;
        }
    }
}
