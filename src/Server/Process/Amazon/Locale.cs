/*
 * Country codes identifying Amazon locales, such as US, UK or JP.
 */
namespace Server.Process.Amazon
{
    public enum Locale
    {
        US,
        UK,
        DE,
        FR,
        JP,
        CA
    }
}
