// Stand-in plumbing for the phone host (no phone SDK type): the phone host starts every run of the
// app in a fresh assembly load context, so a stand-in that looks types up by name must search the
// assemblies of its own context (this list), not every assembly of the process.
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Microsoft.Phone.Controls
{
    public static class HostAssemblies
    {
        /// <summary>The assemblies loaded in the context the stand-ins (Platform) were loaded in.</summary>
        public static Assembly[] Loaded
        {
            get
            {
                AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(HostAssemblies).Assembly) ?? AssemblyLoadContext.Default;
                return context.Assemblies.ToArray();
            }
        }
    }
}
