/*
 * Checks CardReader against readers described in the ZALRORIO_CARD_READERS environment variable.
 * The constructor sets it before each test to two readers, given as name=state pairs split by
 * semicolons: Reader 0 with a card and Reader 1 empty. The tests cover the semicolon-joined list
 * of names, the state codes that SetCardReaderName and IsCardInside return, and the error for a
 * reader that is not in the list.
 */
using System;
using System.ComponentModel;
using Xunit;

namespace ZalroRio.Tests
{
    public class CardReaderTests
    {
        public CardReaderTests()
        {
            Environment.SetEnvironmentVariable("ZALRORIO_CARD_READERS", "Reader 0=card;Reader 1=empty");
        }

        [Fact]
        public void GetCardReadersListsTheReaders()
        {
            Assert.Equal("Reader 0;Reader 1", new CardReader().GetCardReaders());
        }

        [Fact]
        public void SetCardReaderNameTellsWhetherACardIsInsideAndIsKept()
        {
            var reader = new CardReader();

            // SetCardReaderName returns the state of the reader it selects: 1 for the empty Reader
            // 1 and 0 for Reader 0, which holds a card.
            Assert.Equal(1, reader.SetCardReaderName("Reader 1"));
            // With Missing.Value or null, IsCardInside asks the reader set last; given a name, it
            // asks that reader instead.
            Assert.Equal(1, reader.IsCardInside(System.Reflection.Missing.Value));
            Assert.Equal(0, reader.SetCardReaderName("Reader 0"));
            Assert.Equal(0, reader.IsCardInside(null));
            Assert.Equal(1, reader.IsCardInside("Reader 1"));
        }

        [Fact]
        public void UnknownReaderRaisesAnError()
        {
            var error = Assert.Throws<Win32Exception>(() => new CardReader().IsCardInside("Reader 9"));
            // The unchecked cast is needed because the expected HRESULT is above int.MaxValue.
            Assert.Equal(unchecked((int)0x80100009), error.NativeErrorCode);
        }
    }
}
