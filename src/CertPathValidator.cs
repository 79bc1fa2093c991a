/// <summary>
/// Validates a chain of IPolicy entries against a SearchProfile. It finds an anchor for the last
/// chain element, then walks from that element down to index 0, running the Rules steps in a fixed
/// order while carrying the working policy, subject, address, policy tree and three counters from
/// one element to the next. Each element except index 0 also gets preparation steps that update
/// those carried values, and index 0 then goes through the final checks. Failures surface as
/// ProcessingException with the request and the index involved, or -1; success returns an Outcome
/// with the anchor, the resulting tree and chain[0]'s address.
/// </summary>
internal sealed class CertPathValidator
{
    public Outcome Validate(Request request, SearchProfile profile)
    {
        // A profile without items cannot yield an anchor, so it is rejected before any work.
        if (profile.GetItems() == null)
        {
            throw new System.ArgumentException(StringTable.GetString(928610097), StringTable.GetString(928726333));
        }
        System.Collections.IList chain = request.GetChain();
        int count = chain.Count;
        if (chain.Count == 0)
        {
            throw new ProcessingException(StringTable.GetString(928610206), (System.Exception)null, request, 0);
        }
        IItemList tags = profile.GetTags();
        Header anchor;
        // Any exception here, including the missing-anchor ProcessingException thrown inside, is
        // rethrown with its message and inner exception and the index of the last element.
        try
        {
            anchor = Clock.FindAnchor((IPolicy)chain[chain.Count - 1], profile.GetItems());
            if (anchor == null)
            {
                throw new ProcessingException(StringTable.GetString(928610235), (System.Exception)null, request, -1);
            }
            VerifyEntry(anchor.GetPolicy());
        }
        catch (System.Exception e)
        {
            throw new ProcessingException(e.Message, e.InnerException, request, chain.Count - 1);
        }
        // One list per depth, 0 through count; depth 0 holds the root node for AnyPolicy, which
        // the policy steps below extend and prune.
        System.Collections.IList[] policyNodes = new System.Collections.IList[count + 1];
        for (int j = 0; j < policyNodes.Length; j++)
        {
            policyNodes[j] = ListFactory.CreateList();
        }
        IItemList policySet = new ItemList();
        policySet.Add(Rules.AnyPolicy);
        Node2 validTree = new Node2(ListFactory.CreateList(), 0, policySet, null, new ItemList(), Rules.AnyPolicy, false);
        policyNodes[0].Add(validTree);
        Sequence2 nameSequence = new Sequence2();
        IItemList acceptable = new ItemList();
        int explicitCount, inhibitCount, mappingCount;
        // Each counter starts at 0 when its profile flag is set, else at count+1; for a chain of 3
        // that is 4. The Decrease and Apply steps lower them per element.
        if (profile.GetExpanded())
        {
            explicitCount = 0;
        }
        else
        {
            explicitCount = count + 1;
        }
        if (profile.GetLocked())
        {
            inhibitCount = 0;
        }
        else
        {
            inhibitCount = count + 1;
        }
        if (profile.GetPinned())
        {
            mappingCount = 0;
        }
        else
        {
            mappingCount = count + 1;
        }
        // Working values come from the anchor's policy when it has one, otherwise from its raw
        // value and address; an ArgumentException while reading them is reported at index -1.
        IPolicy workingPolicy = anchor.GetPolicy();
        EnumHelper subject;
        ServerAddress address;
        try
        {
            if (workingPolicy != null)
            {
                subject = workingPolicy.GetSubject();
                address = workingPolicy.GetAddress();
            }
            else
            {
                subject = new EnumHelper(anchor.GetValue());
                address = anchor.GetAddress();
            }
        }
        catch (System.ArgumentException e)
        {
            throw new ProcessingException(StringTable.GetString(928609894), e, request, -1);
        }
        try
        {
            Clock.CheckAddress(address);
        }
        catch (ProcessingException e)
        {
            throw new ProcessingException(StringTable.GetString(928609838), e, request, -1);
        }
        int maxLength = count;
        Finder finder = profile.GetFormat();
        // The optional format check applies only to chain[0], and runs before the walk begins.
        if (finder != null && !finder.Match((IPolicy)chain[0]))
        {
            throw new ProcessingException(StringTable.GetString(928610018), (System.Exception)null, request, 0);
        }
        System.Collections.IList entries = profile.GetEntries();
        // Each entry checker is reset before the walk; they later receive every element's leftover
        // extension ids.
        foreach (Entry entry in entries)
        {
            entry.Initialize(false);
        }
        IPolicy current = null;
        int index = chain.Count - 1;
        // Position counts from 1 next to the anchor up to count at index 0, so for a chain of 3,
        // indexes 2, 1, 0 give positions 1, 2, 3.
        for (; index >= 0; index--)
        {
            int position = count - index;
            current = (IPolicy)chain[index];
            try
            {
                // VerifyEntry's wrapper is unwrapped here: its message and inner ProtocolException
                // go into a ProcessingException for this index.
                VerifyEntry(current);
            }
            catch (System.Exception e)
            {
                throw new ProcessingException(e.Message, e.InnerException, request, index);
            }
            Rules.CheckIssuer(request, profile, index, address, subject, workingPolicy);
            Rules.CheckNames(request, index, nameSequence);
            validTree = Rules.ProcessPolicies(request, index, acceptable, validTree, policyNodes, inhibitCount);
            validTree = Rules.PrunePolicies(request, index, validTree);
            Rules.CheckPolicyCount(request, index, validTree, explicitCount);
            // Only index 0 skips this block, since it has no following element for the preparation
            // steps to feed.
            if (position != count)
            {
                // A version 1 element is accepted only at position 1 and only when equal to the
                // anchor's policy; then the preparation steps are skipped and the working values
                // stay as they were.
                if (current != null && current.Version == 1)
                {
                    if (position != 1 || !current.Equals(anchor.GetPolicy()))
                    {
                        throw new ProcessingException(StringTable.GetString(928609969), (System.Exception)null, request, index);
                    }
                }
                else
                {
                    Rules.CheckVersion(request, index);
                    validTree = Rules.ProcessMappings(request, index, policyNodes, validTree, mappingCount);
                    Rules.UpdateNames(request, index, nameSequence);
                    // All three Decrease calls run before any Apply call, so a value set by Apply
                    // is not decreased again for the same element.
                    explicitCount = Rules.DecreaseExplicit(request, index, explicitCount);
                    mappingCount = Rules.DecreaseMapping(request, index, mappingCount);
                    inhibitCount = Rules.DecreaseInhibit(request, index, inhibitCount);
                    explicitCount = Rules.ApplyExplicit(request, index, explicitCount);
                    mappingCount = Rules.ApplyMapping(request, index, mappingCount);
                    inhibitCount = Rules.ApplyInhibit(request, index, inhibitCount);
                    Rules.CheckConstraints(request, index);
                    maxLength = Rules.DecreaseLength(request, index, maxLength);
                    maxLength = Rules.ApplyLength(request, index, maxLength);
                    Rules.CheckKeyUsage(request, index);
                    // A new ItemList is built from the ids before the ids handled by earlier steps
                    // are removed; the rest go to ProcessCriticalItems with the entry checkers.
                    IItemList criticalItems = current.GetExtensionIds();
                    if (criticalItems != null)
                    {
                        criticalItems = new ItemList((System.Collections.IEnumerable)criticalItems);
                        criticalItems.Remove(CacheOptions.Policies.Id);
                        criticalItems.Remove(CacheOptions.Mappings.Id);
                        criticalItems.Remove(CacheOptions.InhibitAny.Id);
                        criticalItems.Remove(CacheOptions.NameConstraints.Id);
                        criticalItems.Remove(CacheOptions.PolicyConstraints.Id);
                        criticalItems.Remove(CacheOptions.BasicConstraints.Id);
                        criticalItems.Remove(CacheOptions.KeyUsage.Id);
                        criticalItems.Remove(CacheOptions.AltName.Id);
                        criticalItems.Remove(CacheOptions.IssuingPoint.Id);
                        criticalItems.Remove(CacheOptions.DistributionPoints.Id);
                    }
                    else
                    {
                        criticalItems = new ItemList();
                    }
                    Rules.ProcessCriticalItems(request, index, criticalItems, entries);
                    // The element just checked becomes the issuer context for the next one; its
                    // address comes from GetNextAddress and is checked at once.
                    workingPolicy = current;
                    subject = workingPolicy.GetSubject();
                    try
                    {
                        address = Clock.GetNextAddress(request.GetChain(), index);
                    }
                    catch (ProcessingException e)
                    {
                        throw new ProcessingException(StringTable.GetString(928609658), e, request, index);
                    }
                    Clock.CheckAddress(address);
                }
            }
        }
        // After the loop index is -1, so index+1 is 0 and current is chain[0].
        explicitCount = Rules.FinalExplicit(explicitCount, current);
        explicitCount = Rules.ApplyFinalExplicit(request, index + 1, explicitCount);
        // Same removals as inside the loop, plus ExtendedUsage.
        IItemList finalItems = current.GetExtensionIds();
        if (finalItems != null)
        {
            finalItems = new ItemList((System.Collections.IEnumerable)finalItems);
            finalItems.Remove(CacheOptions.Policies.Id);
            finalItems.Remove(CacheOptions.Mappings.Id);
            finalItems.Remove(CacheOptions.InhibitAny.Id);
            finalItems.Remove(CacheOptions.NameConstraints.Id);
            finalItems.Remove(CacheOptions.PolicyConstraints.Id);
            finalItems.Remove(CacheOptions.BasicConstraints.Id);
            finalItems.Remove(CacheOptions.KeyUsage.Id);
            finalItems.Remove(CacheOptions.AltName.Id);
            finalItems.Remove(CacheOptions.IssuingPoint.Id);
            finalItems.Remove(CacheOptions.DistributionPoints.Id);
            finalItems.Remove(CacheOptions.ExtendedUsage.Id);
        }
        else
        {
            finalItems = new ItemList();
        }
        Rules.ProcessFinalItems(request, index + 1, entries, finalItems);
        Node2 result = Rules.BuildResult(request, profile, tags, index + 1, policyNodes, validTree, acceptable);
        // A positive explicitCount succeeds even when BuildResult returns null; zero with a null
        // tree is rejected at index -1.
        if (explicitCount > 0 || result != null)
        {
            return new Outcome(anchor, result, current.GetAddress());
        }
        throw new ProcessingException(StringTable.GetString(928609579), (System.Exception)null, request, index);
    }

    /// <summary>
    /// Re-encodes the policy's info for Verifier.Validate; a ProtocolException is wrapped in a
    /// plain Exception, which the callers turn into a ProcessingException.
    /// </summary>
    internal static void VerifyEntry(IPolicy policy)
    {
        try
        {
            Verifier.Validate(policy.GetInfo().GetEncoded());
        }
        catch (ProtocolException e)
        {
            throw new System.Exception(StringTable.GetString(928609731), e);
        }
    }
}
