/*
 * Runs work off the main thread: RunAsync hands the action to the thread pool and logs what it
 * throws. GameEngineModule adds it to the root object.
 */
using System;
using System.Threading;

public class LoomMgr : SingletonMonoBehaviour<LoomMgr>
{
    public static void RunAsync(Action action)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                GLogger.Exception(e);
            }
        });
    }
}
