using System.Collections.Generic;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// The nine pieces of the main quest's map, plus the false one from the card game.
    /// </summary>
    public class SchickmapState
    {
        public bool[] hasMappart = new bool[9];
        public bool hasFalsePiece;

        public int gotPieces { get { return System.Array.FindAll(hasMappart, b => b).Length; } }

        public bool started { get { return gotPieces > 0 || hasFalsePiece; } }

        /// <summary>
        /// One of the missing pieces; nothing once all are found.
        /// </summary>
        public void addRandomPiece()
        {
            List<int> missing = new List<int>();
            for (int i = 0; i < hasMappart.Length; i++)
                if (!hasMappart[i]) missing.Add(i);
            if (missing.Count > 0)
                hasMappart[missing[UnityEngine.Random.Range(0, missing.Count)]] = true;
        }

        public void setFalsePiece()
        {
            hasFalsePiece = true;
        }
    }
}
