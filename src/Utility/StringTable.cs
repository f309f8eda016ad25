namespace Utility {
    /// <summary>The program's hidden strings stay hidden: each is given as its own number, in text.</summary>
    public static class StringTable {
        public static string ar(int id) {
            return id.ToString();
        }
    }
}
