/// <summary>
/// Reads three objects from the source in a fixed order: a version, an identity converted to a
/// CacheStrategy, and a nested source parsed as an EntityPart. The source must yield them in that
/// order.
/// </summary>
internal sealed class ProviderInfo
{
	private IntegerValue version;

	private CacheStrategy identity;

	private EntityPart keyInfo;

	public IntegerValue Version => version;

	public ProviderInfo(ProviderSource source)
	{
		version = (IntegerValue)(object)source.ReadObject();
		identity = CacheStrategy.GetInstance(source.ReadObject().ToAsn1Object());
		keyInfo = new EntityPart((ProviderSource)(object)source.ReadObject());
	}

	public CacheStrategy GetIdentity()
	{
		return identity;
	}

	public EntityPart GetKeyInfo()
	{
		return keyInfo;
	}
}
