/*
 * Static wrappers that forward each id-and-text lookup to the CoreKit StringManager, always
 * passing the LocalizedStrings type so callers never supply it themselves.
 */
namespace CatapultMdiFullDependencyKit
{
    abstract class LocalizedStrings : TELTATRO.CoreKit.StringManager
    {
        public static string Get(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.Get(typeof(LocalizedStrings), id, s);
        }

        /// <summary>
        /// Same forwarding, but also passes a language list chosen by the caller.
        /// </summary>
        public static string Get(TELTATRO.CoreKit.StringList langs, int id, string s)
        {
            return
                TELTATRO.CoreKit.StringManager.Get(langs, typeof(LocalizedStrings), id, s);
        }

        public static string GetSL(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.GetSL(typeof(LocalizedStrings), id, s);
        }
    }
}
