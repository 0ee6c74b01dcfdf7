/*
 * Checks the localized labels of DocumentState values and the messages RroException builds for
 * listed and unlisted codes.
 */
using System;
using System.Linq;
using Xunit;

namespace LibRro.Tests
{
    public class TextTests
    {
        [Fact]
        public void EveryNamedDocumentStateHasItsOwnLabel()
        {
            // Each named state must get its own label, distinct from the others and from the
            // fallback text, which the cast value 8 receives.
            var labels = Enum.GetValues<DocumentState>().Select(s => s.GetLocalized()).ToList();

            Assert.DoesNotContain("невідомо", labels);
            Assert.Equal(labels.Count, labels.Distinct().Count());
            Assert.Equal("невідомо", ((DocumentState)8).GetLocalized());
        }

        [Fact]
        public void RroExceptionNamesListedAndUnknownCodes()
        {
            var listed = new RroException(0x020A);
            Assert.Equal(0x020A, listed.ErrorCode);
            Assert.Equal("Артикул/Кассир/.. с данным кодом не найден", listed.Message);

            // For an unlisted code, the message shows it as four lowercase hex digits, so 0x04D2
            // appears as "04d2".
            Assert.Equal("Неизвестная ошибка: код 0х04d2", new RroException(0x04D2).Message);
        }
    }
}
