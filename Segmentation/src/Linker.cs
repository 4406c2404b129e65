/*
 * Links one level of a pixel pyramid into parent clusters that become the next level's nodes. Link
 * reads the level's pixel and edge ranges and derives a similarity threshold from an edge
 * histogram. It then gives each pixel a priority in pixelSib and runs Cluster. Cluster repeatedly
 * lets a pixel gather its similar, still unparented neighbours, but only once no similar
 * unparented neighbour outranks it. The neighbours and accepted buffers are shared scratch space
 * between FindNeighbors and ClusterNeighbours.
 */
using System;

namespace Segmentation
{
	public class Linker
	{
		int[] accepted;
		int edgeLength;
		int edgeOffset;
		int edgeOffsetNext;
		int edgeSpan;
		int level;
		/// <summary>
		/// Starting capacity of the neighbours and accepted buffers; ExpandNeighbours doubles it.
		/// </summary>
		int maxNeighbours = 100;
		int[] neighbours;
		/// <summary>
		/// Upper bound on pixel ids; Cluster stops and fails when new parent ids reach it.
		/// </summary>
		int pixelLength;
		int pixelOffset;
		int pixelOffsetNext;
		int pixelSpan;
		Pyramid pyramid;
		Pyramid referencePyramid;
		double threshold;

		public Linker (Builder builder)
		{
			pyramid = builder.pyramid;
			referencePyramid = builder.referencePyramid;
			pixelLength = builder.pixelLength;
			edgeLength = builder.edgeLength;
			neighbours = new int[maxNeighbours];
			accepted = new int[maxNeighbours];
		}

		bool Cluster ()
		{
			// New parent ids start at the first slot after this level, so parents are numbered as
			// next-level pixels.
			int current = pixelOffsetNext, previous = pixelOffset, next = pixelOffsetNext;

			// set parents to null
			for (int origin = 0; origin < pixelSpan; origin++) {
				pyramid.pixelParent [origin + pixelOffset] = -1;
			}

			// Each pass rescans only the span from the first to the last deferred pixel of the
			// previous pass. The loop ends when a pass defers nothing.
			while (previous != -1) {
				int previousNext = next;
				int offset = previous;
				previous = -1;
				next = -1;
				for (int center = offset; center < previousNext; center++) {
					if (pyramid.pixelParent [center] == -1) {
						int parent = -1;
						int neighbourCount = FindNeighbors (center, ref parent);
						// A result of -1 means a similar, unparented neighbour has a higher
						// pixelSib, so this pixel waits for a later pass.
						if (neighbourCount == -1) {
							if (previous == -1)
								previous = center;
							next = center + 1;
						} else {
							ClusterNeighbours (center, ref current, neighbourCount);
							if (current == pixelLength)
								return false;
						}
					}
				}
			}
			// Records where the level after the new parents begins.
			pyramid.pixelLevelOffset [level + 2] = current;
			return true;
		}

		int ClusterNeighbours (int center, ref int currentParent, int neighbourCount)
		{
			int parent = -1;
			int edgePairIndex = 0;
			int accCounter = 0;
			int edgeCounter = 0;

			// threshold
			for (int nC = 0; nC < neighbourCount; nC++) {
				bool accept = true;
				int neighbour = neighbours [nC];
		
                // At level 0 every candidate is accepted. Above it, a candidate is rejected when
                // its edge to any already accepted neighbour has similarity above threshold.
                if (level > 0) {
					for (edgePairIndex = 2 * pyramid.edgeMap[neighbour]; edgePairIndex < 2 * edgeOffsetNext && pyramid.edgePair[edgePairIndex] == neighbour; edgePairIndex += 2)
					{
						int target = pyramid.edgePair [edgePairIndex + 1];
						for (int i = 0; i < accCounter; i++) {
							if (target == accepted [i]) {
								if (Similarity (edgePairIndex) > threshold) {
									accept = false;
								}
								break;
							}
						}
					}


					if (accept) {
						for (edgeCounter = pyramid.edgeReverseMap [neighbour]; edgeCounter < pyramid.edgeReverseMap [neighbour + 1]; edgeCounter++) {
							edgePairIndex = 2 * pyramid.edgeReverse [edgeCounter];
							int target = pyramid.edgePair [edgePairIndex];
							for (int i = 0; i < accCounter; i++) {
								if (target == accepted [i]) {
									if (Similarity (edgePairIndex) > threshold) {
										accept = false;
									}
									break;
								}
							}
						}
					}
				}

				if (accept) {
					accepted [accCounter++] = neighbour;
				}
			}

			// The local parent is never set, so each call opens a new cluster at currentParent and
			// then advances it.
			int parentSet = -1;
			if (parent != -1)
				parentSet = parent;
			else
				parentSet = currentParent;

			pyramid.pixelParent [center] = parentSet;
			for (int i = 0; i < accCounter; i++) {
				pyramid.pixelParent [accepted [i]] = parentSet;
			}

			if (parent == -1)
				currentParent++;

			return accCounter;
		}

