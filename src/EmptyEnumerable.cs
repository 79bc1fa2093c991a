/*
 * Provides one shared enumerable whose enumerator is the shared EmptyEnumerator.
 */
using System.Collections;

internal sealed class EmptyEnumerable : IEnumerable
{
	public static readonly IEnumerable Instance = new EmptyEnumerable();

	public IEnumerator GetEnumerator()
	{
		return EmptyEnumerator.Instance;
	}
}
