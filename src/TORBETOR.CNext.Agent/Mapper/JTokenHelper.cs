namespace TORBETOR.CNext.Agent.Mapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;


    /// <summary>
    /// Builds a dotted path into a JSON object, creating missing parents, wrapping indexed leaf
    /// names in arrays and indexed names earlier in the path in arrays of objects.
    /// </summary>
    public class JTokenHelper
    {
        private const string IndexedNamePattern = @"^[a-zA-Z]+[a-zA-Z0-9]*\[[0-9]+\]$";


        public static void AddPropertyWithJTokenValue(JToken jToken, string path, JToken value)
        {
            var propertyNamesToSearch = path.Split('.');
            // An indexed name before the end of the path, such as "files[0]" in "files[0].name",
            // is an item of an array of objects: the item is created when missing, and the rest of
            // the path goes into it.
            var indexedNamePosition = Array.FindIndex(propertyNamesToSearch, x => Regex.IsMatch(x, IndexedNamePattern));
            if (indexedNamePosition >= 0 && indexedNamePosition < propertyNamesToSearch.Length - 1)
            {
                var itemPath = string.Join(".", propertyNamesToSearch.Take(indexedNamePosition + 1));
                if (jToken.SelectToken(itemPath) == null)
                {
                    AddPropertyWithJTokenValue(jToken, itemPath, new JObject());
                }
                AddPropertyWithJTokenValue(jToken.SelectToken(itemPath), string.Join(".", propertyNamesToSearch.Skip(indexedNamePosition + 1)), value);
                return;
            }
            var arrayPropertyNames = GetArrayPropertyNames(propertyNamesToSearch);
            if (arrayPropertyNames.Any())
            {
                propertyNamesToSearch = RemoveArrayPartOfName(propertyNamesToSearch);
            }

            var nonExistingInPathProperties = GetNonExistingPropertyNames(jToken, propertyNamesToSearch);

            var lastExistingToken = GetLastExistingTokensInPath(jToken, propertyNamesToSearch, nonExistingInPathProperties);

            // The value is wrapped in an array only when the deepest missing name carried an
            // index, such as "tags[0]".
            if (nonExistingInPathProperties.Any() && arrayPropertyNames.Contains(nonExistingInPathProperties.Last()))
            {
                value = new JArray(value);
            }
            var newProperty = BuildNestedPropertyWithJTokenValue(nonExistingInPathProperties, value);

            if (newProperty != null)
            {
                // Nothing in the path exists, so the new property goes to the root, which must be
                // a JObject.
                if (!lastExistingToken.Any())
                {
                    ((JObject) jToken).Add(newProperty);
                    return;
                }
                // When the path already ends at an existing array of the same name, the value is
                // merged into that array instead of being added beside it.
                if (lastExistingToken.Count() == 1 && ((JProperty)lastExistingToken.First()).Value is JArray && newProperty.Value is JArray
                    && ((JProperty)lastExistingToken.First()).Name == newProperty.Name)
                {
                    ((JArray)((JProperty)lastExistingToken.First()).Value).Merge(value);
                    return;
                }

                // The new property is added after the last child of the deepest existing token, so
                // that token must already have a child.
                lastExistingToken.Children().Last().AddAfterSelf(newProperty);
                return;
            }
            lastExistingToken.Children().Last().AddAfterSelf(value);
        }
        
        private static string[] RemoveArrayPartOfName(IEnumerable<string> propertyNamesToSearch)
        {
            // Only names matching the pattern lose their bracket suffix, so "items[2]" becomes
            // "items" and "a[b]" stays as is.
            return propertyNamesToSearch.Select(x => Regex.IsMatch(x, IndexedNamePattern) ? x.Substring(0, x.LastIndexOf("[", StringComparison.Ordinal)) : x).ToArray();
        }
        private static string[] GetArrayPropertyNames(IEnumerable<string> propertyNamesToSearch)
        {
            return RemoveArrayPartOfName(propertyNamesToSearch.Where(x => Regex.IsMatch(x, IndexedNamePattern)));
        }
        private static string[] GetNonExistingPropertyNames(JToken jObject, IEnumerable<string> propertyNamesToSearch)
        {
            var nonExistingPropertyNames = new List<string>();
            var existingPropertyNames = new List<string>();

            foreach (var propertyName in propertyNamesToSearch)
            {
                // Each name is bracket-quoted so that names containing spaces or dots are matched
                // as a single property.
                var tempToken = '[' + "'" + propertyName + "'" + ']';
                var pathInternal = string.Join(".", existingPropertyNames);
                var tempPath = string.IsNullOrEmpty(pathInternal) ? tempToken : pathInternal + "." + tempToken;

                if (!jObject.SelectTokens(tempPath).Any())
                {
                    nonExistingPropertyNames.Add(propertyName);
                } 
                // Missing names are still appended, so later names are looked up under them and
                // are reported missing too.
                existingPropertyNames.Add(tempToken);
            }

            return nonExistingPropertyNames.ToArray();
        }
        private static JToken GetLastExistingTokensInPath(JToken jObject, IEnumerable<string> propertyNamesToSearch, string[] nonExistingPropertiesInPath)
        {
            // The missing names are the end of the path, so the existing ones are the names before
            // them, even where a name is repeated at different depths.
            var existingProperties = propertyNamesToSearch.Take(propertyNamesToSearch.Count() - nonExistingPropertiesInPath.Length).ToList();

            if (existingProperties.Any())
            {
                var path = string.Join(".", existingProperties);

                return jObject.SelectTokens(path).First();
            }
            return new JObject();
        }
        private static JProperty BuildNestedPropertyWithJTokenValue(IReadOnlyList<string> properties, JToken jToken)
        {
            JProperty secondLayer = null;

            // The property is built from the deepest name outward, with each layer wrapping the
            // one below it in a new JObject.
            for (var i = properties.Count - 1; i >= 0; i--)
            {
                var valueForThisLayer = i == properties.Count - 1 ? jToken : secondLayer;
                secondLayer = CreateOrAddPropertyAsValue(properties[i], valueForThisLayer);
            }

            return secondLayer;
        }
        private static JProperty CreateOrAddPropertyAsValue(string propertyName, object value)
        {
            if (value is JProperty)
            {
                value = new JObject(value);
            }

            return new JProperty(propertyName, value);
        }
    }
}