		/// <summary>
		/// Indices point at the first of three consecutive channel values. For (10,20,30) against
		/// (13,20,24) the result is (3+0+6)/3 = 3.0.
		/// </summary>
		double ColorDistance (int indPixelValue1, int indPixelValue2)
		{
			int dR = pyramid.pixelValue [indPixelValue1] - pyramid.pixelValue [indPixelValue2];
			int dG = pyramid.pixelValue [indPixelValue1 + 1] - pyramid.pixelValue [indPixelValue2 + 1];
			int dB = pyramid.pixelValue [indPixelValue1 + 2] - pyramid.pixelValue [indPixelValue2 + 2];

			if (dR < 0)
				dR *= -1;
			if (dG < 0)
				dG *= -1;
			if (dB < 0)
				dB *= -1;

			double colorDist = (dR + dG + dB) / 3.0;

			return colorDist;

		}

		public void Dispose ()
		{
			neighbours = null;
			accepted = null;
			referencePyramid = null;
			pyramid = null;
		}

		void ExpandNeighbours ()
		{
			// The old buffer contents are discarded, which is why FindNeighbors restarts from
			// scratch after expanding.
			maxNeighbours *= 2;
			neighbours = new int[maxNeighbours];
			accepted = new int[maxNeighbours];
		}

		int FindNeighbors (int center, ref int parent)
		{
			parent = -1;
			int parentSib = pyramid.pixelSib [center];
			int edgePairIndex = 0;
			int edgeCounter = 0;
			int neighbourCounter = 0;
			// Scans edges stored with center as first endpoint, then the reverse edges where it is
			// the second. Self-loops are skipped in the forward scan.
			for (edgePairIndex = 2 * pyramid.edgeMap[center]; edgePairIndex < 2 * edgeOffsetNext && pyramid.edgePair[edgePairIndex] == center; edgePairIndex += 2)
			{
				if (pyramid.edgePair[edgePairIndex] != pyramid.edgePair[edgePairIndex + 1])
				{
					neighbours [neighbourCounter] = pyramid.edgePair [edgePairIndex + 1];
					// Local-maximum rule: a similar unparented neighbour with a larger pixelSib
					// defers the center.
					if (parentSib < pyramid.pixelSib [neighbours [neighbourCounter]] 
					    && pyramid.pixelParent [neighbours [neighbourCounter]] == -1
					    && Similarity (edgePairIndex) <= threshold)
					{
						return -1;
					}
			
					if (Similarity (edgePairIndex) <= threshold 
					    && pyramid.pixelParent [neighbours [neighbourCounter]] == -1 
					    && Similarity (edgePairIndex) <= threshold)
					{
						neighbourCounter++;
						if (neighbourCounter >= maxNeighbours)
						{
							ExpandNeighbours ();
							return FindNeighbors (center, ref parent);
						}
					}
				}
			}

			for (edgeCounter = pyramid.edgeReverseMap [center];
				edgeCounter < pyramid.edgeReverseMap [center+1]; edgeCounter++)
			{
				edgePairIndex = 2 * pyramid.edgeReverse [edgeCounter];
				neighbours [neighbourCounter] = pyramid.edgePair [edgePairIndex];
				if (parentSib < pyramid.pixelSib [neighbours [neighbourCounter]] 
				    && pyramid.pixelParent [neighbours [neighbourCounter]] == -1
				    && Similarity (edgePairIndex) <= threshold)
				{
					return -1;
				}
				
				if (Similarity (edgePairIndex) <= threshold 
				    && pyramid.pixelParent [neighbours [neighbourCounter]] == -1 
				    && Similarity (edgePairIndex) <= threshold)
				{
					neighbourCounter++;
					if (neighbourCounter >= maxNeighbours)
					{
						ExpandNeighbours ();
						return FindNeighbors (center, ref parent);
					}
				}
			}

			return neighbourCounter;
		}

