/*
 * Loads the string table for the current UI culture lazily on first use and returns localized
 * messages from it by name.
 */
using System;
using System.Globalization;
using System.Resources;

namespace ChartFX.WinForms.DataProviders {
    internal static class ResourceStrings {
        static ResourceSet resourceSet;

        static string GetResourceName(string name) {
            // The resource base name uses "Data" in place of "DataProviders", so
            // ChartFX.WinForms.DataProviders.StringTable becomes
            // ChartFX.WinForms.Data.StringTable.
            return (typeof(ResourceStrings).Namespace + "." + name).Replace("DataProviders", "Data");
        }

        static ResourceManager CreateResourceManager(string name, Type usingResourceSet) {
            return new ResourceManager(GetResourceName(name),
                                       typeof (ResourceStrings).Assembly, usingResourceSet);
        }

        static ResourceSet GetResourceSet(string name, Type usingResourceSet) {
            ResourceManager resourceManager = CreateResourceManager(name, usingResourceSet);
            // With createIfNotExists and tryParents both true, a culture that has no resources
            // falls back to its parent cultures.
            return resourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
        }

        static void EnsureLoaded() {
            if (resourceSet == null) {
                // The set is cached in a static field for the process lifetime, so a later change
                // to CurrentUICulture has no effect.
                resourceSet = GetResourceSet("StringTable", null);
            }
        }

        internal static string GetString(string name) {
            if (resourceSet == null) {
                EnsureLoaded();
            }
            return resourceSet.GetString(name);
        }
    }
}
