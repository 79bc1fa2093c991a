/*
 * Restreams a captured entry through the local stream server and provides small helper classes
 * that filter, copy and announce entries. RestreamEntryAsync checks the license first, then
 * branches on the entry's runtime type. Each branch checks the content type, stops running
 * conversions, starts the server and adds the URL, reporting the outcome in a snackbar or message
 * box. Each helper class keeps its inputs in public fields, and the caller must set them before
 * calling its methods. Most ContentMatcher predicates combine a content-type category test with
 * one shared keyword test.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;

public sealed partial class CaptureViewModel : ObservableObject
{
    /// <summary>
    ///     Restreams the captured entry to the local RTMP server (ConvertToRtmpCommand)
    /// </summary>
    private async Task RestreamEntryAsync(NetworkData entry)
    {
        // The license check runs before the null check, so an invalid license warns even when no
        // entry is given.
        if (licenseManager.LicenseStatus != App.Shell.LicenseStatus.Valid)
        {
            MessageBox.Show(StringTable.Get(928548698), StringTable.Get(928558155), MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        if (entry == null) return;

        try
        {
            // Entries that are neither a RequestRecord nor a FullUrlItem fall through and nothing
            // happens.
            if (entry is RequestRecord record)
            {
                if (!record.ContentType.Contains(StringTable.Get(928553189)))
                {
                    MessageBox.Show(StringTable.Get(928548731), StringTable.Get(928558155), MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // The steps run in a fixed order: stop conversions, start the server, then add the
                // stream. The boolean from AddStreamAsync picks a 1500 ms snackbar or a warning
                // box.
                StreamManager.StopAllFFmpegConversions();
                StreamManager.StartNginx();
                if (await StreamManager.AddStreamAsync(record.Url))
                    ShowSnackbar(StringTable.Get(928548626), 1500);
                else
                    MessageBox.Show(StringTable.Get(928548667), StringTable.Get(928552090), MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            }
            else if (entry is FullUrlItem item)
            {
                // Unlike the record branch, an item is rejected only when its content type lacks
                // the marker and its URL also starts with the prefix string. Any other combination
                // goes on to restream.
                if (!item.ContentType.Contains(StringTable.Get(928553189)) &&
                    item.Url.StartsWith(StringTable.Get(928528177)))
                {
                    MessageBox.Show(StringTable.Get(928548731), StringTable.Get(928558155), MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                StreamManager.StopAllFFmpegConversions();
                StreamManager.StartNginx();
                if (await StreamManager.AddStreamAsync(item.Url))
                    ShowSnackbar(StringTable.Get(928548626), 1500);
                else
                    MessageBox.Show(StringTable.Get(928548667), StringTable.Get(928552090), MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so callers awaiting this method always see
            // it complete normally.
            Log.Error(ex, StringTable.Get(928548804));
        }
    }

    /// <summary>
    /// Converts the rule through the owner's ToRegexPattern and matches it anywhere in Text,
    /// ignoring case.
    /// </summary>
    private sealed class UrlPatternFilter
    {
        public string Text;
        public CaptureViewModel Owner;

        internal bool Matches(string rule)
        {
            return Regex.IsMatch(Text, Owner.ToRegexPattern(rule), RegexOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// Shows a 2000 ms snackbar with a prefix plus Path.GetFileName of the URL. Errors from the
    /// snackbar are logged and swallowed.
    /// </summary>
    private sealed class CandidateScope
    {
        public CaptureViewModel Owner;
        public NetworkData Data;

        internal async Task RunAsync()
        {
            try
            {
                await Owner.ShowSnackbarAsync(string.Concat(StringTable.Get(928548320), Path.GetFileName(Data.Url)),
                    2000);
            }
            catch (Exception ex)
            {
                Log.Error(ex, StringTable.Get(928548235));
            }
        }
    }

    /// <summary>
    /// Each predicate casts its object argument to NetworkData. Keyword is compared against
    /// lowercased URL and content type, so a keyword with capitals finds nothing unless it is
    /// lowercased first.
    /// </summary>
    private sealed class ContentMatcher
    {
        public string Keyword;

        internal bool MatchesKeyword(object item)
        {
            var data = (NetworkData)item;
            return data.Url.ToLower().Contains(Keyword) || data.ContentType.ToLower().Contains(Keyword);
        }

        /// <summary>
        /// Passes the keyword test only when the content type contains one of seven markers.
        /// </summary>
        internal bool IsStreamable(object item)
        {
            var data = (NetworkData)item;
            if (data.ContentType.Contains(StringTable.Get(928553189)) ||
                data.ContentType.Contains(StringTable.Get(928553209)) ||
                data.ContentType.Contains(StringTable.Get(928553099)) ||
                data.ContentType.Contains(StringTable.Get(928553089)) ||
                data.ContentType.Contains(StringTable.Get(928553110)) ||
                data.ContentType.Contains(StringTable.Get(928553132)) ||
                data.ContentType.Contains(StringTable.Get(928553140)))
                return data.Url.ToLower().Contains(Keyword) || data.ContentType.ToLower().Contains(Keyword);

            return false;
        }

        internal bool MatchesByPrefix(object item)
        {
            var data = (NetworkData)item;
            if (!data.ContentType.StartsWith(StringTable.Get(928553121))) return false;
            return data.Url.ToLower().Contains(Keyword) || data.ContentType.ToLower().Contains(Keyword);
        }

        internal bool MatchesByType(object item)
        {
            var data = (NetworkData)item;
            if (!data.ContentType.ToLower().Contains(StringTable.Get(928560453))) return false;
            return data.Url.ToLower().Contains(Keyword) || data.ContentType.ToLower().Contains(Keyword);
        }

        /// <summary>
        /// Rejects five markers also used by IsStreamable, plus the MatchesByPrefix and
        /// MatchesByType categories. An item carrying only the first two IsStreamable markers can
        /// satisfy both predicates.
        /// </summary>
        internal bool MatchesUnlisted(object item)
        {
            var data = (NetworkData)item;
            if (data.ContentType.Contains(StringTable.Get(928553099)) ||
                data.ContentType.Contains(StringTable.Get(928553089)) ||
                data.ContentType.Contains(StringTable.Get(928553110)) ||
                data.ContentType.Contains(StringTable.Get(928553132)) ||
                data.ContentType.Contains(StringTable.Get(928553140)) ||
                data.ContentType.StartsWith(StringTable.Get(928553121)) ||
                data.ContentType.Contains(StringTable.Get(928560453)))
                return false;

            return data.Url.ToLower().Contains(Keyword) || data.ContentType.ToLower().Contains(Keyword);
        }
    }

    private sealed class ClipboardCopier
    {
        public StringBuilder Buffer;

        internal void CopyToClipboard()
        {
            Clipboard.SetText(Buffer.ToString());
        }
    }

    /// <summary>
    /// Ordinal, case-sensitive name equality, so two null names also count as equal.
    /// </summary>
    private sealed class HostRuleRequest
    {
        public string Name;

        internal bool IsNamed(PolicyGroup group)
        {
            return group.Name == Name;
        }
    }
}
