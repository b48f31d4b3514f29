namespace Common.UI.Windows
{
    /// <summary>
    /// Captions for the message window buttons; a caption left null uses the default text.
    /// </summary>
    public class ButtonTranslations
    {
        public string Yes { get; set; }
        public string No { get; set; }
        public string YesToAll { get; set; }
        public string NoToAll { get; set; }
        public string Close { get; set; }
        public string Cancel { get; set; }
        public string CopyDetails { get; set; }
    }
}
