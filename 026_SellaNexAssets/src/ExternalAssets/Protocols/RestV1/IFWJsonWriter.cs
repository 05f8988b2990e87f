/*
 * Turns an external asset descriptor into a JsonDictionary laid out like a Google API Discovery
 * REST description. Convert writes the fixed header keys, then descends through parameters, OAuth
 * scopes, schemas and resources. ConvertResource and ConvertResources call each other for nested
 * resources, and ConvertSchema recurses into unnamed property schemas. Optional fields produce a
 * key only when set or non-empty. IsPrimitiveType decides whether a type string is written as
 * "type" or as a "$ref" to a named schema. The public helpers ConvertToJsonSchemaType,
 * ComputeTypeFormat and ConvertType map CLR types to schema types and formats; Convert does not
 * call them.
 */
namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1
{
    using System.Collections.Generic;
    using System.Linq;
    using Descriptor;
    using Google.Apis.Discovery;
    using Google.Apis.Discovery.Schema;
    using Google.Apis.Json;
    using Newtonsoft.Json.Schema;
    using SystemCore;

    /// <summary>
    ///     Conversion of a <see cref="IIFWExternalAssetDescriptor" /> to a Document/Discovery object
    /// </summary>
    public class IFWJsonWriter
    {
        /// <summary>
        ///     Convert <see cref="IIFWExternalAssetDescriptor" /> to a Document/Discovery object
        /// </summary>
        /// <param name="descriptor">Descriptor</param>
        /// <returns>Json object dictionnary</returns>
        public static JsonDictionary Convert(IIFWExternalAssetDescriptor descriptor)
        {
            // JsonDictionary is a string-keyed dictionary, so each Add below must use a key not
            // yet present, or it throws.
            var document = new JsonDictionary();
            // General main Document part
            document.Add("kind", "discovery#restDescription");
            // These keys are written unconditionally. A null Id, Name or Version therefore appears
            // as a key with a null value rather than being left out.
            document.Add("discoveryVersion", "v1");

            document.Add("id", descriptor.Id);
            document.Add("name", descriptor.Name);
            document.Add("version", descriptor.Version);

            // Unlike the header keys, title, description and documentationLink are skipped when
            // null or empty.
            if (!string.IsNullOrEmpty(descriptor.Title))
            {
                document.Add("title", descriptor.Title);
            }
            if (!string.IsNullOrEmpty(descriptor.Description))
            {
                document.Add("description", descriptor.Description);
            }
            if (!string.IsNullOrEmpty(descriptor.DocumentationLink))
            {
                document.Add("documentationLink", descriptor.DocumentationLink);
            }

            // Always written; note that the Discovery key "baseUrl" is filled from BaseUri.
            document.Add("protocol", descriptor.Protocol);
            document.Add("baseUrl", descriptor.BaseUri);
            document.Add("basePath", descriptor.BasePath);

            // Only null is checked here. An empty Parameters collection still produces
            // "parameters": {} because ConvertParameters returns an empty dictionary.
            if (descriptor.Parameters != null)
            {
                document.Add("parameters", ConvertParameters(descriptor.Parameters.Values));
            }
            // auth
            document.Add("auth", ConvertScope(descriptor));

            // Labels, features and dependencies are passed through unchanged, and only when they
            // hold at least one entry.
            if (descriptor.Labels != null && descriptor.Labels.Count > 0)
            {
                document.Add("labels", descriptor.Labels);
            }
            if (descriptor.Features != null && descriptor.Features.Count > 0)
            {
                document.Add("features", descriptor.Features);
            }

            if (descriptor.Dependencies != null && descriptor.Dependencies.Count > 0)
            {
                document.Add("dependencies", descriptor.Dependencies);
            }

            if (descriptor.Schemas != null && descriptor.Schemas.Count > 0)
            {
                document.Add("schemas", ConvertSchemas(descriptor));
            }

            if (descriptor.Resources != null && descriptor.Resources.Count > 0)
            {
                // The descriptor travels down the resource tree so that schema conversion deeper
                // in can check names against descriptor.Schemas.
                document.Add("resources", ConvertResources(descriptor.Resources.Values, descriptor));
            }

            return document;
        }

        /// <summary>
        ///     Convert Document/Discovery Scope part
        /// </summary>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Scope</returns>
        private static JsonDictionary ConvertScope(IIFWExternalAssetDescriptor descriptor)
        {
            // A dictionary is always returned, so "auth" is present even without scopes, as {}.
            // With scopes the shape is {"oauth2": {"scopes": {"<ID>": {"description": ...}}}}.
            var scope = new JsonDictionary();
            if (descriptor.Scopes != null && descriptor.Scopes.Count > 0)
            {
                var oAuth = new JsonDictionary();
                var scopes = new JsonDictionary();
                foreach (var s in descriptor.Scopes.Values)
                {
                    var dico = new JsonDictionary();
                    dico.Add("description", s.Description);
                    // Scopes are keyed by ID, so two scopes sharing an ID make Add throw.
                    scopes.Add(s.ID, dico);
                }
                oAuth.Add("scopes", scopes);
                scope.Add("oauth2", oAuth);
            }
            return scope;
        }

        /// <summary>
        ///     Convert Document/Discovery Parameters array
        /// </summary>
        /// <param name="parameters">Parameters</param>
        /// <returns>Parameters as Json object</returns>
        private static JsonDictionary ConvertParameters(ICollection<IParameter> parameters)
        {
            var parametersDictionary = new JsonDictionary();
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var p in parameters)
                {
                    // Parameters are keyed by Name. Two parameters with the same Name in one
                    // collection make Add throw.
                    parametersDictionary.Add(p.Name, ConvertParameter(p));
                }
            }
            return parametersDictionary;
        }

        /// <summary>
        ///     Convert Document/Discovery Parameter part
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <returns>Parameter as Json object</returns>
        private static JsonDictionary ConvertParameter(IParameter parameter)
        {
            var paramObject = new JsonDictionary();
            // Each attribute is emitted only when set. The booleans "required" and "repeatable"
            // are added only when true, so false is expressed by the key's absence.
            if (parameter.ValueType != null)
            {
                paramObject.Add("type", parameter.ValueType);
            }
            if (parameter.ParameterType != null)
            {
                paramObject.Add("location", parameter.ParameterType);
            }
            if (parameter.Description != null)
            {
                paramObject.Add("description", parameter.Description);
            }
            if (parameter.IsRequired)
            {
                paramObject.Add("required", parameter.IsRequired);
            }
            if (parameter.DefaultValue != null)
            {
                paramObject.Add("default", parameter.DefaultValue);
            }
            if (parameter.Minimum != null)
            {
                paramObject.Add("minimum", parameter.Minimum);
            }
            if (parameter.Maximum != null)
            {
                paramObject.Add("maximum", parameter.Maximum);
            }
            if (parameter.Pattern != null)
            {
                paramObject.Add("pattern", parameter.Pattern);
            }
            if (parameter.IsRepeatable)
            {
                paramObject.Add("repeatable", parameter.IsRepeatable);
            }

            // Enum values and their descriptions are copied as given. Any() makes an empty list
            // produce no key.
            if (parameter.EnumValues != null && parameter.EnumValues.Any())
            {
                paramObject.Add("enum", parameter.EnumValues);
            }

            if (parameter.EnumValueDescriptions != null && parameter.EnumValueDescriptions.Any())
            {
                paramObject.Add("enumDescriptions", parameter.EnumValueDescriptions);
            }

            return paramObject;
        }

        /// <summary>
        ///     Convert Document/Discovery Schemas dictionary
        /// </summary>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Schemas dictionary</returns>
        private static JsonDictionary ConvertSchemas(IIFWExternalAssetDescriptor descriptor)
        {
            // Each schema is keyed by its Name, and its body comes from the JsonSchema held in
            // SchemaDetails.
            var jsonDictionary = new JsonDictionary();
            if (descriptor.Schemas != null && descriptor.Schemas.Count > 0)
            {
                foreach (var s in descriptor.Schemas.Values)
                {
                    jsonDictionary.Add(s.Name, ConvertSchema(s, descriptor));
                }
            }
            return jsonDictionary;
        }

        /// <summary>
        ///     Convert Document/Discovery JsonSchema part
        /// </summary>
        /// <param name="schema">JsonSchema</param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>JsonSchema as Json dictionary object</returns>
        private static JsonDictionary ConvertSchema(ISchema schema, IIFWExternalAssetDescriptor descriptor)
        {
            return ConvertSchema(schema.SchemaDetails, descriptor);
        }

        /// <summary>
        ///     Convert JsonSchema part
        /// </summary>
        /// <param name="schema">JsonSchema</param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>JsonSchema as Json dictionary object</returns>
        private static JsonDictionary ConvertSchema(JsonSchema schema, IIFWExternalAssetDescriptor descriptor)
        {
            // Entry point of the recursive conversion. Properties that do not name a known
            // top-level schema are converted inline by calling this method again.
            var jsonDictionary = new JsonDictionary();

            if (schema.Id != null)
            {
                jsonDictionary.Add("id", schema.Id);
            }

            if (schema.Title != null)
            {
                jsonDictionary.Add("title", schema.Title);
            }

            // JsonSchemaType is a flags enum, so a combined value such as String|Null matches no
            // case in ConvertSchemaType and is written as "any".
            if (schema.Type != null)
            {
                if (schema.Type != null)
                {
                    jsonDictionary.Add("type", ConvertSchemaType((JsonSchemaType)schema.Type));
                }
            }

            if (schema.Description != null)
            {
                jsonDictionary.Add("description", schema.Description);
            }

            if (schema.Default != null)
            {
                jsonDictionary.Add("default", schema.Default);
            }

            // Required and ReadOnly are nullable. They are written whenever set, including false,
            // unlike ConvertParameter, which writes "required" only when true. ReadOnly is spelled
            // "readonly".
            if (schema.Required != null)
            {
                jsonDictionary.Add("required", schema.Required);
            }

            if (schema.ReadOnly != null)
            {
                jsonDictionary.Add("readonly", (bool)schema.ReadOnly);
            }

            if (schema.Format != null)
            {
                jsonDictionary.Add("format", schema.Format);
            }

            if (schema.Pattern != null)
            {
                jsonDictionary.Add("pattern", schema.Pattern);
            }
            if (schema.Minimum != null)
            {
                jsonDictionary.Add("minimum", schema.Minimum);
            }

            if (schema.Maximum != null)
            {
                jsonDictionary.Add("maximum", schema.Maximum);
            }

            if (schema.Enum != null && schema.Enum.Count > 0)
            {
                jsonDictionary.Add("enum", schema.Enum);
            }
            // Each item's Id is treated as a type name. For example, Id "string" becomes {"type":
            // "string"}, while Id "Customer" becomes {"$ref": "Customer"}.
            if (schema.Items != null && schema.Items.Count > 0)
            {
                var items = new JsonDictionary();
                foreach (var it in schema.Items)
                {
                    if (IsPrimitiveType(it.Id))
                        items.Add("type", it.Id);
                    else
                        items.Add("$ref", it.Id);
                }

                jsonDictionary.Add("items", items);
            }

            if (schema.Properties != null && schema.Properties.Count > 0)
            {
                var properties = new JsonDictionary();

                foreach (var p in schema.Properties)
                {
                    // A property whose Id names a schema in descriptor.Schemas is written as a
                    // $ref instead of being expanded, so recursion never re-enters named schemas.
                    // Schemas is non-null here because ConvertSchemas, the only caller of the
                    // ISchema overload, checks it before descending.
                    if (!string.IsNullOrEmpty(p.Value.Id) && descriptor.Schemas.ContainsKey(p.Value.Id))
                    {
                        var jsonObjectRef = new JsonDictionary();
                        jsonObjectRef.Add("$ref", p.Value.Id);
                        properties.Add(p.Key, jsonObjectRef);
                    }
                    else
                    {
                        properties.Add(p.Key, ConvertSchema(p.Value, descriptor));
                    }
                }
                jsonDictionary.Add("properties", properties);
            }

            if (schema.AdditionalProperties != null)
            {
                // AdditionalProperties is stored as the JsonSchema object itself, not converted
                // into a dictionary like properties.
                jsonDictionary.Add("additionalProperties", schema.AdditionalProperties);
            }
            return jsonDictionary;
        }

        /// <summary>
        ///     Converts a <see cref="Type" /> to a <see cref="JsonSchemaType" />
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns><see cref="JsonSchemaType" /></returns>
        public static JsonSchemaType ConvertToJsonSchemaType(System.Type type)
        {
            // The checks run in order and the first match wins. The collection test runs before
            // the primitive checks, so any type the helper reports as a collection becomes Array.
            // Null maps to Null, void to None, Uri and DateTime to String, and everything
            // unmatched to Object.
            if (type == null)
            {
                return JsonSchemaType.Null;
            }

            // collection
            if (System.IFWTypeHelper.CheckIsCollection(type))
            {
                return JsonSchemaType.Array;
            }

            // bool
            if (type == typeof (bool) || type == typeof (bool))
            {
                return JsonSchemaType.Boolean;
            }

            // float, double
            if (type == typeof (float) || type == typeof (double) || type == typeof (double))
            {
                // Only float and double count as Float. A decimal matches none of the checks and
                // ends up as Object.
                return JsonSchemaType.Float;
            }

            // ints
            if (type == typeof (int) || type == typeof (short) || type == typeof (long) || type == typeof (short) || type == typeof (int) || type == typeof (long))
            {
                // Only int, short and long count as Integer. Types such as byte, uint or ulong
                // fall through to Object.
                return JsonSchemaType.Integer;
            }

            // string
            // all formats/extneded types are treated as string
            if (type == typeof (string) || type == typeof (string) || type == typeof (System.Uri) || type == typeof (System.DateTime))
            {
                return JsonSchemaType.String;
            }

            // void
            if (type == typeof (void))
            {
                return JsonSchemaType.None;
            }

            // everything else an object
            return JsonSchemaType.Object;
        }

        /// <summary>
        ///     Compute Format of a given type
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Format</returns>
        public static string ComputeTypeFormat(System.Type type)
        {
            // Pairs with ConvertToJsonSchemaType to refine a String or Float type. For example,
            // DateTime yields type String with format "date-time", and double yields "double". Any
            // other type gets null, meaning no format.
            if (type == typeof (System.Uri))
            {
                return "uri";
            }

            if (type == typeof (System.DateTime))
            {
                return "date-time";
            }

            // double and floats are treated as doubles
            if (type == typeof (double) || type == typeof (double))
            {
                return "double";
            }

            // no special format, other formats are described on
            // json-schema.org
            return null;
        }

        /// <summary>
        ///     Converts the given type to the equivalent discovery type
        ///     Types and its equivalent representation can be found at: https://developers.google.com/discovery/v1/type-format
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>discovery type</returns>
        public static string ConvertType(System.Type type)
        {
            // Unlike ConvertToJsonSchemaType, the collection test comes last here, so string and
            // Uri resolve to "string" before it is reached. DateTime is not in the string list, so
            // it reaches the collection test and becomes "object" unless the helper reports it as
            // a collection. Both null and void give "null".
            if (type == null)
            {
                return "null";
            }

            // bool types; bool, bool
            if (type == typeof (bool) || type == typeof (bool))
            {
                return "boolean";
            }

            // float types; float, double, double
            if (type == typeof (float) || type == typeof (double) || type == typeof (double))
            {
                return "number";
            }

            // integer types; int, short, long, short, int, long
            if (type == typeof (int) || type == typeof (short) || type == typeof (long) || type == typeof (short) || type == typeof (int) || type == typeof (long))
            {
                return "integer";
            }

            // string; string, string, Uri
            // Uri's are treated as strings as seen here: https://developers.google.com/discovery/v1/type-format
            if (type == typeof (string) || type == typeof (string) || type == typeof (System.Uri))
            {
                return "string";
            }

            // void
            if (type == typeof (void))
            {
                return "null";
            }

            // collection
            if (System.IFWTypeHelper.CheckIsCollection(type))
            {
                return "array";
            }

            // object is the default value if no type can be found
            return "object";
        }

        /// <summary>
        ///     Convert <see cref="JsonSchemaType" /> to Json object
        /// </summary>
        /// <param name="type">JsonSchemaType</param>
        /// <returns>Json dictionary object</returns>
        private static string ConvertSchemaType(JsonSchemaType type)
        {
            // Only single enum members are matched. None becomes "none", and any combined or other
            // value becomes "any".
            switch (type)
            {
                case JsonSchemaType.Array:
                    return "array";

                case JsonSchemaType.Boolean:
                    return "boolean";

                case JsonSchemaType.Float:
                    return "number";

                case JsonSchemaType.Integer:
                    return "integer";

                case JsonSchemaType.None:
                    return "none";

                case JsonSchemaType.Null:
                    return "null";

                case JsonSchemaType.Object:
                    return "object";
                case JsonSchemaType.String:
                    return "string";

                default:
                    return "any";
            }
        }

        /// <summary>
        /// This is an exact, case-sensitive match on Discovery type names. Any other string,
        /// including "array", "object" or "Integer", is treated as a schema name and written as
        /// "$ref".
        /// </summary>
        private static bool IsPrimitiveType(string type)
        {
            switch (type)
            {
                case "boolean":
                case "number":
                case "integer":
                case "none":
                case "null":
                case "string":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Convert a collection of <see cref="IIFWExternalAssetResource" /> items to Json object
        /// </summary>
        /// <param name="resources">Collection of <see cref="IIFWExternalAssetResource" /></param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Json dictionnary</returns>
        private static JsonDictionary ConvertResources(ICollection<IResource> resources, IIFWExternalAssetDescriptor descriptor)
        {
            // Resources are keyed by Name. Each entry is cast with as to
            // IIFWExternalAssetResource, whose extra members (icon, events, external-asset flag)
            // ConvertResource reads.
            JsonDictionary resourcesDictionary = new JsonDictionary();
            if (resources != null && resources.Count > 0)
            {
                foreach (var resource in resources)
                {
                    resourcesDictionary.Add(resource.Name, ConvertResource(resource as IIFWExternalAssetResource, descriptor));
                }
            }
            return resourcesDictionary;
        }

        /// <summary>
        ///     Convert <see cref="IIFWExternalAssetResource" /> to Json object
        /// </summary>
        /// <param name="resource"><see cref="IIFWExternalAssetResource" /></param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Json dictionnary</returns>
        private static JsonDictionary ConvertResource(IIFWExternalAssetResource resource, IIFWExternalAssetDescriptor descriptor)
        {
            // Recurses through ConvertResources for child resources, so the output nests exactly
            // as deep as the descriptor's resource tree.
            var resourcesDictionary = new JsonDictionary();
            if (resource.Description != null)
                resourcesDictionary.Add("description", resource.Description);

            if (resource.Title != null)
                resourcesDictionary.Add("title", resource.Title);

            // The resource's IsExternalAsset flag is written under the key "isInterfaceAsset", and
            // only when true.
            if (resource.IsExternalAsset)
            {
                resourcesDictionary.Add("isInterfaceAsset", true);
            }

            if (!string.IsNullOrEmpty(resource.Icon))
            {
                resourcesDictionary.Add("icon", resource.Icon);
            }

            if (resource.Path != null)
                resourcesDictionary.Add("path", resource.Path);

            if (resource.Resources != null && resource.Resources.Count > 0)
                resourcesDictionary.Add("resources", ConvertResources(resource.Resources.Values, descriptor));

            // Methods and events are given the whole resource rather than just its collection, and
            // are written only when non-empty.
            if (resource.Methods != null && resource.Methods.Count > 0)
                resourcesDictionary.Add("methods", ConvertMethods(resource, descriptor));

            if (resource.Events != null && resource.Events.Count > 0)
                resourcesDictionary.Add("events", ConvertEvents(resource, descriptor));

            return resourcesDictionary;
        }

        /// <summary>
        ///     Convert a collection of <see cref="IIFWExternalAssetMethod" /> to Json object
        /// </summary>
        /// <param name="resource"><see cref="IIFWExternalAssetResource" /></param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Json dictionnary object</returns>
        private static JsonDictionary ConvertMethods(IIFWExternalAssetResource resource, IIFWExternalAssetDescriptor descriptor)
        {
            var methodsDictionary = new JsonDictionary();
            if (resource.Methods != null && resource.Methods.Count > 0)
            {
                foreach (var method in resource.Methods.Values)
                {
                    // Methods are keyed by Name and cast to IIFWExternalAssetMethod for the REST
                    // path, HTTP method and request/response types.
                    methodsDictionary.Add(method.Name, ConvertMethod(method as IIFWExternalAssetMethod, descriptor));
                }
            }
            return methodsDictionary;
        }

        /// <summary>
        ///     Convert <see cref="IIFWExternalAssetMethod" /> to Json object
        /// </summary>
        /// <param name="method"><see cref="IIFWExternalAssetMethod" /></param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Json dictionnary object</returns>
        private static JsonDictionary ConvertMethod(IIFWExternalAssetMethod method, IIFWExternalAssetDescriptor descriptor)
        {
            // Every field is optional. RestPath is written under the key "path", matching the
            // Discovery method layout.
            var methodDictionary = new JsonDictionary();
            if (method.Title != null)
                methodDictionary.Add("title", method.Title);

            if (method.Description != null)
                methodDictionary.Add("description", method.Description);

            if (method.IsExternalAsset)
            {
                methodDictionary.Add("isInterfaceAsset", true);
            }

            if (method.RestPath != null)
            {
                methodDictionary.Add("path", method.RestPath);
            }

            if (method.HttpMethod != null)
            {
                methodDictionary.Add("httpMethod", method.HttpMethod);
            }

            // Request and response type names go through IsPrimitiveType. For example, RequestType
            // "string" gives {"type": "string"}, while ResponseType "Order" gives {"$ref":
            // "Order"}.
            if (method.RequestType != null)
            {
                var request = new JsonDictionary();
                if (IsPrimitiveType(method.RequestType))
                    request.Add("type", method.RequestType);
                else
                    request.Add("$ref", method.RequestType);

                methodDictionary.Add("request", request);
            }

            if (method.ResponseType != null)
            {
                var request = new JsonDictionary();
                if (IsPrimitiveType(method.ResponseType))
                    request.Add("type", method.ResponseType);
                else
                    request.Add("$ref", method.ResponseType);

                methodDictionary.Add("response", request);
            }

            // Method parameters use the same ConvertParameter rules as top-level ones.
            // ParameterOrder is copied as given, and only when non-empty.
            if (method.Parameters != null && method.Parameters.Count > 0)
                methodDictionary.Add("parameters", ConvertParameters(method.Parameters.Values));

            if (method.ParameterOrder != null && method.ParameterOrder.Any())
                methodDictionary.Add("parameterOrder", method.ParameterOrder);

            return methodDictionary;
        }

        /// <summary>
        ///     Convert a collection of <see cref="IFWExternalAssetEvent" /> to Json object
        /// </summary>
        /// <param name="resource"><see cref="IIFWExternalAssetResource" /></param>
        /// <param name="descriptor">External asset descriptor</param>
        /// <returns>Json dictionnary object</returns>
        private static JsonDictionary ConvertEvents(IIFWExternalAssetResource resource, IIFWExternalAssetDescriptor descriptor)
        {
            // The explicit type in the foreach casts each value to IFWExternalAssetEvent, which
            // throws InvalidCastException for any other type. Each event's property dictionary is
            // stored unchanged under the event's Name.
            var eventsdictionary = new JsonDictionary();
            if (resource.Events != null && resource.Events.Count > 0)
            {
                foreach (IFWExternalAssetEvent eventt in resource.Events.Values)
                {
                    eventsdictionary.Add(eventt.Name, eventt.PropertyValuesDictionnary);
                }
            }
            return eventsdictionary;
        }
    }
}
