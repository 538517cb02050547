/*
 * Turns business objects into JSON with embedded type names and builds an XML record of what
 * changed between two such JSON snapshots. SerializeToJObject first walks the object graph by
 * reflection to collect the property names listed in PropExcluirLog, then serializes without them.
 * GetDifferencesXml rebuilds the static entitySpecificIgnores map, writes key attributes, and lets
 * Compare and CompareArrays recurse through both snapshots. The recursion writes Ant/Act pairs for
 * changed values and marks elements with an Op attribute. The map holds only the entries gathered
 * during the current call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Drarotro.Platform.CoreServices100
{
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Change kinds a comparison can report. InsertOpAttribute writes A, M or R for the first
        /// three and no attribute for the others.
        /// </summary>
        private enum enuTipoOp
        {
            enuAdd,
            enuModify,
            enuRemove,
            enuUse,
            enuNone
        };

        /// <summary>
        /// Properties that carry logging metadata. Compare never treats them as data, though
        /// ChaveLog, CodigoTabLog and PropExcluirLog are read by name for keys and ignore lists.
        /// </summary>
        private static string[] ignoredSystemProperties = { "CodigoTabLog", "ChaveLog", "PropExcluirLog" };
        /// <summary>
        /// Skipped by name at every level of Compare and used as the exclusion list for the
        /// one-argument SerializeToJsonString. CompareArrays also skips a whole collection whose
        /// element name is listed here.
        /// </summary>
        private static string[] ignoredProperties = { "EstadoBE", "Conteudo", "EmModoEdicao", "NumItens", "Callbacks" };
        /// <summary>
        /// Maps an entity type name, as cut by GetElementType, to its PropExcluirLog names. It is
        /// replaced at the start of each GetDifferencesXml call and filled as the comparison
        /// reaches each entity.
        /// </summary>
        private static Dictionary<string, string[]> entitySpecificIgnores = null;

        public static string SerializeToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = new DynamicContractResolver(ignoredProperties)
            });
        }

        /// <summary>
        /// The parameter hides the static field of the same name, so only the given names reach the
        /// resolver.
        /// </summary>
        public static string SerializeToJsonString(object obj, string[] ignoredProperties)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = new DynamicContractResolver(ignoredProperties)
            });
        }

        /// <summary>
        /// Returns one flat list, repeats included, of names to leave out of serialization. These
        /// are the names listed in a PropExcluirLog property on this object or on objects reached
        /// through its properties. For PropExcluirLog "Notes,Photo" with both properties set, the
        /// list gets "PropExcluirLog", "Notes" and "Photo".
        /// </summary>
        private static List<string> GetProperties(object obj)
        {
            List<string> ignores = new List<string>();

            Type objType = obj.GetType();

            // The property's value is read as a comma-separated list. A missing property or a null
            // value leaves entityIgnores null.
            var entityIgnores = objType.GetProperties()?.FirstOrDefault(r => r.Name == "PropExcluirLog")?.GetValue(obj)?.ToString()?.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (entityIgnores != null && entityIgnores.Any())
            {
                ignores.Add("PropExcluirLog");
            }

            foreach (var prop in objType.GetProperties())
            {
                // Indexers cannot be read without arguments, so they are only checked against the
                // list and are never read or walked.
                if (prop.GetIndexParameters().Length > 0)
                {
                    if (entityIgnores != null && entityIgnores.Contains(prop.Name))
                    {
                        ignores.Add(prop.Name);
                    }

                    continue;
                }

                var propValue = prop.GetValue(obj, null);

                if (propValue == null)
                {
                    continue;
                }

                if (entityIgnores != null && entityIgnores.Contains(prop.Name))
                {
                    ignores.Add(prop.Name);

                    continue;
                }

                IList propValueList = propValue as IList;

                // Only the first element of a non-empty list is walked, so exclusions declared on
                // later elements are not collected.
                if (propValueList != null && propValueList.Count > 0)
                {
                    ignores.AddRange(GetProperties(propValueList[0]));
                }
                else if (prop.PropertyType.Assembly == objType.Assembly)
                {
                    // Other values are walked only when the property's declared type comes from
                    // the same assembly as the object's type, so framework types such as string
                    // are not walked.
                    ignores.AddRange(GetProperties(propValue));
                }
            }

            return ignores;
        }

        public static JObject SerializeToJObject(object obj)
        {
            string[] ignores = GetProperties(obj)?.Distinct().ToArray();

            return JsonSerializationHelper.SerializeToJObject(JsonSerializationHelper.SerializeToJsonString(obj, ignores));
        }

        public static JObject SerializeToJObject(string strObj)
        {
            return string.IsNullOrEmpty(strObj)
                        ? new JObject()
                        : JObject.Parse(strObj);
        }

        /// <summary>
        /// Returns the change record as XML text, or an empty string when nothing differs. For
        /// entity "Customer" with before {"Name":"A"} and after {"Name":"B"}, the result is
        /// EstadoBE with Fmt="XML". It holds Customer with Op="M" and a Name child whose Ant is A
        /// and whose Act is B.
        /// </summary>
        public static string GetDifferencesXml(string entityName, JObject objAfter, JObject objBefore)
        {
            // Null snapshots become empty objects. An empty after makes Compare report a remove,
            // and an empty before makes every scalar in after an add.
            objAfter = objAfter ?? new JObject();
            objBefore = objBefore ?? new JObject();

            entitySpecificIgnores = new Dictionary<string, string[]>();
            AddEntityIgnoredProperties(objAfter, objBefore);

            var xml = new XElement(entityName);
            InsertKeyAttributes(xml, objAfter, objBefore);

            var root = new XElement("EstadoBE", xml);
            root.Add(new XAttribute("Fmt", "XML"));

            var tipoOp = Compare(entityName, xml, objAfter, objBefore, false);

            if (tipoOp == enuTipoOp.enuNone)
            {
                // Compare's own result ignores arrays, so a change found only inside a collection
                // appears as a descendant carrying Op. The entity is then marked as modified.
                if (xml.DescendantNodes()?.Where(x => x.NodeType == XmlNodeType.Element && (((XElement)x)?.Attributes()?.FirstOrDefault(y => y.Name == "Op")) != null)?.Count() > 0)
                {
                    InsertOpAttribute(enuTipoOp.enuModify, xml);
                    return root.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            InsertOpAttribute(tipoOp, xml);
            return root.ToString();
        }

        private static void AddEntityIgnoredProperties(JObject objAfter, JObject objBefore)
        {
            JObject propSource = null;
            string strIgnores = string.Empty;

            // The after object's list is used when it has one, otherwise the before object's. The
            // first list stored for an entity type is kept for the rest of the call.
            if (!objAfter.IsNullOrEmpty() && objAfter["PropExcluirLog"] != null && objAfter["PropExcluirLog"].ToString().Length > 0)
            {
                propSource = objAfter;
                strIgnores = objAfter["PropExcluirLog"].ToString();
            }
            else if (!objBefore.IsNullOrEmpty() && objBefore["PropExcluirLog"] != null && objBefore["PropExcluirLog"].ToString().Length > 0)
            {
                propSource = objBefore;
                strIgnores = objBefore["PropExcluirLog"].ToString();
            }

            if (propSource != null && !entitySpecificIgnores.ContainsKey(GetElementType(propSource)))
            {
                // For $type "Shop.Customer, Shop" with PropExcluirLog "Notes,Photo", this stores
                // "Customer" mapped to Notes and Photo.
                entitySpecificIgnores.Add(GetElementType(propSource), strIgnores.Trim().Split(','));
            }
        }

        private static void AddEntityIgnoredProperties(JArray arrAfter, JArray arrBefore)
        {
            JArray propSource = null;
            string strIgnores = string.Empty;

            // First is the first array element; an empty array gives null, which counts as empty
            // here. Arrays of strings or numbers carry no PropExcluirLog.
            if (arrAfter.First is JObject && !arrAfter.First.IsNullOrEmpty() && arrAfter.First["PropExcluirLog"] != null && arrAfter.First["PropExcluirLog"].ToString().Length > 0)
            {
                propSource = arrAfter;
                strIgnores = arrAfter.First["PropExcluirLog"].ToString();
            }
            else if (arrBefore.First is JObject && !arrBefore.First.IsNullOrEmpty() && arrBefore.First["PropExcluirLog"] != null && arrBefore.First["PropExcluirLog"].ToString().Length > 0)
            {
                propSource = arrBefore;
                strIgnores = arrBefore.First["PropExcluirLog"].ToString();
            }

            if (propSource != null && !entitySpecificIgnores.ContainsKey(GetElementType(propSource)))
            {
                entitySpecificIgnores.Add(GetElementType(propSource), strIgnores.Trim().Split(','));
            }
        }

        private static bool ContainsEntityIgnoredProperties(string strEntity, string strProperty)
        {
            return entitySpecificIgnores.ContainsKey(strEntity) && entitySpecificIgnores[strEntity].Contains(strProperty);
        }

        private static void InsertOpAttribute(enuTipoOp tipoOp, XElement element)
        {
            switch (tipoOp)
            {
                case enuTipoOp.enuAdd:
                    element.Add(new XAttribute("Op", "A"));
                    return;

                case enuTipoOp.enuModify:
                    element.Add(new XAttribute("Op", "M"));
                    return;

                case enuTipoOp.enuRemove:
                    element.Add(new XAttribute("Op", "R"));
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Looks up the element of the other array that has the same key. No match gives an empty
        /// object, which Compare treats as an add in the forward pass and as a remove in the
        /// inverted pass.
        /// </summary>
        private static JObject GetMatchingElement(Dictionary<string, int> destinationArrayIndex, JObject searchItem, JArray searchArray)
        {
            var key = GetElementKey(searchItem);

            if (destinationArrayIndex.Keys.Contains(key))
            {
                return searchArray[destinationArrayIndex[key]] as JObject ?? new JObject();
            }

            return new JObject();
        }

        /// <summary>
        /// Joins the values of the properties named in ChaveLog with no separator. For ChaveLog
        /// "Series,Number" with Series "A" and Number 5, the key is "A5".
        /// </summary>
        private static string GetElementKey(JObject obj)
        {
            string key = string.Empty;

            if (obj.ContainsKey("ChaveLog"))
            {
                string[] keys = obj["ChaveLog"].ToString().Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var k in keys)
                {
                    key += obj[k].ToString();
                }
            }

            return key;
        }

        /// <summary>
        /// Adds one attribute per key property, named "_" plus the property name. Values come from
        /// after when it has ChaveLog and from before otherwise, so removed items still carry their
        /// keys. For ChaveLog "Code" and Code "C1", it adds _Code="C1".
        /// </summary>
        private static void InsertKeyAttributes(XElement xml, JObject objAfter, JObject objBefore)
        {
            JObject obj = null;

            if (objAfter["ChaveLog"] != null)
            {
                obj = objAfter;
            }
            else if (objBefore["ChaveLog"] != null)
            {
                obj = objBefore;
            }
            else
            {
                return;
            }

            string strKeys = obj["ChaveLog"].ToString();

            if (!string.IsNullOrWhiteSpace(strKeys))
            {
                var keys = strKeys.Trim().Split(new char[] { ',' }).ToList();

                foreach (var k in keys)
                {
                    xml.Add(new XAttribute("_" + k, obj[k].ToString()));
                }
            }
            else if (obj.ContainsKey("CodigoTabLog"))
            {
                // With a blank ChaveLog, the CodigoTabLog value becomes both the attribute name
                // suffix and the attribute value.
                strKeys = obj["CodigoTabLog"].ToString();

                if (!string.IsNullOrWhiteSpace(strKeys))
                {
                    xml.Add(new XAttribute("_" + strKeys, strKeys));
                }
            }
        }

        /// <summary>
        /// Writes Ant/Act elements for differing scalars into root and returns the change kind. The
        /// result reflects the last scalar or nested object that differed, not arrays. An empty
        /// after object means a remove.
        /// </summary>
        private static enuTipoOp Compare(string elementName, XElement root, JObject objAfter, JObject objBefore, bool invertedSearch)
        {
            enuTipoOp tipoOp = enuTipoOp.enuNone;

            if (objAfter.Count == 0)
            {
                return enuTipoOp.enuRemove;
            }

            foreach (var item in objAfter)
            {
                // Ignored names are checked against the entity type of the current object, so each
                // nesting level uses its own PropExcluirLog list.
                if (ignoredSystemProperties.Contains(item.Key) ||
                    ignoredProperties.Contains(item.Key) ||
                    ContainsEntityIgnoredProperties(GetElementType(objAfter), item.Key))
                {
                    continue;
                }

                // Nested objects are compared only when both sides have them. Their differing
                // scalars are written into the same root, not into a child element.
                if (item.Value.Type == JTokenType.Object)
                {
                    if (objBefore != null && objBefore[item.Key] != null && objBefore[item.Key] as JObject != null && item.Value as JObject != null)
                    {
                        var beforeObj = objBefore[item.Key] as JObject;
                        var afterObj = item.Value as JObject;

                        // Before is passed first, so here the before object's list wins when both
                        // sides have one.
                        AddEntityIgnoredProperties(beforeObj, afterObj);
                        var nestedOp = Compare(item.Key, root, afterObj, beforeObj, invertedSearch);

                        if (nestedOp != enuTipoOp.enuNone)
                        {
                            tipoOp = nestedOp;
                        }
                    }
                }
                else if (item.Value.Type == JTokenType.Array)
                {
                    if (objBefore != null && objBefore[item.Key] != null)
                    {
                        // With TypeNameHandling.All, Json.NET writes a collection as an object
                        // holding $type and $values. For a property "Lines", the object branch
                        // recurses with elementName "Lines", and the $values array inside keeps
                        // that name.
                        if (item.Key != "$values")
                        {
                            // If the parent is not a $value item then use it as the element name
                            // so that the compare return output writes the value to the parent element
                            elementName = item.Key;
                        }

                        if (!JToken.DeepEquals(item.Value, objBefore[item.Key])) // arrays have a different (object) collection, so first check if equal
                        {
                            // Once an array differs and either side has items, this Col="1"
                            // element is added even when no item inside receives Op.
                            XElement newRoot = new XElement(elementName);
                            newRoot.Add(new XAttribute("Col", "1"));

                            var arrAfter = item.Value as JArray;
                            var arrBefore = objBefore[item.Key] as JArray;

                            if (arrAfter != null && arrBefore != null)
                            {
                                AddEntityIgnoredProperties(arrBefore, arrAfter);

                                if (arrAfter.Count > 0 || arrBefore.Count > 0)
                                {
                                    // The forward pass reports added and changed items. The
                                    // inverted pass swaps the arrays and reports items of before
                                    // with no match in after as removed, without writing their
                                    // values again.
                                    CompareArrays(elementName, newRoot, arrAfter, arrBefore, false);
                                    CompareArrays(elementName, newRoot, arrBefore, arrAfter, true);
                                    root.Add(newRoot);
                                }
                            }
                        }
                    }
                }
                else
                {
                    var beforeValue = objBefore?.SelectToken(item.Key);

                    // Compare values
                    if (beforeValue == null) // null means element does not exist in the other JObject
                    {
                        // A key missing from before is an add in the forward pass. In the inverted
                        // pass, where the arrays are swapped, it means the item lost that key, and
                        // it counts as a remove.
                        if (!invertedSearch)
                        {
                            tipoOp = enuTipoOp.enuAdd;

                            // A $type change sets the result but is not written. Other keys lose
                            // "$" in the element name, so $id becomes id.
                            if (item.Key != "$type")
                            {
                                string elementKey = item.Key.Replace("$", string.Empty);
                                root.Add(new XElement(elementKey,
                                                      new XElement("Ant") { Value = string.Empty },
                                                      new XElement("Act") { Value = item.Value.ToString() }));
                            }
                        }
                        else
                        {
                            tipoOp = enuTipoOp.enuRemove;
                        }
                    }
                    else if (!invertedSearch && !JToken.DeepEquals(item.Value, beforeValue))
                    {
                        tipoOp = enuTipoOp.enuModify;

                        if (item.Key != "$type")
                        {
                            string elementKey = item.Key.Replace("$", string.Empty);
                            root.Add(new XElement(elementKey,
                                                  new XElement("Ant") { Value = beforeValue.ToString() },
                                                  new XElement("Act") { Value = item.Value.ToString() }));
                        }
                    }
                }
            }

            return tipoOp;
        }

        private static void CompareArrays(string elementName, XElement root, JArray arrAfter, JArray arrBefore, bool invertedSearch)
        {
            // An empty source array has nothing to report in this direction; the opposite pass
            // covers its counterpart.
            if (arrAfter.Count == 0)
            {
                return;
            }

            // The whole collection is skipped when its name is in ignoredProperties or in the
            // stored list for the type of its first element.
            if (!ignoredProperties.Contains(elementName) && !ContainsEntityIgnoredProperties(GetElementType(arrAfter), elementName))
            {
                var destinationArrayIndex = new Dictionary<string, int>();

                // Indexes the object items of the other array by key. For duplicate keys only the
                // first position is kept, and non-object items are left out.
                for (int j = 0; j < arrBefore.Count; j++)
                {
                    var o = arrBefore[j] as JObject;

                    if (o != null)
                    {
                        var key = GetElementKey(o);

                        if (!destinationArrayIndex.Keys.Contains(key))
                        {
                            destinationArrayIndex.Add(GetElementKey(o), j);
                        }
                    }
                }

                for (int i = 0; i < arrAfter.Count; i++)
                {
                    JObject item = arrAfter[i] as JObject;

                    if (item != null && item.Type == JTokenType.Object)
                    {
                        XElement newRoot = new XElement(elementName);
                        JObject matchingElement = GetMatchingElement(destinationArrayIndex, item, arrBefore);

                        InsertKeyAttributes(newRoot, item, matchingElement);

                        var tipoOp = Compare(elementName, newRoot, item, matchingElement, invertedSearch);

                        // Unchanged items are left out, so the collection lists only items that
                        // were added, changed or removed.
                        if (tipoOp != enuTipoOp.enuNone)
                        {
                            InsertOpAttribute(tipoOp, newRoot);
                            root.Add(newRoot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts the Json.NET $type value down to the part between the first dot and the first
        /// comma, so "Shop.Sales.Order, Shop" gives "Sales.Order". An object without $type gives
        /// string.Empty.
        /// </summary>
        private static string GetElementType(JObject obj)
        {
            foreach (var item in obj)
            {
                if (item.Key == "$type")
                {
                    var type = item.Value.ToString();
                    type = type.Substring(type.IndexOf(".") + 1);
                    return type.Substring(0, type.IndexOf(","));
                }
            }

            return string.Empty;
        }

        private static string GetElementType(JArray arr)
        {
            // Returns "" for an empty array or when the first element is not an object with a
            // $type, as in a list of strings or numbers.
            var type = (arr.First as JObject)?["$type"]?.ToString();
            if (type == null)
            {
                return string.Empty;
            }
            type = type.Substring(type.IndexOf(".") + 1);
            return type.Substring(0, type.IndexOf(","));
        }

        /// <summary>
        /// Treats null, JSON null, an empty array or object, and an empty string as empty; numbers
        /// and booleans never count as empty.
        /// </summary>
        private static bool IsNullOrEmpty(this JToken tok)
        {
            return tok == null ||
                        (tok.Type == JTokenType.Array && !tok.HasValues) ||
                        (tok.Type == JTokenType.Object && !tok.HasValues) ||
                        (tok.Type == JTokenType.String && tok.ToString() == string.Empty) ||
                        (tok.Type == JTokenType.Null);
        }
    }
}
