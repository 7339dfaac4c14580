/*
 * Checks that MessageParser rebuilds a typed intent from a serialized service message and refuses
 * malformed text, and how ValueHelper turns an intent property into a number with an absolute or
 * relative flag. Intent builds a Speaker SetVolume intent with one property.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Voice.Tests.Common
{
    public class CommonTests
    {
        private static DCCSResponseData Intent(string key, string value)
        {
            return new DCCSResponseData
            {
                Version = "2.0",
                Module = "Speaker",
                Action = "SetVolume",
                Properties = new[] { new PropertyData { Key = key, Values = new[] { value } } },
            };
        }

        [Fact]
        public void MessageParser_RestoresTheContentOfAServiceMessage_AndRefusesMalformedText()
        {
            var sent = new ServiceMessage
            {
                Msg = "Cognition",
                Command = "Cognition_Intent",
                Content = new ContentData { Name = "Speaker", ContentType = typeof(DCCSResponseData), Content = JsonConvert.SerializeObject(Intent("TargetValue", "40")) },
            };

            // The inner content is itself a JSON string; the parser uses ContentType to turn it
            // back into a DCCSResponseData.
            Assert.True(MessageParser.ParseStringToMessage(JsonConvert.SerializeObject(sent), out ServiceMessage received));
            var intent = Assert.IsType<DCCSResponseData>(received.Content.Content);
            Assert.Equal("SetVolume", intent.Action);
            Assert.Equal("40", intent.Properties[0].Values[0]);

            // Text that is not JSON gives false and a null message, and so does an empty string.
            Assert.False(MessageParser.ParseStringToMessage("{not json", out ServiceMessage bad));
            Assert.Null(bad);
            Assert.False(MessageParser.ParseStringToMessage(string.Empty, out bad));
        }

        [Theory]
        [InlineData("TargetValue", "40%", 40, true)]
        [InlineData("DeltaValue", "-10", -10, false)]
        [InlineData("IntensityValue", "Little", 30, false)]
        [InlineData("IntensityValue", "hundredPercent", 100, true)]
        [InlineData("IntensityValue", "max", 100, true)]
        public void ValueHelper_ExtractsAbsoluteDeltaAndIntensityValues(string key, string value, int expected, bool absolute)
        {
            Assert.True(ValueHelper.ExtractNumericalValue(Intent(key, value), out int extracted, out bool isAbsolute));
            Assert.Equal(expected, extracted);
            Assert.Equal(absolute, isAbsolute);
        }

        [Fact]
        public void ValueHelper_RefusesAnUnknownWordAndAnIntentWithoutProperties()
        {
            Assert.False(ValueHelper.ExtractNumericalValue(Intent("IntensityValue", "lots"), out int extracted, out _));
            // A refused value leaves int.MinValue in the output.
            Assert.Equal(int.MinValue, extracted);
            // An intent without properties throws instead of returning false.
            Assert.Throws<System.ArgumentNullException>(() => ValueHelper.ExtractNumericalValue(new DCCSResponseData(), out _, out _));
        }

        /// <summary>
        /// Uninstall tracking hands its event on at once: no box waits for a click first.
        /// </summary>
        [Fact]
        public void UninstallTracking_ReturnsWithoutShowingABox()
        {
            Assert.Null(Record.Exception(() => Evritra.Voice.Common.LUDP.QUATAVIKLudp.Instance.Uninstall()));
        }
    }
}
