// Stand-in for the Revit API: extensible storage (schemas, entities, data storage elements), kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public }

    internal class FieldInfo
    {
        public string Name;
        public Type ValueType;
        public bool IsArray;

        public Type AccessType => IsArray ? typeof(IList<>).MakeGenericType(ValueType) : ValueType;
    }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, IEnumerable<FieldInfo> fields)
        {
            Guid = guid;
            Name = name;
            Fields = fields.ToDictionary(f => f.Name);
        }

        internal Guid Guid { get; }
        internal string Name { get; }
        internal Dictionary<string, FieldInfo> Fields { get; }

        /// <summary>Any schema finished earlier in this process with that GUID, else null.</summary>
        public static Schema Lookup(Guid guid) => Registry.TryGetValue(guid, out var s) ? s : null;

        internal static void Register(Schema schema) => Registry.Add(schema.Guid, schema);
    }

    /// <summary>Documentation and the subschema are not kept: nothing reads them back.</summary>
    public class FieldBuilder
    {
        public FieldBuilder SetDocumentation(string documentation) => this;
        public FieldBuilder SetSubSchemaGUID(Guid guid) => this;
    }

    /// <summary>Access levels are not kept: the stand-in lets every caller read and write.</summary>
    public class SchemaBuilder : IDisposable
    {
        readonly Guid _guid;
        readonly List<FieldInfo> _fields = new List<FieldInfo>();
        string _name;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name)
        {
            _name = name;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;

        public FieldBuilder AddSimpleField(string name, Type type) => AddField(name, type, false);
        public FieldBuilder AddArrayField(string name, Type type) => AddField(name, type, true);

        FieldBuilder AddField(string name, Type type, bool isArray)
        {
            _fields.Add(new FieldInfo { Name = name, ValueType = type, IsArray = isArray });
            return new FieldBuilder();
        }

        /// <summary>Builds the schema and registers it for Schema.Lookup.</summary>
        public Schema Finish()
        {
            var schema = new Schema(_guid, _name, _fields);
            Schema.Register(schema);
            return schema;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Entity() is invalid (what GetEntity gives when nothing is stored); Entity(schema) is valid.
    /// Unset fields read as "", 0, false or an empty list.
    /// </summary>
    public class Entity : IDisposable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }

        internal Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            var field = Field(fieldName, typeof(T));
            if (_values.TryGetValue(fieldName, out var value)) return (T)CopyValue(field, value);
            if (field.IsArray) return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(Entity)) return (T)(object)new Entity();
            return default(T);
        }

        public void Set<T>(string fieldName, T value)
        {
            var field = Field(fieldName, typeof(T));
            // A null string is kept as "", as a blank entity reads it.
            object stored = typeof(T) == typeof(string) && value == null ? "" : (object)value;
            _values[fieldName] = CopyValue(field, stored);
        }

        /// <summary>Nothing to release; the entity stays usable.</summary>
        public void Dispose() { }

        internal Entity Copy()
        {
            if (!IsValid()) return new Entity();
            var copy = new Entity(Schema);
            foreach (var pair in _values) copy._values[pair.Key] = CopyValue(Schema.Fields[pair.Key], pair.Value);
            return copy;
        }

        FieldInfo Field(string fieldName, Type accessType)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid.");
            if (fieldName == null || !Schema.Fields.TryGetValue(fieldName, out var field))
                throw new ArgumentException($"Schema '{Schema.Name}' has no field '{fieldName}'.", nameof(fieldName));
            if (accessType != field.AccessType)
                throw new ArgumentException($"Field '{fieldName}' holds {field.AccessType}, not {accessType}.", nameof(fieldName));
            return field;
        }

        static object CopyValue(FieldInfo field, object value)
        {
            if (value is Entity e) return e.Copy();
            if (!field.IsArray) return value;
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
            foreach (var item in (IEnumerable)value) list.Add(item is Entity sub ? sub.Copy() : item);
            return list;
        }
    }

    /// <summary>An element that only holds entities. Dispose leaves it usable.</summary>
    public class DataStorage : Element, IDisposable
    {
        public static DataStorage Create(Document document) => document.Add(new DataStorage());

        public void Dispose() { }
    }
}
