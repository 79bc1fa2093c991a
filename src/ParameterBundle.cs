/*
 * Pairs a provider, which must not be null, with an attributes dictionary that may be null; both
 * are kept as given and returned by the getters.
 */
using System;
using System.Collections;

internal sealed class ParameterBundle
{
	private readonly Descriptor2 provider;

	private readonly IDictionary attributes;

	public Descriptor2 GetProvider()
	{
		return provider;
	}

	public IDictionary GetAttributes()
	{
		return attributes;
	}

	public ParameterBundle(Descriptor2 providerValue, IDictionary attributeValues)
	{
		if (providerValue == null)
		{
			throw new ArgumentNullException(StringTable.GetString(928618473));
		}
		provider = providerValue;
		attributes = attributeValues;
	}
}
