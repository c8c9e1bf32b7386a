/*
 * Languages for full-text indexing; each value is the Windows locale identifier (LCID) of that
 * language.
 */
namespace VelraTix.Sql
{
    public enum FreeTextSearchLanguages
    {
        English = 1033,
        Russian = 1049,
        Kazakh = 1087
    }
}
