/*
 * Describes where the cat can stand and how it moves between those spots. Setup lays out a start
 * spot near the camera, six hexagon corners and the hexagon centre, and gives each a selection
 * weight. It then loads a table of Movement entries from Movements.xml, indexed by source and
 * destination, and takes the source-0-to-0 entry's animations as the ready animations.
 * ChooseCatPos draws a weighted random destination, SetForbiddenPositions zeroes weights to
 * exclude spots, and the lookup methods bound-check indices before reading the table.
 */
using System;
using System.Linq;
using UnityEngine;


namespace BallGame
{
    /// <summary>
    /// A spot in the world plus the weight ChooseCatPos draws it with; zero weight excludes it from
    /// the draw.
    /// </summary>
    internal class CatPosition
    {
        // Position
        public Vector3 position { get; internal set; }

        // Base weight
        public float baseWeight { get; internal set; }
    }


    public class MovementInfo
    {
        private Vector3 m_nominalStart;
        /// <summary>
        /// Index 0 is the start spot, 1 to 6 are the hexagon corners and 7 is the centre, all at y
        /// = 0.
        /// </summary>
        private CatPosition[] m_catPositions;
        /// <summary>
        /// Movement for each [source, destination] pair; null means that move is not possible.
        /// </summary>
        private Movement[,] m_catMovements;
        /// <summary>
        /// Animations from the XML entry whose source and destination are both 0; stays null if
        /// that entry is absent.
        /// </summary>
        private string[] m_catReadyAnims;


        public static MovementInfo Create(Vector3 _cameraPos, Vector3 _hexagonCentre)
        {
            MovementInfo movementInfo = new MovementInfo();
            movementInfo.Setup(_cameraPos, _hexagonCentre);
            return movementInfo;
        }


        /// <summary>
        /// Out-of-range indices are ignored and a null array does nothing; only another Setup
        /// restores the weights.
        /// </summary>
        public void SetForbiddenPositions(uint[] _forbiddenPositions)
        {
            if (_forbiddenPositions != null)
            {
                uint numForbiPositions = (uint)m_catPositions.Length;
                foreach (uint forbiddenPosition in _forbiddenPositions)
                {
                    if (forbiddenPosition < numForbiPositions)
                    {
                        m_catPositions[forbiddenPosition].baseWeight = 0f;
                    }
                }
            }
        }


