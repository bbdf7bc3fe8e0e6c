/*
 * Plain value type holding a resource's name, path and type as strings.
 */
using System;

namespace Umbraco.Courier.UI.Dialogs
{
    public struct Resource
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
    }
}
