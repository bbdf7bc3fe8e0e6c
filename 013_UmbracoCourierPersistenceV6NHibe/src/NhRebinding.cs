/*
 * Redirects requests for any version of the NHibernate assembly with this public key token to the
 * single fixed version in NhReplacement, by hooking the app domain's assembly-resolve event.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Umbraco.Courier.Persistence.V6.NHibernate
{
    public static class NhRebinding
    {
        static readonly Regex NhAssemblyPattern = new Regex(@"NHibernate, Version=([\d\.]+?), Culture=neutral, PublicKeyToken=aa95f207798dfdb4", RegexOptions.Compiled);

        private const string NhReplacement = "NHibernate, Version=3.4.0.0, Culture=neutral, PublicKeyToken=aa95f207798dfdb4";

        public static void Initialize()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The inequality check matters when that exact version cannot be loaded: Assembly.Load
            // would raise this event again with the replacement name, and without the check it
            // would recurse without end. Returning null leaves the request unresolved.
            if (NhAssemblyPattern.IsMatch(args.Name) && args.Name != NhReplacement)
            {
                return Assembly.Load(NhAssemblyPattern.Replace(args.Name, NhReplacement));
            }
            return null;
        }
    }
}
