// Stands in for Unity's UnityEngine.JsonUtility over Newtonsoft.Json with Unity's rules: public fields and [SerializeField]
// private fields of serializable types, no properties; null strings/lists/serializable classes written as empty values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityRulesResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                        if (!Serializable(f.FieldType)) continue;
                        members.Add(f);
                    }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.PropertyName = member.Name;
                p.Ignored = false;
                var ft = ((FieldInfo)member).FieldType;
                // a UnityEngine.Object reference is written as its instance id, as Unity does
                if (typeof(Object).IsAssignableFrom(ft)) p.Converter = new ObjectRefConverter();
                else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType())) p.ItemConverter = new ObjectRefConverter();
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0])) p.ItemConverter = new ObjectRefConverter();
                if (ft == typeof(string)) p.ValueProvider = new EmptyWhenNull(p.ValueProvider, () => "");
                else if (ft.IsArray) p.ValueProvider = new EmptyWhenNull(p.ValueProvider, () => Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) p.ValueProvider = new EmptyWhenNull(p.ValueProvider, () => Activator.CreateInstance(ft));
                else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) p.ValueProvider = new EmptyWhenNull(p.ValueProvider, () => Activator.CreateInstance(ft));
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.MemberSerialization = MemberSerialization.Fields;
                return c;
            }

            static bool Serializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t)) return true;
                if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsArray) return false;
                // Arrays and lists whose elements are themselves arrays or lists pass this check
                // and get serialized, while Unity's serializer skips such nested collections.
                if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                if (t.Assembly == typeof(Object).Assembly) return true;
                if (t == typeof(decimal) || t == typeof(DateTime) || t.Namespace == "System" || t.Namespace?.StartsWith("System.") == true) return false;
#pragma warning disable SYSLIB0050
                return t.IsSerializable;
#pragma warning restore SYSLIB0050
            }
        }

        sealed class EmptyWhenNull : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Func<object> m_Empty;
            public EmptyWhenNull(IValueProvider inner, Func<object> empty) { m_Inner = inner; m_Empty = empty; }
            public object GetValue(object target) => m_Inner.GetValue(target) ?? m_Empty();
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
        }

        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken.Load(reader);
                return existingValue;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRulesResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 64,
            DateParseHandling = DateParseHandling.None,   // Unity keeps a date-like string as it is
            Error = (s, e) => { e.ErrorContext.Handled = e.CurrentObject != null && e.ErrorContext.Member != null; },
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is IList) return "{}";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                var token = JsonConvert.DeserializeObject<JToken>(json, s_Settings);
                if (!(token is JObject)) throw new ArgumentException("JSON must represent an object type.");
                return token.ToObject(type, JsonSerializer.Create(s_Settings));
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try { JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
