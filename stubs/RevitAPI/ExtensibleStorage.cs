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
        public Guid? SubSchemaGuid;
        public string Documentation;

        public Type AccessType => IsArray ? typeof(IList<>).MakeGenericType(ValueType) : ValueType;
    }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, AccessLevel read, AccessLevel write, IEnumerable<FieldInfo> fields)
        {
            Guid = guid;
            Name = name;
            ReadAccess = read;
            WriteAccess = write;
            Fields = fields.ToDictionary(f => f.Name);
        }

        internal Guid Guid { get; }
        internal string Name { get; }
        internal AccessLevel ReadAccess { get; }
        internal AccessLevel WriteAccess { get; }
        internal Dictionary<string, FieldInfo> Fields { get; }

        /// <summary>Any schema finished earlier in this process with that GUID, else null.</summary>
        public static Schema Lookup(Guid guid)
        {
            lock (Registry) return Registry.TryGetValue(guid, out var s) ? s : null;
        }

        internal static void Register(Schema schema)
        {
            lock (Registry)
            {
                if (Registry.ContainsKey(schema.Guid)) throw new InvalidOperationException($"A schema with GUID {schema.Guid} already exists.");
                Registry.Add(schema.Guid, schema);
            }
        }
    }

    public class FieldBuilder
    {
        readonly FieldInfo _field;
        internal FieldBuilder(FieldInfo field) { _field = field; }

        public FieldBuilder SetDocumentation(string documentation)
        {
            _field.Documentation = documentation;
            return this;
        }

        public FieldBuilder SetSubSchemaGUID(Guid guid)
        {
            if (_field.ValueType != typeof(Entity)) throw new InvalidOperationException($"Field '{_field.Name}' does not hold entities.");
            _field.SubSchemaGuid = guid;
            return this;
        }
    }

    public class SchemaBuilder : IDisposable
    {
        readonly Guid _guid;
        readonly List<FieldInfo> _fields = new List<FieldInfo>();
        string _name;
        AccessLevel _read, _write;
        bool _done;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Any(char.IsWhiteSpace)) throw new ArgumentException("A schema name must be non-empty and have no spaces.", nameof(name));
            _name = name;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _read = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _write = level; return this; }

        public FieldBuilder AddSimpleField(string name, Type type) => AddField(name, type, false);
        public FieldBuilder AddArrayField(string name, Type type) => AddField(name, type, true);

        FieldBuilder AddField(string name, Type type, bool isArray)
        {
            if (_done) throw new InvalidOperationException("The schema builder is finished.");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A field name is required.", nameof(name));
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (_fields.Any(f => f.Name == name)) throw new ArgumentException($"Field '{name}' already exists.", nameof(name));
            var field = new FieldInfo { Name = name, ValueType = type, IsArray = isArray };
            _fields.Add(field);
            return new FieldBuilder(field);
        }

        /// <summary>Builds the schema and registers it for Schema.Lookup.</summary>
        public Schema Finish()
        {
            if (_done) throw new InvalidOperationException("The schema builder is finished.");
            if (_name == null) throw new InvalidOperationException("The schema has no name.");
            var schema = new Schema(_guid, _name, _read, _write, _fields);
            Schema.Register(schema);
            _done = true;
            return schema;
        }

        public void Dispose() { _done = true; }
    }

    /// <summary>
    /// Entity() is invalid (what GetEntity gives when nothing is stored); Entity(schema) is valid.
    /// Unset fields read as "", 0, false or an empty list.
    /// </summary>
    public class Entity : IDisposable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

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
            object stored = value;
            if (typeof(T) == typeof(string) && value == null) stored = "";
            if (stored == null) throw new ArgumentNullException(nameof(value));
            if (field.ValueType == typeof(Entity))
            {
                var entities = field.IsArray ? ((IEnumerable)stored).Cast<Entity>() : new[] { (Entity)stored };
                foreach (var e in entities)
                {
                    if (e == null || !e.IsValid()) throw new ArgumentException($"Field '{fieldName}' needs valid entities.", nameof(value));
                    if (field.SubSchemaGuid.HasValue && e.Schema.Guid != field.SubSchemaGuid.Value)
                        throw new ArgumentException($"Field '{fieldName}' needs entities of schema {field.SubSchemaGuid}.", nameof(value));
                }
            }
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
        public static DataStorage Create(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            return document.Add(new DataStorage());
        }

        public void Dispose() { }
    }
}
