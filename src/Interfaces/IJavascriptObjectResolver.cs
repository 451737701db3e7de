/*
 * Looks up a handler object by name and reports through its bool whether one was found.
 */
namespace MelbeVik.Interfaces
{
	public interface IJavascriptObjectResolver
	{
		bool TryResolve(string objectName, out object handler);
	}
}
