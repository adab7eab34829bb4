/*
 * Runs a WMI query against the given scope path and flattens the properties of every returned
 * object into one list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace MelviRia.SecurityPlugin {
    internal static class WMIHelper {
        public static IEnumerable<PropertyData> QueryWMI(string path, string query) {
            ManagementObjectCollection objectCollection = null;
            ManagementObjectSearcher searcher = null;
            var result = new List<PropertyData>();

            try {
                searcher = new ManagementObjectSearcher(path, query);

                objectCollection = searcher.Get();

                // Properties from all objects are concatenated, so with two products each name
                // appears twice and nothing records which object it came from.
                result.AddRange(objectCollection.OfType<ManagementObject>().Select(item => item.Properties).SelectMany(innerItem => innerItem.OfType<PropertyData>()));

                return result;
            } catch {
                // Any failure returns null, while a query that matches nothing returns an empty
                // list, so callers must handle both.
                return null;
            } finally {
                if(objectCollection != null) {
                    objectCollection.Dispose();
                }
                if(searcher != null) {
                    searcher.Dispose();
                }
            }
        }
    }
}