        public void Setup(Vector3 _cameraPos, Vector3 _hexagonCentre)
        {
            // Corners sit at twice this radius, because each direction such as (-1, 0, sqrt3) has
            // length 2. So every corner is 220 units from the centre and from its neighbours.
            float pathRadius = 110;
            float sqrt3 = (float)Math.Sqrt(3);

            // Both inputs are flattened to y = 0: the start spot lies 25 units from the camera
            // along -z, and the centre is the camera position plus _hexagonCentre.
            m_nominalStart = _cameraPos;
            m_nominalStart.y = 0;

            Vector3 thisCentre = m_nominalStart + _hexagonCentre;
            thisCentre.y = 0f;

            // Sized to MAX + 1 so that every HexagonPositionIndex value is a valid index; entries
            // 0 to 7 are filled below.
            m_catPositions = new CatPosition[(int)GameCodeShared.HexagonPositionIndex.MAX + 1];
            for (uint Idx = 0; Idx < m_catPositions.Length; ++Idx)
            {
                m_catPositions[Idx] = new CatPosition();
            }

            m_catPositions[0].position = m_nominalStart + new Vector3(0, 0, -25);
            m_catPositions[1].position = thisCentre + new Vector3(-1, 0, sqrt3) * pathRadius;
            m_catPositions[2].position = thisCentre + new Vector3(-2, 0, 0) * pathRadius;
            m_catPositions[3].position = thisCentre + new Vector3(-1, 0, -sqrt3) * pathRadius;
            m_catPositions[4].position = thisCentre + new Vector3(1, 0, -sqrt3) * pathRadius;
            m_catPositions[5].position = thisCentre + new Vector3(2, 0, 0) * pathRadius;
            m_catPositions[6].position = thisCentre + new Vector3(1, 0, sqrt3) * pathRadius;
            m_catPositions[7].position = thisCentre;


            // Weights are relative: with the cat at 1, the other weights sum to 19, so spot 6 is
            // drawn with chance 5/19.
            m_catPositions[0].baseWeight = 0;
            m_catPositions[1].baseWeight = 5;
            m_catPositions[2].baseWeight = 3;
            m_catPositions[3].baseWeight = 2;
            m_catPositions[4].baseWeight = 2;
            m_catPositions[5].baseWeight = 3;
            m_catPositions[6].baseWeight = 5;
            m_catPositions[7].baseWeight = 4;

            m_catMovements = new Movement[(int)(GameCodeShared.HexagonPositionIndex.MAX + 1), (int)(GameCodeShared.HexagonPositionIndex.MAX + 1)];

            // Loading
            System.Xml.Serialization.XmlSerializer reader =
                new System.Xml.Serialization.XmlSerializer(typeof(Movement[]));

            Movement[] movements = null;
            string filePath = BaseBallGame.configPath + "Movements.xml";
            // Reads through TitleContainer from the configuration path, and the stream is disposed
            // once deserialised.
            using (System.IO.Stream stream = TitleContainer.OpenStream(filePath))
            {
                movements = (Movement[])reader.Deserialize(stream);
            }

            if (movements != null)
            {
                foreach (Movement movement in movements)
                {
                    // Entries that are null or have either index above MAX are skipped, and a
                    // later entry for the same pair replaces an earlier one.
                    if (movement != null && movement.m_srcIdx <= (uint)GameCodeShared.HexagonPositionIndex.MAX &&
                        movement.m_dstIdx <= (uint)GameCodeShared.HexagonPositionIndex.MAX)
                    {
                        if (movement.m_srcIdx == movement.m_dstIdx)
                        {
                            // The ready animation is when the source and destination is the same position
                            // This is just a work-around to define it in the xml without making a new class
                            if (movement.m_srcIdx == 0)
                            {
                                // Same-index entries for spots other than 0 are ignored.
                                m_catReadyAnims = movement.m_anims;
                            }
                        }
                        else
                        {
                            m_catMovements[movement.m_srcIdx, movement.m_dstIdx] = movement;
                        }
                    }
                }
            }
            else
            {
                // If deserialisation yields null, a table is generated for every pair, the
                // same-index ones included, with two names each, such as Move1:3 and AltMove1:3.
                for (uint src = 0; src < m_catMovements.GetLength(0); ++src)
                {
                    for (uint dst = 0; dst < m_catMovements.GetLength(1); ++dst)
                    {
                        m_catMovements[src, dst] = new Movement(src, dst);
                        m_catMovements[src, dst].m_anims = new string[2];
                        m_catMovements[src, dst].m_anims[0] = String.Format("Move{0}:{1}", src, dst);
                        m_catMovements[src, dst].m_anims[1] = String.Format("AltMove{0}:{1}", src, dst);
                    }
                }

                int numMovements = 0;
                foreach (Movement movement in m_catMovements)
                {
                    if (movement != null)
                    {
                        ++numMovements;
                    }
                }


                movements = new Movement[numMovements];

                foreach (Movement movement in m_catMovements)
                {
                    if (movement != null)
                    {
                        // Fills the array from the end backwards, so the last non-null movement
                        // found lands at index 0.
                        movements[--numMovements] = movement;
                    }
                }

                // Saving
                reader =
                    new System.Xml.Serialization.XmlSerializer(typeof(Movement[]));

                // Serialises the generated table in the same Movement[] layout the loader reads.
                System.IO.StringWriter textWriter = new System.IO.StringWriter();
                reader.Serialize(textWriter, movements);
                String xmlStr = textWriter.ToString();

                String[] words = xmlStr.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// Draws a spot other than _src with chance proportional to its weight; returns _src when
        /// no other spot has a weight above zero.
        /// </summary>
        public uint ChooseCatPos(uint _src, System.Random _rand)
        {
            // Get the weight sum
            float weightSum = 0f;
            int numPositions = 0;
            for (uint catPosIdx = 0; catPosIdx < m_catPositions.Length; ++catPosIdx)
            {
                if (catPosIdx != _src && m_catPositions[catPosIdx].baseWeight > 0f)
                {
                    weightSum += m_catPositions[catPosIdx].baseWeight;
                    ++numPositions;
                }
            }


            // Early out - This is just to save us from entering an infinite loop
            if (numPositions == 0)
            {
                return _src;
            }


            // Now find the position
            while (true)
            {
                // Walks the spots, subtracting weights until the draw is used up. For example,
                // with _src 1 and a draw of 4.0, spot 2 leaves 1 and spot 3 leaves -1, so 3 is
                // chosen. The loop draws again if rounding leaves the value above zero after the
                // last spot.
                float randNum = (float)_rand.NextDouble() * weightSum;

                for (uint catPosIdx = 0; catPosIdx < m_catPositions.Length; ++catPosIdx)
                {
                    if (catPosIdx != _src)
                    {
                        randNum -= m_catPositions[catPosIdx].baseWeight;
                        if (randNum <= 0f)
                        {
                            return catPosIdx;
                        }
                    }
                }
            }
        }


        public uint GetNumCatPositions() { return (uint)m_catPositions.Length; }
        /// <summary>
        /// True only when both indices are in range and a movement is defined for the pair.
        /// </summary>
        public bool CanCatMove(uint _start, uint _dst)
        {
            if (_start < m_catPositions.Length &&
                _dst < m_catPositions.Length &&
                _start < m_catMovements.GetLength(0) &&
                _dst < m_catMovements.GetLength(1) &&
                m_catMovements[_start, _dst] != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for out-of-range indices as well as for undefined pairs, so callers need
        /// only a null check.
        /// </summary>
        public Movement GetCatMovement(uint _start, uint _dst)
        {
            if (_start < m_catPositions.Length &&
                _dst < m_catPositions.Length &&
                _start < m_catMovements.GetLength(0) &&
                _dst < m_catMovements.GetLength(1))
            {
                return m_catMovements[_start, _dst];
            }

            return null;
        }


        /// <summary>
        /// No bounds check here: _idx must be below GetNumCatPositions.
        /// </summary>
        public Vector3 GetCatPos(uint _idx)
        {
            return m_catPositions[_idx].position;
        }


        internal string[] GetReadyAnims()
        {
            return m_catReadyAnims;
        }
    }


    /// <summary>
    /// Public fields and a parameterless constructor let XmlSerializer read and write it; m_anims
    /// defaults to an empty array.
    /// </summary>
    public class Movement
    {
        public uint m_srcIdx;
        public uint m_dstIdx;
        public string[] m_anims = new string[0];

        public Movement() { }
        public Movement(uint _src, uint _dst)
        {
            m_srcIdx = _src;
            m_dstIdx = _dst;
        }
    }
}
