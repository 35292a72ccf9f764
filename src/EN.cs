// The English strings, which LangMan finds by the language's name: one public static string field a string.
public static class EN
{
}
