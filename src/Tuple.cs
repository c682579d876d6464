/*
 * Generic pair and triple holders whose values are fixed in the constructor; outside code reads
 * them through First and Second, or Item1 to Item3.
 */
using System;

public class Tuple<T1, T2>
{
    public Tuple(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }

    public T1 First { get; private set; }
    public T2 Second { get; private set; }
}

public class Tuple<T1, T2, T3>
{

    public Tuple(T1 item1, T2 item2, T3 item3)
    {
        this.Item1 = item1;
        this.Item2 = item2;
        this.Item3 = item3;
    }

    public T1 Item1 { get; private set; }
    public T2 Item2 { get; private set; }
    public T3 Item3 { get; private set; }

}
