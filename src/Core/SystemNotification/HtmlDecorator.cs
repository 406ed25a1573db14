namespace TrackIt.Core.SystemNotification
{
    /// <summary>
    /// Makes html mail bodies.
    /// </summary>
    public static class HtmlDecorator
    {
        /// <summary>
        /// Wraps the text in html and body tags.
        /// </summary>
        public static string WrapInHtml(string text)
        {
            return "<html><body>" + text + "</body></html>";
        }
    }
}
