// Stand-in for XNA's touch input (Microsoft.Xna.Framework.Input.Touch): the phone host puts fingers
// down (TouchPanel.Press) and lifts them; GetState reports each finger once as Pressed, then
// as Moved while it stays down, and once as Released after it is lifted.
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

    public struct TouchLocation
    {
        private readonly Vector2 _position;
        private readonly TouchLocationState _state;

        public TouchLocation(TouchLocationState state, Vector2 position)
        {
            _state = state; _position = position;
        }

        public Vector2 Position { get { return _position; } }
        public TouchLocationState State { get { return _state; } }
    }

    /// <summary>The fingers seen by one TouchPanel.GetState call.</summary>
    public struct TouchCollection
    {
        private readonly TouchLocation[] _items;

        public TouchCollection(TouchLocation[] touches) { _items = touches; }

        public IEnumerator<TouchLocation> GetEnumerator() { return ((IEnumerable<TouchLocation>)(_items ?? new TouchLocation[0])).GetEnumerator(); }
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
                    result[i] = new TouchLocation(_fingers[i].State, _fingers[i].Position);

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
