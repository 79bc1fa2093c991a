/*
 * Searches depth-first for a validated path. Each starting candidate comes from Clock.rxp over the
 * parameters' store, and each node is extended through the candidates Clock.rxx returns for it.
 * BuildPath tries starting points in order and stops at the first non-null result. BuildPathNode
 * recurses, with certPathSoFar as one shared list that grows on entry and shrinks on failure. When
 * Clock.rwy accepts a node, the path so far is wrapped in a Request and validated; exceptions in a
 * branch are stored in lastException, which BuildPath turns into its error if no path is found.
 */
using System;
using System.Collections;

internal sealed class PathBuilder
{
        /// <summary>
        /// Overwritten by every failing BuildPathNode, so it holds the most recent failure, not the
        /// first or the deepest.
        /// </summary>
        private Exception lastException;

        public ajq BuildPath(IPathContext parameters)
        {
                ajq 获取从用户证书到待验证证书间的完整路径对象 = null;
                FormatInfo certStore = parameters.__n0df6f8294c7ce02c70b6132f();
                // The store is cast to Finder for Clock.rxp, so any other type fails at once with
                // an fi naming the expected type.
                if (!(certStore is Finder))
                        throw new fi(StringTable.GetString(928583345) + typeof(Finder).FullName
                                + StringTable.GetString(928583009) + ListFactory.whv(this) + StringTable.GetString(928583029));

                IItemList certSet = new ItemList();
                // Any selection failure is rethrown as fi, with the original kept as the inner
                // exception.
                try
                {
                        certSet.__na185f6314663d00ae7eaa961(Clock.rxp((Finder)certStore, parameters.__nab27b50794c352d7cfb027bf()));
                }
                catch (Exception e)
                {
                        throw new fi(StringTable.GetString(928582067), e);
                }

                if (certSet.__n44430d0aa7256e8c9e809e69())
                        throw new fi(StringTable.GetString(928581739));

                获取从用户证书到待验证证书间的完整路径对象 = null;
                // One list is shared by every recursive call; BuildPathNode adds and removes
                // entries, so after a failed branch the list is back to its earlier contents.
                IList certPathSoFar = ListFactory.whm();
                IEnumerator enumerator = certSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                        object 证书 = enumerator.Current;
                        获取从用户证书到待验证证书间的完整路径对象 = BuildPathNode((IPolicy)证书, parameters, certPathSoFar);
                        if (获取从用户证书到待验证证书间的完整路径对象 != null) break;
                }

                //
                // If we found no path we may have stored an exception in lastException.
                // Either way - if we found a path, return it, otherwise throw an exception.
                //
                if (获取从用户证书到待验证证书间的完整路径对象 == null && lastException != null)
                {
                        // Uses the stored exception's message and its InnerException.
                        // BuildPathNode wraps most failures in an Exception with a string-table
                        // message, so this keeps that message and the underlying cause but drops
                        // the wrapper itself.
                        throw new fi(lastException.Message, lastException.InnerException);
                }

                if (获取从用户证书到待验证证书间的完整路径对象 == null && lastException == null)
                {
                        // Reached when every branch returned null without throwing, for example
                        // because all candidates were already on the path, excluded, or past the
                        // length limit.
                        throw new fi(StringTable.GetString(928582856));
                }

                return 获取从用户证书到待验证证书间的完整路径对象;
        }

        protected ajq BuildPathNode(IPolicy root, IPathContext parameters, IList certPathSoFar)
        {
                Request 证书检验上下文对象;
                // Refusing an item already on the path prevents cycles, which would otherwise
                // recurse without end.
                if (certPathSoFar.Contains(root))
                {
                        //
                        // we've found a path already containing this item
                        //
                        return null;
                }

                if (parameters.__na73205f6ed69281d509d7f2c().__n0108cf1589dfc245f085a971(root))
                {
                        return null;
                }

                // A limit of -1 means no limit. The check runs before root is added. With a limit
                // of 2, a list of 4 entries gives 3 > 2 and stops this branch, while 3 entries
                // give 2 > 2, which is false, so the search continues.
                if (parameters.__n1e1abbd781e54ec140fca509() != -1 &&
                        certPathSoFar.Count - 1 > parameters.__n1e1abbd781e54ec140fca509())
                {
                        return null;
                }

                // Added before validation so that the Request built below includes this node; it
                // is removed again below if nothing is found from it.
                certPathSoFar.Add(root);

                ajq 获取从用户证书到待验证证书间的完整路径对象 = null;
                ItemList certSet;
                CertPathValidator 用于构建并验证认证路径的算法对象 = new CertPathValidator();
                try
                {
                        // When Clock.rwy is true, the accumulated path is validated and returned,
                        // and this node is not expanded further.
                        if (Clock.rwy(root, parameters.__nd452a49736d31aaa88267314()))
                        {
                                Outcome 证书验证构建器 = null;
                                try
                                {
                                        证书检验上下文对象 = new Request(certPathSoFar);
                                }
                                catch (Exception e)
                                {
                                        throw new Exception(StringTable.GetString(928581652), e);
                                }

                                try
                                {
                                        证书验证构建器 = 用于构建并验证认证路径的算法对象.Validate(证书检验上下文对象, parameters);
                                }
                                catch (Exception e)
                                {
                                        throw new Exception(StringTable.GetString(928582880), e);
                                }
                                // The result holds the Request rather than certPathSoFar, together
                                // with three values taken from the validator's outcome.
                                return new ajq(证书检验上下文对象, 证书验证构建器.hyt(), 证书验证构建器.hys(),
                                        证书验证构建器.hyu());
                        }

                        try
                        {
                                // Only a CacheException is wrapped here; other exception types go
                                // unwrapped to the outer catch.
                                Clock.rwz(root, parameters);
                        }
                        catch (CacheException e)
                        {
                                throw new Exception(StringTable.GetString(928581867), e);
                        }

                        certSet = new ItemList();
                        try
                        {
                                certSet.__na185f6314663d00ae7eaa961(Clock.rxx(root, parameters));
                        }
                        catch (Exception e)
                        {
                                throw new Exception(StringTable.GetString(928582501), e);
                        }

                        if (certSet.__n44430d0aa7256e8c9e809e69())
                                throw new Exception(StringTable.GetString(928582457));
                        // Each child is tried in turn with the same shared list, and the first
                        // non-null result ends the loop.
                        foreach (object cert in certSet)
                        {
                                获取从用户证书到待验证证书间的完整路径对象 = BuildPathNode((IPolicy)cert, parameters, certPathSoFar);

                                if (获取从用户证书到待验证证书间的完整路径对象 != null)
                                {
                                        break;
                                }
                        }
                }
                catch (Exception e)
                {
                        // Every failure at this node ends here, including validation errors and
                        // the empty-child-set exception, so a recursive call never throws to its
                        // caller and the sibling loop just moves on.
                        this.lastException = e;
                }

                if (获取从用户证书到待验证证书间的完整路径对象 == null)
                {
                        // This is the backtracking step: root leaves the shared list only on
                        // failure, so on success certPathSoFar still holds the full path.
                        certPathSoFar.Remove(root);
                }

                return 获取从用户证书到待验证证书间的完整路径对象;
        }
}
