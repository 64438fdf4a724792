// Stand-in for XNA's touch input (Microsoft.Xna.Framework.Input.Touch): the phone host puts fingers
// down (TouchPanel.Press), moves and lifts them; GetState reports each finger once as Pressed, then
// as Moved while it stays down, and once as Released after it is lifted.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input.Touch
{
    public enum TouchLocationState
    {
        Invalid = 0,
        Released = 1,
        Pressed = 2,
        Moved = 3
    }

    public struct TouchLocation : IEquatable<TouchLocation>
    {
        private readonly int _id;
        private readonly Vector2 _position;
        private readonly TouchLocationState _state;

        public TouchLocation(int id, TouchLocationState state, Vector2 position)
        {
            _id = id; _state = state; _position = position;
        }

        public int Id { get { return _id; } }
        public Vector2 Position { get { return _position; } }
        public TouchLocationState State { get { return _state; } }

        public bool Equals(TouchLocation other) { return _id == other._id && _state == other._state && _position == other._position; }
        public override bool Equals(object obj) { return obj is TouchLocation && Equals((TouchLocation)obj); }
        public override int GetHashCode() { return _id ^ ((int)_state << 24) ^ _position.GetHashCode(); }
        public static bool operator ==(TouchLocation a, TouchLocation b) { return a.Equals(b); }
        public static bool operator !=(TouchLocation a, TouchLocation b) { return !a.Equals(b); }
        public override string ToString() { return "{Id:" + _id + " State:" + _state + " Position:" + _position + "}"; }
    }

    /// <summary>The fingers seen by one TouchPanel.GetState call (read-only).</summary>
    public struct TouchCollection : IList<TouchLocation>
    {
        private readonly TouchLocation[] _items;

        public TouchCollection(TouchLocation[] touches) { _items = touches ?? new TouchLocation[0]; }

        private TouchLocation[] Items { get { return _items ?? new TouchLocation[0]; } }

        public bool IsConnected { get { return true; } }
        public int Count { get { return Items.Length; } }
        public bool IsReadOnly { get { return true; } }

        public TouchLocation this[int index]
        {
            get { return Items[index]; }
            set { throw new NotSupportedException(); }
        }

        public bool FindById(int id, out TouchLocation touchLocation)
        {
            foreach (var t in Items)
                if (t.Id == id) { touchLocation = t; return true; }
            touchLocation = default(TouchLocation);
            return false;
        }

        public int IndexOf(TouchLocation item) { return Array.IndexOf(Items, item); }
        public bool Contains(TouchLocation item) { return IndexOf(item) >= 0; }
        public void CopyTo(TouchLocation[] array, int arrayIndex) { Items.CopyTo(array, arrayIndex); }
        public void Insert(int index, TouchLocation item) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        public void Add(TouchLocation item) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public bool Remove(TouchLocation item) { throw new NotSupportedException(); }

        public IEnumerator<TouchLocation> GetEnumerator() { return ((IEnumerable<TouchLocation>)Items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class TouchPanel
    {
        private class Finger
        {
            public int Id;
            public Vector2 Position;
            public TouchLocationState State;
            public bool LiftPending;
        }

        private static readonly object _lock = new object();
        private static readonly List<Finger> _fingers = new List<Finger>();
        private static int _nextId = 1;

        /// <summary>
        /// Reports every finger, then moves each on: Pressed becomes Moved, a lifted finger is
        /// reported Released once and then forgotten. A finger lifted before it was ever reported
        /// is still reported Pressed first, so no tap is lost between two reads.
        /// </summary>
        public static TouchCollection GetState()
        {
            lock (_lock)
            {
                var result = new TouchLocation[_fingers.Count];
                for (int i = 0; i < _fingers.Count; i++)
                    result[i] = new TouchLocation(_fingers[i].Id, _fingers[i].State, _fingers[i].Position);

                for (int i = _fingers.Count - 1; i >= 0; i--)
                {
                    var f = _fingers[i];
                    if (f.State == TouchLocationState.Released) _fingers.RemoveAt(i);
                    else if (f.LiftPending) f.State = TouchLocationState.Released;
                    else f.State = TouchLocationState.Moved;
                }
                return new TouchCollection(result);
            }
        }

        /// <summary>Host side: puts a new finger down at (x, y) in screen pixels; gives its id.</summary>
        public static int Press(float x, float y)
        {
            lock (_lock)
            {
                var f = new Finger { Id = _nextId++, Position = new Vector2(x, y), State = TouchLocationState.Pressed };
                _fingers.Add(f);
                return f.Id;
            }
        }

        /// <summary>Host side: moves a finger that is down.</summary>
        public static void Move(int id, float x, float y)
        {
            lock (_lock)
            {
                foreach (var f in _fingers)
                    if (f.Id == id && !f.LiftPending && f.State != TouchLocationState.Released)
                        f.Position = new Vector2(x, y);
            }
        }

        /// <summary>Host side: lifts one finger.</summary>
        public static void Release(int id)
        {
            lock (_lock)
            {
                foreach (var f in _fingers)
                    if (f.Id == id) Lift(f);
            }
        }

        /// <summary>Host side: lifts every finger.</summary>
        public static void ReleaseAll()
        {
            lock (_lock)
            {
                foreach (var f in _fingers) Lift(f);
            }
        }

        /// <summary>Host side: forgets every finger at once (a fresh start).</summary>
        public static void Reset()
        {
            lock (_lock) { _fingers.Clear(); }
        }

        private static void Lift(Finger f)
        {
            if (f.State == TouchLocationState.Pressed) f.LiftPending = true;
            else f.State = TouchLocationState.Released;
        }
    }
}
