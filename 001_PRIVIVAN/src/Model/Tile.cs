/*
 * Square board cell used for pathfinding and line of sight. A tile blocks movement when it has an
 * obstacle or a character, and blocks sight when it has a sight block or a character.
 * FindNeighbours must run first: it stores the up to eight existing surrounding tiles, and
 * Neighbours casts that list to List<Tile>. Neighbours then keeps passable orthogonal tiles, plus
 * diagonal tiles whose two corner tiles both exist and at least one of which is passable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model {
    public class Tile : IHasNeighbours {
        public Point LocationStraight;
        public int X { get { return LocationStraight.X; }}
        public int Y { get { return LocationStraight.Y; }}
        public float elevation {get; set;}

        public bool hasObstacle;
        public bool hasSightblock;
        public bool hasCharacter;
        
        public bool Passable {
          get { return !hasObstacle && !hasCharacter; }
        }
        
        public bool Seethrough {
          get { return !hasSightblock && !hasCharacter; }
        }
        
        public IEnumerable AllNeighbours {get;set;}
        
        /// <summary>
        /// A new list is built on each access, so the result reflects the current obstacle and
        /// character flags.
        /// </summary>
        public IEnumerable Neighbours {
        get {
            var result = new List<Tile>();
            foreach (Tile t in (List<Tile>)AllNeighbours) {
              if (t.Passable) {
                var dx = Mathf.Abs(t.LocationStraight.X - LocationStraight.X);
                var dy = Mathf.Abs(t.LocationStraight.Y - LocationStraight.Y);
                // A sum of 1 means an orthogonal step. A sum of 2 means a diagonal step such as
                // (0,0) to (1,1), whose corner tiles are (1,0) and (0,1).
                var sum = dx + dy;
                if (sum == 1) result.Add(t);
                else {
                  // dx and dy are both 1 because it's a neighbour.check existence of the two tiles to the side of either the x or y shift
                  Tile sideX = null, sideY = null;
                  foreach (Tile te in (List<Tile>)AllNeighbours) {
                    if ((te.LocationStraight.X == t.LocationStraight.X) && 
                      (te.LocationStraight.Y == LocationStraight.Y)) {
                        sideX = te; break;
                    }
                  }
                    foreach (Tile te in (List<Tile>)AllNeighbours) {
                    if ((te.LocationStraight.Y == t.LocationStraight.Y) && 
                      (te.LocationStraight.X == LocationStraight.X)) {
                        sideY = te; break;
                    }
                  }
                  // A diagonal is refused at the board edge, where a corner tile is missing, and
                  // when both corners are blocked. This keeps paths from cutting between two
                  // blocked corners.
                  if ((sideX != null) && (sideY != null)) {
                    if ((sideX.Passable) || (sideY.Passable)) {
                      result.Add(t);    
                    }
                  }
                }
              }
            }
            return result;
          }
        }

        public Tile(int _x, int _y, bool free) {
          LocationStraight = new Point(_x,_y); 
          hasObstacle = !free; 
        }

        /// <summary>
        /// A new list is built on each call, so callers may change it. It lists the eight offsets
        /// clockwise, starting at (0,1).
        /// </summary>
        public static List<Point> NeighbourShift {
            get {
                return new List<Point>(8) { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(1, -1), 
                new Point(0, -1), new Point(-1, -1), new Point(-1, 0), new Point(-1, 1) };
            }
        }
        
        public override string ToString() {
            return string.Format("Tile({0}, {1})", X, Y);
        }
        
        public void FindNeighbours(Dictionary<Point,Tile> Board) {
            var p = new List<Tile>();
            int nx,ny;
            Point np;
            foreach (Point np1 in NeighbourShift) {
                nx = X+np1.X;
                ny = Y+np1.Y;
                np = new Point(nx,ny);
                // Offsets that fall outside the board are dropped, so edge tiles have fewer than
                // eight neighbours.
                if (Board.ContainsKey(np)) {
                  p.Add(Board[np]);
                }
            }
            AllNeighbours = p;
        }
    }
}
