/// <summary>
/// Creates one shared T on the first Instance read, re-checking under a lock so that simultaneous
/// first reads do not each build an object. Destroy empties the slot, so the next read builds a
/// fresh T. The protected constructor asserts that no instance is stored yet.
/// </summary>
public class Singleton<T> where T : new()
{
    public static bool Exists
    {
        get
        {
            return instance != null;
        }
    }
    public static T Instance 
    {
        get
        {
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                        instance = new T();
                }
            }
            return instance;
        }
    }
    public static void Destroy()
    {
        instance = default(T);
    }
    protected Singleton()
    {
        GLogger.Assert(instance == null);
    }
    private static T instance;

    static readonly object _lock = new object();
}