		void Label ()
		{
			// Seed 0 keeps the labels repeatable across runs. Above level 0, area dominates, so
			// larger regions outrank smaller ones and the random part only breaks ties.
			if (level == 0) {
				System.Random rand = new Random (0);
				for (int center = 0; center < pixelSpan; center++) {
					pyramid.pixelSib [center + pixelOffset] = rand.Next (1000000);
				}
			} else {
				System.Random rand = new Random (0);
				for (int center = 0; center < pixelSpan; center++) {
					pyramid.pixelSib [center + pixelOffset] = pyramid.pixelArea [center + pixelOffset] * 1000 + rand.Next (1000);
				}
			}
		}


		public bool Link (int level)
		{
			this.level = level;
			// Level ranges are half-open, from pixelLevelOffset[level] to pixelLevelOffset[level +
			// 1].
			pixelOffset = pyramid.pixelLevelOffset [level];
			pixelOffsetNext = pyramid.pixelLevelOffset [level + 1];
			pixelSpan = pixelOffsetNext - pixelOffset;
			edgeOffset = pyramid.edgeLevelOffset [level];
			edgeOffsetNext = pyramid.edgeLevelOffset [level + 1];
			edgeSpan = edgeOffsetNext - edgeOffset;
			threshold = Threshold (0.25);
			Label ();
			if (!Cluster ())
				return false;


			return true;
		}

		/// <summary>
		/// The argument indexes edgePair, so the edge's own value sits at half of it. For example,
		/// edge value 4 and color distance 3 give 0.5*4 + 0.5*3 = 3.5.
		/// </summary>
		double Similarity (int indEdgePair)
		{
			double generalWeight = 0.5;
			double edgeVal = 0.0;
			double colorVal = 0.0;

			int ind = indEdgePair / 2;

			edgeVal = pyramid.edgeValue [ind];
			colorVal = ColorDistance (3 * pyramid.edgePair [indEdgePair], 3 * pyramid.edgePair [indEdgePair + 1]);

			double sim = generalWeight * edgeVal + (1.0 - generalWeight) * colorVal;
			return sim;
		}

		double Similarity (int node1, int node2)
		{
			int ind;

			// Puts the smaller node first, since only its outgoing edge list is searched. A
			// missing edge yields 0.0.
			if (node1 > node2) {
				int tmpNode = node1;
				node1 = node2;
				node2 = tmpNode;
			}

			ind = 0;
			for (ind = 2 * pyramid.edgeMap[node1]; ind < 2 * edgeOffsetNext && pyramid.edgePair[ind] == node1; ind += 2)
			{
				if (pyramid.edgePair [ind + 1] == node2) {
					return Similarity (ind);
				}
			}

			return 0.0;
		}

		/// <summary>
		/// Builds a 256-bin histogram of truncated similarities over this level's non-loop edges;
		/// similarities must stay below 256 to index it. It returns one more than the first bin
		/// where the cumulative count reaches the given portion. With 100 edges and portion 0.25,
		/// cumulative counts 10, 20, 28 stop at bin 2 and return 3. With no edges, the function
		/// returns 1.
		/// </summary>
		double Threshold (double portion)
		{
			int[] numOfSimilarity = new int[256];

			for (int i = 0; i < numOfSimilarity.GetLength (0); i++) {
				numOfSimilarity [i] = 0;
			}

			double total;
			double percentage;
			int ind = 2 * edgeOffset;
			total = 0;
			for (int i = 0; i < edgeSpan; i++)
			{
				if (pyramid.edgePair[ind] != pyramid.edgePair[ind + 1])
				{
					int sim = (int)Similarity (ind);
					numOfSimilarity [sim]++;
					total++;
				}
				ind += 2;
			}

			percentage = 0.0;
			for (int i = 0; i < numOfSimilarity.GetLength (0) - 1; i++) {
				percentage += numOfSimilarity [i];
				if (percentage >= total * portion) {
					return (double)i + 1;
				}
			}


			return 255.0;
		}
	}
}
