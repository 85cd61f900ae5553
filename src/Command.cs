/*
 * Command is a closed set of singleton instances that are compared by reference. In JSON, each
 * instance is written as the name of the public static field that holds it, and reading looks that
 * name up by reflection and returns the same instance.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evvovik.Discovery.DTO
{
    [JsonConverter(typeof(NameConverter))]
    public class Command
    {
        public static readonly Command DiscoverServer = new();
        public static readonly Command Acknowledge = new();
        public static readonly Command AcknowledgeAnotherServer = new();
        public static readonly Command ServerUp = new();
        public static readonly Command ServerShutdown = new();
        public static readonly Command ServiceUp = new();
        public static readonly Command ServiceDown = new();

        /// <summary>
        /// The private constructor means no other instances exist, so ReferenceEquals checks
        /// elsewhere match exactly what Read returns.
        /// </summary>
        private Command()
        {
        }

        private class NameConverter : JsonConverter<Command>
        {
            /// <summary>
            /// A name that matches no public field gives null rather than an error.
            /// </summary>
            public override Command Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                typeof(Command).GetField(reader.GetString())?.GetValue(null) as Command;

            public override void Write(Utf8JsonWriter writer, Command value, JsonSerializerOptions options) =>
                writer.WriteStringValue(typeof(Command).GetFields().First(field => field.GetValue(null) == value).Name);
        }
    }
}
