internal sealed partial class CacheKeyHolder {
    private partial struct CacheKey : System.IEquatable<CacheKeyHolder.CacheKey> {
        /// <summary>
        /// Two keys are equal only when both their aixm() and aixn() results compare equal with ==.
        /// </summary>
        public bool Equals(CacheKeyHolder.CacheKey other) {
            return aixm() == other.aixm() && aixn() == other.aixn();
        }
    }
    /// <summary>
    /// Handlers receive the holder itself alongside a di value.
    /// </summary>
    private delegate void CacheKeyHandler(CacheKeyHolder holder, di value);
}
