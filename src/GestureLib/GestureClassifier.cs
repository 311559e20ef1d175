/*
 * Turns a raw stroke into 20 centred, scaled points and scores such a point set against the shapes
 * of a gesture set. PreprocessPoints copies an inclusive index range into a linked list. It then
 * inserts points along the longest edges, or removes points beside the shortest edges, until 20
 * remain, and normalises them with ScalePointCollection. Classify scores each eligible shape with
 * CalculateDistance, which sums squared point-to-point distances through AccumulateDistances,
 * sorts results by two distance thresholds and votes among the closest few. Both public methods
 * overwrite the shared static profiling fields on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brarato.Containers;

namespace GestureLib
{
	public class GestureClassifier
	{
		// functionality
		private const int c_numSamplePoints = 20;
		private const float c_standardSizeX = 960.0f;
		private const float c_standardSizeY = 640.0f;

		/// <summary>
		/// At most this many closest shapes take part in the vote in Classify.
		/// </summary>
		private const int c_shapeSampleSize = 5;

		/// <summary>
		/// Distance sums at or above this are dropped; sums below it but not below
		/// c_idealSearchDist only count as possible matches.
		/// </summary>
		private const float c_maxSearchDist = 798720.0f;
		private const float c_idealSearchDist = 292864.0f;

		// profiling
		public static float t_preProcessTime;
		/// <summary>
		/// Elapsed DateTime ticks (100 ns each) of the last PreprocessPoints call, stored as a
		/// float; t_preProcessTime holds the same span in milliseconds.
		/// </summary>
		public static float t_preProcessTime_raw;
		public static float t_classifyTime;

		/// <summary>
		/// Both indices are inclusive and must lie within _inputPoints. The debug output, when
		/// requested, holds the resampled points before normalisation.
		/// </summary>
		public static GesturePointCollection PreprocessPoints(GesturePointCollection _inputPoints, int _startPointIdx, int _endPointIdx, bool _generateEqualisedPoints, out GesturePointCollection _debugEqualisedPoints)
		{
			long preprocess_startticks = DateTime.Now.Ticks;

			_debugEqualisedPoints = null;
			GesturePointCollection points_out = null;

			int numPoints = (_endPointIdx - _startPointIdx + 1);
			int numTargetPoints = c_numSamplePoints;

			LinkedList<Vector2> points = new LinkedList<Vector2>();
			for (int i = _startPointIdx; i <= _endPointIdx; ++i)
			{
				points.AddLast(_inputPoints[i]);
			}

			if (numPoints < numTargetPoints)
			{
				// This is the code for subdividing the edges (inserting points):

				PriorityQueue<EdgeHeapEntry> edgeHeap = new PriorityQueue<EdgeHeapEntry>(new EdgeHeapEntry.MaxComparer(), numTargetPoints);
				// Each node from the second one onward forms an edge with its predecessor, so n
				// points give n - 1 edges.
				for (var node = points.First.Next; node != null; node = node.Next)
				{
					edgeHeap.Enqueue(new EdgeHeapEntry(node.Previous, node));
				}

				EdgeHeapEntry entry;
				int numAdditionalPoints = numTargetPoints - numPoints;
				// Each extra point goes to the edge whose current pieces are longest, and that
				// edge is re-queued with its shorter piece measure. Example: squared lengths 100
				// and 30 with two extra points; the first goes to 100 (pieces 50), and the second
				// goes there again since 50 > 30 (pieces 33.3).
				for (int i = 0; i < numAdditionalPoints; ++i)
				{
					bool dequeued = edgeHeap.Dequeue(out entry);

					entry.AddPoint();
					edgeHeap.Enqueue(entry);
				}

				// Insert the additional points evenly along each subdivided edge
				while (edgeHeap.Dequeue(out entry))
				{
					if (entry.m_numAdditionalPoints > 0)
					{
						float LerpStep = 1.0f / (entry.m_numAdditionalPoints + 1);
						Vector2 lerpOffset = (entry.m_endNode.Value - entry.m_startNode.Value) * LerpStep;

						// Points are inserted right after the start node while walking back from
						// the end, so they end up in ascending order. Example: from 0 to 3 with
						// two points the offset is 1, and inserting 2 then 1 gives 0, 1, 2, 3.
						Vector2 nextPos = entry.m_endNode.Value - lerpOffset;
						for (int i = 0; i < entry.m_numAdditionalPoints; ++i)
						{
							var newNode = points.AddAfter(entry.m_startNode, nextPos);
							nextPos -= lerpOffset;
						}
					}
				}
			}
			else if (numPoints > numTargetPoints)
			{
				// Insert every edge into the heap ordered by the shortest length,
				//	remove the shortest edge (skipping entries whose nodes are no longer neighbours),
				//	drop one of its end points and re-insert it, until the desired amount of points remains

				PriorityQueue<EdgeHeapEntry> edgeHeap = new PriorityQueue<EdgeHeapEntry>(new EdgeHeapEntry.MinComparer(), numPoints);
				for (var node = points.First.Next; node != null; node = node.Next)
				{
					edgeHeap.Enqueue(new EdgeHeapEntry(node.Previous, node));
				}

				int numPointsToRemove = (numPoints - numTargetPoints);
				for (int i = 0; i < numPointsToRemove; ++i)
				{
					EdgeHeapEntry entry;
					bool dequeued = false;
					// Entries whose nodes are no longer neighbours were made stale by an earlier
					// removal and are skipped until a current edge appears.
					do
					{
						dequeued = edgeHeap.Dequeue(out entry);
					}
					while (entry.m_endNode != entry.m_startNode.Next);

					// The entry was dequeued with a Min-comparer, 
					//	so this length is shortest
					LinkedListNode<Vector2> smallNode = entry.m_startNode;
					LinkedListNode<Vector2> largeNode = entry.m_endNode;

					// A missing neighbour counts as infinitely long, so the stroke's first and
					// last points are never removed. With no previous edge the end node goes, and
					// with no next edge the start node goes.
					float prevLengthSq = (smallNode.Previous != null ? (smallNode.Value - smallNode.Previous.Value).sqrMagnitude : float.MaxValue);
					float nextLengthSq = ((largeNode.Next != null) ? (largeNode.Next.Value - largeNode.Value).sqrMagnitude : float.MaxValue);

					// Removing the point beside the shorter neighbouring edge merges that edge
					// with this one, which keeps the new edge as short as possible.
					if(prevLengthSq < nextLengthSq)
					{
						entry.m_startNode = smallNode.Previous;
						points.Remove(smallNode);
					}
					else
					{	// even if both are float.MaxValue, the end-point is preferable to keep
						entry.m_endNode = largeNode.Next;
						points.Remove(largeNode);
					}

					// The merged edge is queued fresh; old entries touching the removed node stay
					// in the heap and are filtered by the adjacency check above.
					edgeHeap.Enqueue(new EdgeHeapEntry(entry.m_startNode, entry.m_endNode));
				}
			}

			if (_generateEqualisedPoints)
			{
				_debugEqualisedPoints = new GesturePointCollection(c_numSamplePoints);
				_debugEqualisedPoints.AddRange(points);
			}

			// normalisation
			ScalePointCollection(points);

			points_out = new GesturePointCollection(c_numSamplePoints);
			points_out.AddRange(points);

			t_preProcessTime_raw = DateTime.Now.Ticks - preprocess_startticks;
			t_preProcessTime = (float)t_preProcessTime_raw / TimeSpan.TicksPerMillisecond;

			return points_out;
		}

		/// <summary>
		/// Returns true only when a definite gesture is found. If no shape is within
		/// c_idealSearchDist, the best shape below c_maxSearchDist goes to _outPossibleGesture and
		/// the result is false. Both outputs are null if nothing qualifies. _inputShape must hold
		/// at least as many points as each stored shape.
		/// </summary>
		public static bool Classify(out Gesture _outGesture, out Gesture _outPossibleGesture, Gesture.Shape _inputShape, float _holdTime, GestureSet _gestureSet)
		{
			DateTime before = DateTime.Now;
			long cl_startticks = before.Ticks;

			// Find upper limit on number of shapes
			int numShapes = 0;
			// The total shape count bounds the size of both queues.
			foreach (Gesture gesture in _gestureSet.Gestures)
			{
				numShapes += gesture.Shapes.Count;
			}

			PriorityQueue<ShapeResult> validShapes = new PriorityQueue<ShapeResult>(new ShapeResult.MinDistanceComparer(), numShapes);
			PriorityQueue<ShapeResult> possibleShapes = new PriorityQueue<ShapeResult>(new ShapeResult.MinDistanceComparer(), numShapes);

			foreach (Gesture gesture in _gestureSet.Gestures)
			{
				// A gesture with MinHoldTime 0 is always considered; otherwise the hold time must
				// strictly exceed it.
				if (_holdTime > gesture.MinHoldTime || gesture.MinHoldTime == 0.0f)
				{
					foreach (Gesture.Shape shape in gesture.Shapes)
					{
						float distance = CalculateDistance(_inputShape, gesture, shape);

						if (distance < c_idealSearchDist)
						{
							validShapes.Enqueue(new ShapeResult(gesture, shape, distance));
						}
						else if (distance < c_maxSearchDist)
						{
							possibleShapes.Enqueue(new ShapeResult(gesture, shape, distance));
						}
					}
				}
			}

			ShapeResult[] shapeResults = new ShapeResult[c_shapeSampleSize];
			int shapeResultCount = 0;
			ShapeResult result;

			// Both queues dequeue in ascending distance, so these are the closest matches.
			while (shapeResultCount < c_shapeSampleSize && validShapes.Dequeue(out result))
			{
				shapeResults[shapeResultCount++] = result;
			}

			// Possible matches are used only when no valid match exists.
			bool bFoundPossibleGesture = (shapeResultCount == 0);
			if (bFoundPossibleGesture)
			{
				while (shapeResultCount < c_shapeSampleSize && possibleShapes.Dequeue(out result))
				{
					shapeResults[shapeResultCount++] = result;
				}
			}

			Gesture definiteGesture = null;
			if (shapeResultCount > 0)
			{
				// Evaluate the result-set by cumulating the weightings against each gesture
				Dictionary<Gesture, GestureCount> gestureCounts = new Dictionary<Gesture, GestureCount>();

				float maxDistance = shapeResults[shapeResultCount - 1].m_distance;
				float maxCount = 0.0f;

				for (int i = 0; i < shapeResultCount; ++i)
				{
					Gesture thisGesture = shapeResults[i].m_gesture;

					// Each result weighs maxDistance divided by its own distance, where
					// maxDistance belongs to the farthest sampled result, so the farthest weighs
					// 1. Example: distances 100, 200 and 400 for gestures A, B and A give weights
					// 4, 2 and 1, so A totals 5 against B's 2 and wins.
					float distance = maxDistance / shapeResults[i].m_distance;

					GestureCount thisCount = null;
					if (gestureCounts.TryGetValue(thisGesture, out thisCount))
					{
						thisCount.m_count += distance;

						// Only a strictly greater total changes the winner, so on a tie the
						// gesture that reached it first stays.
						if (thisCount.m_count > maxCount)
						{
							definiteGesture = thisGesture;
							maxCount = thisCount.m_count;
						}
					}
					else
					{
						gestureCounts[thisGesture] = new GestureCount(distance);

						if (distance > maxCount)
						{
							definiteGesture = thisGesture;
							maxCount = distance;
						}
					}
				}
			}

			t_classifyTime = (float)(DateTime.Now.Ticks - cl_startticks) / TimeSpan.TicksPerMillisecond;

			if (bFoundPossibleGesture)
			{
				_outGesture = null;
				_outPossibleGesture = definiteGesture;
			}
			else
			{
				_outGesture = definiteGesture;
				_outPossibleGesture = null;
			}

			return (_outGesture != null);
		}

		private struct ShapeResult
		{
			public Gesture m_gesture;
			public Gesture.Shape m_shape;
			public float m_distance;

			public ShapeResult(Gesture _gesture, Gesture.Shape _shape, float _distance)
			{
				m_gesture = _gesture;
				m_shape = _shape;
				m_distance = _distance;
			}


			/// <summary>
			/// Ascending order makes the queue dequeue the closest shape first.
			/// </summary>
			public class MinDistanceComparer : Comparer<ShapeResult>
			{
				public override int Compare(ShapeResult _a, ShapeResult _b)
				{
					return _a.m_distance < _b.m_distance ? -1 : (_a.m_distance == _b.m_distance ? 0 : 1);
				}
			}

		}

		/// <summary>
		/// A class rather than a struct, so the total can be increased in place through the
		/// reference returned by TryGetValue.
		/// </summary>
		private class GestureCount
		{
			public float m_count;

			public GestureCount(float _c) { m_count = _c; }
		}

		/// <summary>
		/// An edge between two adjacent list nodes, used as a heap entry both when inserting points
		/// and when removing them.
		/// </summary>
		private struct EdgeHeapEntry
		{
			public LinkedListNode<Vector2> m_startNode;
			public LinkedListNode<Vector2> m_endNode;
			public float m_lengthSq;

			// the distance between points if they were divided evenly
			public float m_segmentLengthSq;

			// how many extra points should be added if this is selected
			public int m_numAdditionalPoints;

			public EdgeHeapEntry(LinkedListNode<Vector2> _startNode, LinkedListNode<Vector2> _endNode)
			{
				m_startNode = _startNode;
				m_endNode = _endNode;
				m_lengthSq = (_endNode.Value - _startNode.Value).sqrMagnitude;

				m_segmentLengthSq = m_lengthSq;
				m_numAdditionalPoints = 0;
			}

			/// <summary>
			/// Counts one more point on this edge; the piece measure becomes the squared length
			/// divided by the number of pieces, so 90 with two added points gives 30.
			/// </summary>
			public void AddPoint()
			{
				m_numAdditionalPoints += 1;
				m_segmentLengthSq = m_lengthSq / (m_numAdditionalPoints + 1);
			}


			public class MinComparer : Comparer<EdgeHeapEntry>
			{
				public override int Compare(EdgeHeapEntry _a, EdgeHeapEntry _b)
				{
					return _a.m_segmentLengthSq < _b.m_segmentLengthSq ? -1 : (_a.m_segmentLengthSq == _b.m_segmentLengthSq ? 0 : 1);
				}
			}

			/// <summary>
			/// Inverting the order puts the edge with the longest pieces first.
			/// </summary>
			public class MaxComparer : Comparer<EdgeHeapEntry>
			{
				public override int Compare(EdgeHeapEntry _a, EdgeHeapEntry _b)
				{
					return _a.m_segmentLengthSq > _b.m_segmentLengthSq ? -1 : (_a.m_segmentLengthSq == _b.m_segmentLengthSq ? 0 : 1);
				}
			}
		}

		/// <summary>
		/// Moves the bounding-box centre to the origin and scales both axes by one factor so the
		/// box fits within c_standardSizeX by c_standardSizeY. Example: a box 100 wide and 200 tall
		/// gives factors 9.6 and 3.2; 3.2 is used, which yields 320 by 640.
		/// </summary>
		private static void ScalePointCollection(LinkedList<Vector2> _points)
		{
			// normalisation
			Vector2 minPoint = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 maxPoint = new Vector2(float.MinValue, float.MinValue);

			int pointCount = 0;
			foreach (Vector2 pt in _points)
			{
				minPoint = Vector2.Min(minPoint, pt);
				maxPoint = Vector2.Max(maxPoint, pt);
				pointCount++;
			}

			Vector2 centroid = (minPoint + maxPoint) * 0.5f;
			float sizeFactorX = c_standardSizeX / (maxPoint.x - minPoint.x);
			float sizeFactorY = c_standardSizeY / (maxPoint.y - minPoint.y);

			float sizeFactor = Math.Min(sizeFactorX, sizeFactorY);

			for (LinkedListNode<Vector2> node = _points.First; node != null; node = node.Next)
			{
				Vector2 pt = node.Value - centroid;
				node.Value = new Vector2(pt.x * sizeFactor, pt.y * sizeFactor);
			}
		}

		/// <summary>
		/// Sums squared distances, pairing input points in order with gesture points from
		/// _firstGesturePointIdx and wrapping around. With 4 points and start 2, forward visits 2,
		/// 3, 0, 1 and backward visits 2, 1, 0, 3. The input must hold at least as many points as
		/// the gesture.
		/// </summary>
		private static float AccumulateDistances(GesturePointCollection _inputPoints, GesturePointCollection _gesturePoints, int _firstGesturePointIdx, bool _searchForward)
		{
			int numTargetPoints = _gesturePoints.Count;
			int lpIdx = -1;
			float distance = 0.0f;

			if (_searchForward)
			{
				for (int i = _firstGesturePointIdx; i < numTargetPoints; ++i)
				{
					distance += (_inputPoints[++lpIdx] - _gesturePoints[i]).sqrMagnitude;
				}

				for (int i = 0; i < _firstGesturePointIdx; ++i)
				{
					distance += (_inputPoints[++lpIdx] - _gesturePoints[i]).sqrMagnitude;
				}
			}
			else
			{
				for (int i = _firstGesturePointIdx; i >= 0; --i)
				{
					distance += (_inputPoints[++lpIdx] - _gesturePoints[i]).sqrMagnitude;
				}

				for (int i = numTargetPoints - 1; i > _firstGesturePointIdx; --i)
				{
					distance += (_inputPoints[++lpIdx] - _gesturePoints[i]).sqrMagnitude;
				}
			}

			return distance;
		}

		/// <summary>
		/// Returns the index of the closest point by squared distance, the first one on ties, or -1
		/// for an empty collection.
		/// </summary>
		private static int FindNearestPoint(Vector2 _pos, GesturePointCollection _points)
		{
			float bestDistance = float.MaxValue;
			int nearestIdx = -1;

			int numPoints = _points.Count;
			for (int i = 0; i < numPoints; ++i)
			{
				float dist = (_pos - _points[i]).sqrMagnitude;
				if (dist < bestDistance)
				{
					bestDistance = dist;
					nearestIdx = i;
				}
			}

			return nearestIdx;
		}

		private static float CalculateDistance(Gesture.Shape _inputShape, Gesture _gesture, Gesture.Shape _gestureShape)
		{
			int inputNumPoints = _inputShape.Points.Count;

			// Starting forward at index 0 pairs the i-th input point with the i-th shape point.
			int nearestIdx = 0;

			float distance = AccumulateDistances(_inputShape.Points, _gestureShape.Points, nearestIdx, true);

			return distance;
		}
	}
}
