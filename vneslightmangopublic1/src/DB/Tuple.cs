/*
 * Small generic holders of two, three or four values, each set once through the constructor or the
 * static Create method and read through Item1 to Item4. The setters are private, so the slots
 * cannot be reassigned after construction, and the classes do not override equality, so two tuples
 * with the same items compare by reference.
 */
using System;

namespace vneslightmangopublic1.DB
{
    // Came up short when checking list of pairs of Tuple, so here's some custom made Tuples
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Same as the constructor; the class type arguments must still be written, as in
        /// Tuple&lt;int, string&gt;.Create(1, "a").
        /// </summary>
        public static Tuple<T1, T2> Create(T1 item1, T2 item2) {
            return new Tuple<T1, T2>(item1, item2);
        }
    }


    public class Tuple<T1, T2, T3>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }

        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public static Tuple<T1, T2, T3> Create(T1 item1, T2 item2, T3 item3)
        {
            return new Tuple<T1, T2, T3>(item1, item2, item3);
        }
    }


    public class Tuple<T1, T2, T3, T4>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }

        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        public static Tuple<T1, T2, T3, T4> Create(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            return new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4);
        }
    }
}
