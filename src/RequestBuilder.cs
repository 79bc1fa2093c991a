/*
 * Builds a RequestContext through chained calls: each With and Configure method writes into the
 * one context created in the constructor and returns this builder. Calls can therefore come in any
 * order, each acting on what earlier calls left.
 */
using System;
using System.Collections.Generic;

internal sealed class RequestBuilder
    : IRequestBuilder, ITyped
{
    private readonly RequestContext _context;

    public RequestBuilder()
    {
        _context = new RequestContext();
    }

    public IRequestBuilder WithId(Guid id)
    {
        _context.Id = id;
        return this;
    }

    public IRequestBuilder WithRecord(Record record)
    {
        _context.AddRecord(record);
        return this;
    }

    public IRequestBuilder WithTimestamp(DateTime timestamp)
    {
        // The value is stored as UTC; a DateTime whose Kind is Unspecified is treated as local
        // time by ToUniversalTime.
        _context.SetTimestamp(timestamp.ToUniversalTime());
        return this;
    }

    public IRequestBuilder WithSize(int size)
    {
        _context.SetSize(size);
        return this;
    }

    public IRequestBuilder WithName(string name, string url)
    {
        _context.GetEndpoint().Name = name;
        _context.GetEndpoint().SetUrl(url);
        return this;
    }

    public IRequestBuilder WithNameAndConfigure(string name, string url, Action<Endpoint> configure)
    {
        _context.GetEndpoint().Name = name;
        _context.GetEndpoint().SetUrl(url);
        // The callback runs after the name and URL are set, so it sees them and may change them.
        configure(_context.GetEndpoint());
        return this;
    }

    public IRequestBuilder Configure(Action<Endpoint> configure)
    {
        configure(_context.GetEndpoint());
        return this;
    }

    public IRequestBuilder WithMetadata(IDictionary<string, string> metadata)
    {
        _context.GetMetadata().AddRange(metadata);
        return this;
    }

    public IRequestBuilder ConfigureMetadata(Action<PropertyBag> configure)
    {
        configure(_context.GetMetadata());
        return this;
    }

    public IRequestBuilder WithOptions(IDictionary<string, string> options)
    {
        _context.GetOptions().AddRange(options);
        return this;
    }

    public IRequestBuilder ConfigureOptions(Action<PropertyBag> configure)
    {
        configure(_context.GetOptions());
        return this;
    }

    public RequestContext AddSetting(string key, string value)
    {
        _context.AddSetting(key, value);
        // Returns the context rather than the builder, so builder chaining ends here.
        return _context;
    }

    Type ITyped.GetTargetType()
    {
        // Since the class is sealed, this is always RequestBuilder.
        return GetType();
    }
}
