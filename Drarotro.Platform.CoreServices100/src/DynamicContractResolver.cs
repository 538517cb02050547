/*
 * Json.NET contract resolver that removes every property whose JSON name appears in the ignore
 * list given at construction, so those members are skipped on both serialization and
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Drarotro.Platform.CoreServices100 {
    public class DynamicContractResolver : DefaultContractResolver {
        private string[] _propertiesToIgnore;

        public DynamicContractResolver(string[] propertiesToIgnore) {
            _propertiesToIgnore = propertiesToIgnore;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            // Names are compared exactly and case-sensitively against PropertyName, which is the
            // JSON name after any renaming attributes.
            return base.CreateProperties(type, memberSerialization)
                       .Where(p => Array.IndexOf(_propertiesToIgnore, p.PropertyName) == -1)
                       .ToList();
        }

    }
}
