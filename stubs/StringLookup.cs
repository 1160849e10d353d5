// Stand-in for the program's hidden-string lookup. The real table is not part of this source and
// is not rebuilt here: ag decodes nothing and returns the id itself as text, so every name that
// App asks for (mutex, bundled libraries, startup page, splash image) is that number.
internal static class StringLookup
{
    internal static string ag(int id)
    {
        return id.ToString();
    }
}
