namespace Obroria.DotNetBar
{
    public class ComboItemEx
    {
        public string Text { get; set; }
        public string DisplayText { get; set; }

        /// <summary>
        /// Combo boxes show items through ToString, so DisplayText is the visible part.
        /// </summary>
        public override string ToString()
        {
            return DisplayText;
        }
    }
}
