using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Evritra.Voice.Common.Http
{
    class DateTimeConverter : IsoDateTimeConverter
    {
        public static readonly DateTimeConverter Default = new DateTimeConverter();

        /// <summary>
        /// The epoch is held in UTC and each timestamp it reads is converted to local time,
        /// so timestamps it reads come back as local times.
        /// </summary>
        private static readonly DateTime _BeginTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only whole-number JSON values are read as milliseconds since the epoch, for example
            // 1000 becomes the epoch plus one second. Strings go to the ISO reader.
            if (reader.ValueType == typeof(Int64))
                return _BeginTime.AddMilliseconds((Int64)reader.Value).ToLocalTime();
            else
                return base.ReadJson(reader, objectType, existingValue, serializer);
        }

    }
}
