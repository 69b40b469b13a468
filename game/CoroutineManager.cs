/*
 * Runs coroutines for code that is not a component: Instance is the CoroutineManager that
 * GameEngineModule adds to the root object.
 */
public class CoroutineManager : SingletonMonoBehaviour<CoroutineManager>
{
}
