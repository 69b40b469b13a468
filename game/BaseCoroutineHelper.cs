/*
 * Runs coroutines for the resource updater; Instance lives on the root object like the other
 * services.
 */
public class BaseCoroutineHelper : SingletonMonoBehaviour<BaseCoroutineHelper>
{
}
