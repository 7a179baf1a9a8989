/*
 * Stores a position in a dungeon or on the map: level number, coordinates, dungeon name and
 * rotation, each behind a plain property. A new instance starts at the origin with rotation 0 and
 * dungeon "-none-". The ISaveLoad methods do nothing.
 */
using UnityEngine;
using System;

namespace PRIVIVAN.Model
{
    public class LocationState : ISaveLoad
    {
        private int _dLevel;
        private Vector3 _coords;
        private string _dungeon;
        private float _rotation;

        public int dlevel
        {
           get { return _dLevel; } 
           set { _dLevel = value;  }
        }

        public Vector3 coords
        {
            get { return _coords; }
            set { _coords = value; }
        }
        public string dungeon
        {
            get { return _dungeon; }
            set { _dungeon = value; }
        }
        public float rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public LocationState()
        {
            _coords = new Vector3();
            _rotation = 0;
            _dungeon = "-none-";
        }

        public void doSave()
        {            
        }
        public void doLoad()
        {
        }

        public override string ToString()
        {
            // Rounds each coordinate and the rotation to whole numbers for display; dlevel is not
            // printed.
            return String.Format("Loc {0}: {1}/{2}/{3} rot {4}", _dungeon, Mathf.Round( _coords.x), Mathf.Round(_coords.y), Mathf.Round(_coords.z), Mathf.Round(_rotation) );            
        }

    }
}
