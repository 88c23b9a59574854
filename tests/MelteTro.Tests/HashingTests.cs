/*
 * Checks that Hashing.CalculateSHA1 gives the lower-case hex digest of "abc" and rejects null with
 * APIArgumentNullException.
 */
using MelteTro.API;
using MelteTro.API.Exceptions;
using Xunit;

namespace MelteTro.Tests
{
    public class HashingTests
    {
        [Fact]
        public void Sha1IsFortyLowerCaseHexOfTheUtf8Text()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hashing.CalculateSHA1("abc"));
            Assert.Throws<APIArgumentNullException>(() => Hashing.CalculateSHA1(null));
        }
    }
}
