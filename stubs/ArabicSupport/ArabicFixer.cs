// Stand-in for the ArabicSupport library's ArabicFixer (plain re-implementation for the host; not the library's code).
// It does not reshape or reorder right-to-left text: it hands the text back unchanged.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string FixNumbers(string str) => str;
    }
}
