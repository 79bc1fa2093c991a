internal static class ConfigKeys
{

    public static global::HeaderName Known01 = (global::HeaderName)StringTable.GetString(
        928629737);

    public static global::HeaderName Known02 = (global::HeaderName)StringTable.GetString(
        928629752);

    public static global::HeaderName Known03 = (global::HeaderName)StringTable.GetString(
        928629644);

    public static global::HeaderName Known04 = (global::HeaderName)StringTable.GetString(
        928629659);

    public static global::HeaderName Known05 = (global::HeaderName)StringTable.GetString(
        928629670);

    public static global::HeaderName Known06 = (global::HeaderName)StringTable.GetString(
        928629681);

    public static global::HeaderName Known07 = (global::HeaderName)StringTable.GetString(
        928629342);

    public static global::HeaderName Known08 = (global::HeaderName)StringTable.GetString(
        928629328);

    public static global::HeaderName Known09 = (global::HeaderName)StringTable.GetString(
        928629345);

    public static global::HeaderName Known10 = (global::HeaderName)StringTable.GetString(
        928629363);

    public static global::HeaderName Known11 = (global::HeaderName)StringTable.GetString(
        928629251);

    public static global::HeaderName Known12 = (global::HeaderName)StringTable.GetString(
        928629293);

    public static global::HeaderName Known13 = (global::HeaderName)StringTable.GetString(
        928629305);

    public static global::HeaderName Known14 = (global::HeaderName)StringTable.GetString(
        928629452);

    public static global::HeaderName Known15 = (global::HeaderName)StringTable.GetString(
        928629465);

    public static global::HeaderName Known16 = (global::HeaderName)StringTable.GetString(
        928629486);

    public static global::HeaderName Known17 = (global::HeaderName)StringTable.GetString(
        928629492);

    public static global::HeaderName Known18 = (global::HeaderName)StringTable.GetString(
        928629384);

    public static global::HeaderName Known19 = (global::HeaderName)StringTable.GetString(
        928629752);

    public static global::HeaderName Known20 = (global::HeaderName)StringTable.GetString(
        928629393);

    public static global::HeaderName Known21 = (global::HeaderName)StringTable.GetString(
        928629434);

    public static global::HeaderName Known22 = (global::HeaderName)StringTable.GetString(
        928629068);

    public static global::HeaderName Known23 = (global::HeaderName)StringTable.GetString(
        928629057);

    public static global::HeaderName Known24 = (global::HeaderName)StringTable.GetString(
        928629080);

    public static global::HeaderName Known25 = (global::HeaderName)StringTable.GetString(
        928629097);

    public static global::HeaderName Known26 = (global::HeaderName)StringTable.GetString(
        928629104);

    public static global::HeaderName Known27 = (global::HeaderName)StringTable.GetString(
        928629016);
}
