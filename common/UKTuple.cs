using System.Collections.Generic;

/// <summary>
/// Factory for UKTuple, so the element types can be inferred from the arguments.
/// </summary>
public static class UKTuple
{
    public static UKTuple<A, B> Create<A, B>(A a, B b)
    {
        return new UKTuple<A, B>(a, b);
    }

    public static UKTuple<A, B, C> Create<A, B, C>(A a, B b, C c)
    {
        return new UKTuple<A, B, C>(a, b, c);
    }
}

/// <summary>
/// Pair value with the fields a and b. x and y name the same two fields for callers that hold
/// coordinates, e.g. a pixel position (x, y), and Item1 and Item2 read them like System.Tuple.
/// Being a struct, the default of an empty search (FirstOrDefault) is a pair of defaults, not
/// null.
/// </summary>
public struct UKTuple<A, B>
{
    public A a;
    public B b;

    public UKTuple(A a, B b)
    {
        this.a = a;
        this.b = b;
    }

    public A x
    {
        get { return a; }
        set { a = value; }
    }

    public B y
    {
        get { return b; }
        set { b = value; }
    }

    /// <summary>
    /// a and b under the names System.Tuple uses.
    /// </summary>
    public A Item1
    {
        get { return a; }
    }

    public B Item2
    {
        get { return b; }
    }

    /// <summary>
    /// Two tuples are equal when both elements are equal, so tuples work as dictionary keys.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is UKTuple<A, B>))
        {
            return false;
        }
        var other = (UKTuple<A, B>)obj;
        return EqualityComparer<A>.Default.Equals(a, other.a) && EqualityComparer<B>.Default.Equals(b, other.b);
    }

    public override int GetHashCode()
    {
        int h = 17;
        h = h * 31 + EqualityComparer<A>.Default.GetHashCode(a);
        h = h * 31 + EqualityComparer<B>.Default.GetHashCode(b);
        return h;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", a, b);
    }
}

/// <summary>
/// Triple value with the fields a, b and c; x, y and z name the same fields.
/// </summary>
public struct UKTuple<A, B, C>
{
    public A a;
    public B b;
    public C c;

    public UKTuple(A a, B b, C c)
    {
        this.a = a;
        this.b = b;
        this.c = c;
    }

    public A x
    {
        get { return a; }
        set { a = value; }
    }

    public B y
    {
        get { return b; }
        set { b = value; }
    }

    public C z
    {
        get { return c; }
        set { c = value; }
    }

    /// <summary>
    /// a, b and c under the names System.Tuple uses.
    /// </summary>
    public A Item1
    {
        get { return a; }
    }

    public B Item2
    {
        get { return b; }
    }

    public C Item3
    {
        get { return c; }
    }

    public override bool Equals(object obj)
    {
        if (!(obj is UKTuple<A, B, C>))
        {
            return false;
        }
        var other = (UKTuple<A, B, C>)obj;
        return EqualityComparer<A>.Default.Equals(a, other.a)
            && EqualityComparer<B>.Default.Equals(b, other.b)
            && EqualityComparer<C>.Default.Equals(c, other.c);
    }

    public override int GetHashCode()
    {
        int h = 17;
        h = h * 31 + EqualityComparer<A>.Default.GetHashCode(a);
        h = h * 31 + EqualityComparer<B>.Default.GetHashCode(b);
        h = h * 31 + EqualityComparer<C>.Default.GetHashCode(c);
        return h;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", a, b, c);
    }
}
