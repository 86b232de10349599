using System;
using ACT.WordList;
using Serialization;
using Study;
using Xunit;

namespace Program.Tests.Editor
{
    public class SerializationManagerTests
    {
        [Fact]
        public void EveryNamedValueReadsBackAsItself()
        {
            SerializationManager.Initialize();

            foreach (SessionElementType type in Enum.GetValues(typeof(SessionElementType)))
                Assert.Equal(type, SerializationManager.ParseSessionElementType(type.ToSerializationString()));
            for (WordOrderType type = 0; type < WordOrderType.MAX; type++)
                Assert.Equal(type, SerializationManager.ParseWordOrderType(type.ToSerializationString()));
            for (RecognitionWordOrderType type = 0; type < RecognitionWordOrderType.MAX; type++)
                Assert.Equal(type, SerializationManager.ParseRecognitionWordOrderType(type.ToSerializationString()));
        }

        [Theory]
        [InlineData("Trial1")]
        [InlineData("trial 1")]
        [InlineData("")]
        public void NameNotWrittenByTheProgramIsRefusedWithTheValidNames(string name)
        {
            SerializationManager.Initialize();

            var e = Assert.Throws<ParsingException>(() => SerializationManager.ParseWordOrderType(name));

            Assert.Contains(name, e.Message);
        }
    }
}
