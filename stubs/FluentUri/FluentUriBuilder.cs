// Stand-in for the URL-building library's FluentUriBuilder (FluentUri): base address, path and escaped query parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FluentUri
{
    public class FluentUriBuilder
    {
        private readonly UriBuilder _builder;
        private readonly List<KeyValuePair<string, string>> _query = new List<KeyValuePair<string, string>>();

        private FluentUriBuilder(string uri)
        {
            _builder = new UriBuilder(uri);
        }

        public static FluentUriBuilder From(string uri)
        {
            return new FluentUriBuilder(uri);
        }

        /// <summary>
        /// Appends the path to the base address's path.
        /// </summary>
        public FluentUriBuilder Path(string path)
        {
            _builder.Path = _builder.Path.TrimEnd('/') + "/" + path.TrimStart('/');
            return this;
        }

        /// <summary>
        /// Adds a query parameter; the same name may be added more than once.
        /// </summary>
        public FluentUriBuilder QueryParam(string name, string value)
        {
            _query.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public Uri ToUri()
        {
            _builder.Query = string.Join("&", _query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return _builder.Uri;
        }
    }
}
