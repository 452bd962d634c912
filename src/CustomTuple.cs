// use for union types
// useful when a method return string if sucess or fail on an edge case, for example
// use as POD, better if all members are readonly, but it's not intended to be very immutable

// provides an easy syntax to:
// tuple = CustomTuple.New(someInt, someString); // someInt and someString are already declared
// isCached = tuple.First;
// num = tuple.Second;
public class CustomTuple<T1, T2>
{
    /// <summary>
    /// Internal, so outside this assembly instances come only from CustomTuple.New.
    /// </summary>
    internal CustomTuple(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }

    /// <summary>
    /// Private setters fix the values after construction, though reference-type members can still
    /// change.
    /// </summary>
    public T1 First { get; private set; }
    public T2 Second { get; private set; }
}

// provides type inference:
// CustomTuple<int, string> someType = CustomTuple.New(someInt, someString);
public static class CustomTuple
{
    public static CustomTuple<T1, T2> New<T1, T2>(T1 first, T2 second)
    {
        return new CustomTuple<T1, T2>(first, second);
    }
}
