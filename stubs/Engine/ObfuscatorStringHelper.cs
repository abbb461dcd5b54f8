// Stand-in for the obfuscator's string helper: it decodes nothing and hands back its argument as it is.
public static class a
{
	public static string x( string s )
	{
		return s;
	}
}
