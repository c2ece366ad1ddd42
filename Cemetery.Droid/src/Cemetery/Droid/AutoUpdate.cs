namespace Samples.Droid
{
    /// <summary>
    /// The activity and FileProvider authority that AndroidStorage.OpenFile hands the downloaded
    /// update to; MainActivity sets them.
    /// </summary>
    public static class AutoUpdate
    {
        public static Android.Content.Context Context { get; set; }
        public static string Authority { get; set; }
    }
}
